/*
 * Finds a product image URL through a JSON web service whose address is read from the registry.
 * GetProductImageFileFromPIDS calls GetImageUri, which POSTs the product number and takes the
 * first result's small-image URI. It then POSTs an empty body to that URI and returns the final
 * response address. Each step catches its own exceptions, logs them and returns null.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
namespace BRALABEX.Utils
{
    // Services Class
    public class WebServices
    {
        // Class level fields and properties
        #region Class Level Private Fields and Properties
        private App CurrentApp = null;
        private string PIDSUri = null;
        private static LogWriter LogWrite = new LogWriter();
        #endregion Class Level Private Fields and Properties
        #region Constructors and Destructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="currentApp">Application object that calls the constructor.</param>
        public WebServices(App currentApp)
        {
            CurrentApp = currentApp;
            // Reads from the 32-bit registry view under HKLM, with a path segment supplied by
            // CommonUtils.
            string subkey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\" + CommonUtils.GetHPPath() + "\\HPActiveSupport\\Devices";
            string productImageFilePIDS = (string)Registry.GetValue(subkey, "ProductImageFile", null);
            // Stays null when the key or value is missing. WebRequest.Create then throws inside
            // GetImageUri, which returns null.
            PIDSUri = productImageFilePIDS;


        }
        #endregion Constructor and Destructors
        #region Non Public (Internal) Methods

        /// <summary>
        /// To get the URL of the Product Image File (PNG) using PIDS Webservice.
        /// </summary>
        /// <param name="productNumber">Product Number.</param>
        /// <returns>Image URL.</returns>
        internal string GetProductImageFileFromPIDS(string productNumber)
        {
            string result = null;

            try
            {
                string imageURL = GetImageUri(productNumber);
                if (!string.IsNullOrEmpty(imageURL))
                {
                    // An empty body makes RunWebServiceRequest return the response URI, after any
                    // redirects, instead of the content.
                    result = RunWebServiceRequest(imageURL, "", 15000, null);
                }
            }
            catch (Exception ex)
            {
                LogWrite.AddEntry("GetProductImageFileFromPID" + ex.Message.ToString());
            }
            return result;
        }

        /// <summary>
        /// GetProduct Image Uri from Product Information.
        /// </summary>
        /// <param name="productNumber">Product Number</param>
        /// <returns>Image URL from PIDS </returns>
        private string GetImageUri(string productNumber)
        {
            string result = null;

            try
            {
                if (string.IsNullOrEmpty(productNumber))
                {
                    throw new Exception("Invalid Product Number.");
                }
                // Drops everything from the first '#', so "ABC123#XYZ" is sent as "ABC123".
                if (productNumber.Contains('#'))
                {
                    productNumber = productNumber.Substring(0, productNumber.IndexOf('#'));
                }
                string txtRequest = "{\"pk\":[{\"ProductNumber\":\"" + productNumber + "\"}]}";
                string response = RunWebServiceRequest(PIDSUri, txtRequest, 15000, "application/json; charset=utf-8");
                ProductInformation[] productInformation = SerializeHelper.GetResponse<ProductInformation[]>(response);
                // An empty result array throws IndexOutOfRangeException here, which the catch logs
                // and turns into null. The "z-001" to "z-003" swap changes only those substrings
                // of the URI.
                result = productInformation[0].SmImgUri.Replace("z-001", "z-003");
            }
            catch (Exception ex)
            {
                LogWrite.AddEntry("GetImageUri" + ex.Message.ToString());
            }
            return result;
        }

        /// <summary>
        /// Genaric Web Service Request.
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="jsonToken">JSON Token - Request Data.</param>
        /// <param name="timeOut">Time Out of the request call.</param>
        /// <param name="contentType">content type like json request etc.</param>
        /// <returns>Response from the Web Service</returns>
        private string RunWebServiceRequest(string url, string jsonToken, int timeOut, string contentType)
        {
            string responseData = null;
            HttpWebRequest objRequest = WebRequest.Create(url) as HttpWebRequest;
            objRequest.Proxy = WebRequest.DefaultWebProxy;
            objRequest.ContentType = contentType;
            objRequest.Accept = "application/json, text/javascript, */*; q=0.01";
            objRequest.KeepAlive = true;
            objRequest.Method = "POST";
            objRequest.Timeout = timeOut;
            byte[] requestBytes = Encoding.UTF8.GetBytes(jsonToken);
            objRequest.ContentLength = requestBytes.Length;
            // Disposing the scope unregisters the callback after the response is read.
            using (new ServerCertificateValidationScope(objRequest))
            {
                using (Stream reqStream = objRequest.GetRequestStream())
                {
                    reqStream.Write(requestBytes, 0, requestBytes.Length);

                    reqStream.Close();

                    using (HttpWebResponse objResponse = objRequest.GetResponse() as HttpWebResponse)
                    {
                        // A non-empty request returns the body as text; an empty one returns the
                        // address the response came from.
                        if (jsonToken != "")
                        {
                            using (Stream responseStream = objResponse.GetResponseStream())
                            {
                                StreamReader reader = new StreamReader(responseStream);
                                responseData = reader.ReadToEnd();
                                reader.Close();
                                responseStream.Close();
                            }
                        }
                        else
                        {
                            responseData = objResponse.ResponseUri.ToString();
                        }
                        objResponse.Close();
                    }
                }
            }
            return responseData;
        }
        #endregion Non Public (Internal) Methods
    }
}
