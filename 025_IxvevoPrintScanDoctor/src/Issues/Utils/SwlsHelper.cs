using System;
using System.Configuration;
using System.Net;
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>The software lookup service's query for a printer (setting SoftwareLookupServiceBaseUri of the program that runs the doctor).</summary>
    internal static class SwlsHelper
    {
        internal static string ServiceBaseUri = ConfigurationManager.AppSettings["SoftwareLookupServiceBaseUri"] ?? "http://localhost:8093/";

        /// <summary>solutions/software for the model name, PID or product number given, on this OS; driverOnly asks for drivers alone.</summary>
        internal static Uri ConstructSwlsQueryUri(string modelName, string pid, string productNumber, bool driverOnly)
        {
            string query = "solutions/software?os=" + (Environment.OSVersion.Version.Build >= 22000 ? "win11" : "win10");
            if (!string.IsNullOrEmpty(productNumber))
                query += "&ProductNumber=" + WebUtility.UrlEncode(productNumber);
            if (!string.IsNullOrEmpty(modelName))
                query += "&FriendlyName=" + WebUtility.UrlEncode(modelName);
            if (!string.IsNullOrEmpty(pid))
                query += "&PID=" + WebUtility.UrlEncode(pid);
            if (driverOnly)
                query += "&DriverOnly=true";
            return new Uri(new Uri(ServiceBaseUri), query);
        }

        /// <summary>The package type that the service's Type names (case aside); Unknown for another.</summary>
        internal static SoftwarePackageType MapSoftwarePackageType(string type)
        {
            return Enum.TryParse(type, true, out SoftwarePackageType packageType) ? packageType : SoftwarePackageType.Unknown;
        }
    }

    internal static class SmartDriverUtil
    {
        /// <summary>Downloads the file; a failure is only logged.</summary>
        internal static void DownloadFile(string url, string path)
        {
            try
            {
                using (WebClient client = new WebClient())
                    client.DownloadFile(url, path);
            }
            catch (WebException e)
            {
                LoggerUtil.LogException(e);
            }
        }
    }
}
