using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace BRIVAZA
{
    /// <summary>
    /// Posts JSON to the warranty web service, whose address is the WarrantyServiceUri setting.
    /// </summary>
    static class AWSUtil
    {
        /// <summary>
        /// In milliseconds.
        /// </summary>
        public static int Timeout = 100000;

        /// <summary>
        /// The answer's text, or null with the reason in error.
        /// </summary>
        public static string WebPost(string body, string resource, string query, out string error)
        {
            error = string.Empty;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["WarrantyServiceUri"].TrimEnd('/') + "/" + resource + query);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = Timeout;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException e) when (e.Response != null)
            {
                using (var reader = new StreamReader(e.Response.GetResponseStream()))
                    error = ((HttpWebResponse)e.Response).StatusCode + ": " + reader.ReadToEnd();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return null;
        }
    }
}
