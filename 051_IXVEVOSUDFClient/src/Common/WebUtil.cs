using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace IXVEVO.SUDFClient.Common
{
    internal static class WebUtil
    {
        /// <summary>The update service (setting SudfServiceBaseUri of the program that uses the client).</summary>
        public static string ServiceBaseUri = ConfigurationManager.AppSettings["SudfServiceBaseUri"] ?? "http://localhost:8096/";

        /// <summary>Every failed call's message, kept for the run's report.</summary>
        public static List<string> ErrorList { get; } = new List<string>();

        /// <summary>
        /// Posts the parameters (as their data contract's JSON) to the service's method and gives the
        /// answer's text; a failed call gives an empty text, its HTTP status (or failure) in err.
        /// </summary>
        public static string CallWebAPI(object parameters, string method, string key, out int time, out string err)
        {
            Stopwatch watch = Stopwatch.StartNew();
            err = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(ServiceBaseUri), method));
                request.Method = "POST";
                request.ContentType = "application/json";
                using (Stream body = request.GetRequestStream())
                    new DataContractJsonSerializer(parameters.GetType()).WriteObject(body, parameters);
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                err = ex.Response is HttpWebResponse failed ? ((int)failed.StatusCode).ToString() : ex.Status.ToString();
                ErrorList.Add(method + key + ": " + ex.Message);
                return string.Empty;
            }
            finally
            {
                time = (int)watch.ElapsedMilliseconds;
            }
        }
    }
}
