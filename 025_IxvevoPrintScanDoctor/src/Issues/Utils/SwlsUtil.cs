/*
 * Looks up a printer's driver-only package on the software lookup service. The two public entry
 * points build a query URI and hand it to a retry loop, which calls the query-and-parse step up to
 * three times. Each attempt fetches the response through the web wrapper, deserializes it as a
 * JSON list, turns each entry into a SoftwarePackage and keeps the first V4DriverOnly one. The web
 * wrapper reports failures by returning null and recording a status in a static property that
 * every call resets.
 */
namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    using Ixvevo.PrintScanDoctor.Helpers;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    public class SwlsUtil
    {
        public static SoftwarePackage QuerySwlsWithProductNumber(string productNumber)
        {
            // The product number goes in the third argument slot of the URI builder, leaving model
            // name and the second slot null.
            return SearchForDriverOnlyPackage(SwlsHelper.ConstructSwlsQueryUri(null, null, productNumber, true));
        }

        public static SoftwarePackage QuerySwlsWithModelname(string modelname)
        {
            // Same query path as the product-number lookup, but the model name fills the first
            // slot instead.
            return SearchForDriverOnlyPackage(SwlsHelper.ConstructSwlsQueryUri(modelname, null, null, true));
        }

        private static SoftwarePackage SearchForDriverOnlyPackage(Uri address)
        {
            SoftwarePackage driverOnlyPackage = null;
            int retryAttempt = 0;
            bool hasDriverOnlyPackage = false;
            LoggerUtil.LogEntry();

            // An attempt counts as successful once the response parses into a list, even an empty
            // one or one with no driver-only entry, so only failed requests or parses are retried.
            // For example, two failed attempts followed by a parsed list end the loop after
            // attempt three.
            while (hasDriverOnlyPackage == false)
            {
                ++retryAttempt;
                LoggerUtil.LogInfo($"Attempt {retryAttempt} to Get the Software Package List From SWLS");

                hasDriverOnlyPackage = QueryAndParseDriverPackageInfo(address, out driverOnlyPackage);
                // The cap is checked after the query, so the third attempt still runs before the
                // loop breaks.
                if (retryAttempt >= 3)
                {
                    LoggerUtil.LogInfo($"Stopping SWLS query as retry count reached {3}");
                    break;
                }

                Task.Delay(500).Wait(); // sleep for a bit before retrying a response from SWLS
            }

            // Null here covers both three failed attempts and a parsed list that held no
            // V4DriverOnly package.
            if (driverOnlyPackage == null)
            {
                LoggerUtil.LogInfo("Could not obtain driver only package from SWLS. Either SWLS query failed or no package is available");
            }

            LoggerUtil.LogExit();
            return driverOnlyPackage;
        }

        /// <summary>
        /// Returns null, rather than throwing, when the entry lacks an FTP URL or type, or when any
        /// step throws, such as a malformed URL in the Uri constructor.
        /// </summary>
        internal static SoftwarePackage CreateSoftwarePackage(SoftwareLookupPackageData swlsPkg)
        {
            SoftwarePackage newPackage = null;
            try
            {
                if (string.IsNullOrEmpty(swlsPkg.FtpURL) ||
                    string.IsNullOrEmpty(swlsPkg.Type))
                {
                    LoggerUtil.LogInfo("Insufficient data received from SWLS.  Package object not created.");
                    return newPackage;
                }

                SoftwarePackageType packageType = SwlsHelper.MapSoftwarePackageType(swlsPkg.Type);

                string description = string.Empty;
                if (!string.IsNullOrEmpty(swlsPkg.Description))
                {
                    // Decodes HTML entities in the text, so "&amp;" becomes "&".
                    description = WebUtility.HtmlDecode(swlsPkg.Description);
                }

                string version = string.Empty;
                if (!string.IsNullOrEmpty(swlsPkg.Version))
                {
                    version = swlsPkg.Version;
                }

                Uri ftpUrl = new Uri(swlsPkg.FtpURL);

                Uri helpUrl = null;
                if (!string.IsNullOrEmpty(swlsPkg.HelpURL))
                {
                    helpUrl = new Uri(swlsPkg.HelpURL);
                }

                string sha1 = string.Empty;
                if (!string.IsNullOrEmpty(swlsPkg.Identifier))
                {
                    sha1 = swlsPkg.Identifier;
                }

                // The size is always set to zero here, and the third constructor argument is
                // always empty.
                double fileSize = 0; 
                string productBrand = swlsPkg.PID;
                string modelName = swlsPkg.ModelName;

                newPackage = new SoftwarePackage(swlsPkg.Title, packageType, string.Empty, description, version, ftpUrl,
                    helpUrl, fileSize, productBrand, modelName, sha1);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogError("Exception caught reading software package data.", ex.Message);
            }

            return newPackage;
        }

        /// <summary>
        /// Returns true whenever a list was parsed. The out parameter is set only if a V4DriverOnly
        /// entry was found, so a caller may see true with a null package.
        /// </summary>
        private static bool QueryAndParseDriverPackageInfo(Uri address, out SoftwarePackage driverOnlyPackage)
        {
            driverOnlyPackage = null;
            bool isSuccess = false;
            LoggerUtil.LogEntry();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Task<string> webTask = WebRequestWrapper.WebGetRequestAsync(address);
            stopwatch.Stop();
            LoggerUtil.LogInfo("Elapsed time (msec) for request to SWLS: " + stopwatch.Elapsed.TotalMilliseconds);
            List<SoftwareLookupPackageData> swlsPackages = null;

            if (webTask != null)
            {
                try
                {
                    // Reading Result blocks the calling thread until the async request finishes.
                    // The wrapper returns null on failure, and any exception here is logged and
                    // leaves the list null, which makes the attempt count as failed.
                    swlsPackages = JsonConvert.DeserializeObject<List<SoftwareLookupPackageData>>(webTask.Result);
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogError("Exception caught deserializing software package JSON." + ex.Message, ex.Message);
                    swlsPackages = null;
                }
            }

            if (swlsPackages != null)
            {
                isSuccess = true;
                // Entries are checked in response order, and the first V4DriverOnly package wins.
                // Entries the factory rejects come back null and are skipped.
                foreach (SoftwareLookupPackageData package in swlsPackages)
                {
                    LoggerUtil.LogInfo("Package modelname = " + package.ModelName + ", Package Type = " + package.Type +
                        ", Package Title = " + package.Title + ", Package FTP Url = " + package.FtpURL);

                    SoftwarePackage pkg = SwlsUtil.CreateSoftwarePackage(package);
                    if (pkg != null &&
                        pkg.PackageType == SoftwarePackageType.V4DriverOnly)
                    {
                        LoggerUtil.LogInfo(pkg.PackageType +
                            " package found for " + package.ModelName);
                        LoggerUtil.LogInfo(pkg.ToString());

                        driverOnlyPackage = pkg;

                        LoggerUtil.LogInfo("V4DriverOnly Package found in SWLS query response.");
                        break;
                    }
                }
            }

            LoggerUtil.LogExit();
            return isSuccess;
        }
    }

    /// <summary>
    /// Wraps a plain HTTP GET that returns the body as a UTF-8 string, or null on any failure.
    /// </summary>
    public static class WebRequestWrapper
    {
        private const int DEFAULT_WEB_SERVER_TIMEOUT = 15000;

        /// <summary>
        /// Shared across all callers and cleared at the start of each request. It holds
        /// "WebException=" plus the status, or the exception type name, after a failed call.
        /// </summary>
        public static string OutputStatus { get; private set; }

        public static async Task<string> WebGetRequestAsync(Uri address, bool returnResponseUri = false, string userAgent = null, int timeoutMs = 0)
        {
            string output = null;
            OutputStatus = string.Empty;
            try
            {
                // Uses the system default proxy, so the request follows the machine's proxy
                // settings.
                WebRequest request = WebRequest.Create(address);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Method = "GET";

                // Use Async method to prevent deadlock that can occur when we call in a
                // synchronous context and there's no SynchronizationContext to capture and 
                // restore.
                WebResponse response = await request.GetResponseAsync();

                Stream stream = response.GetResponseStream();
                // If the response has no stream, the method returns null just as it does for a
                // failed request.
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        output = reader.ReadToEnd();
                    }
                }
            }
            catch (WebException wex)
            {
                // Failures are logged and swallowed, so callers see only a null result and
                // OutputStatus, never an exception.
                output = null;
                OutputStatus = "WebException=" + wex.Status;
                LoggerUtil.LogError("WebException caught: " + wex.Status + ", Request address: " + address + " - " + wex.Message + address, wex.Message);
                LoggerUtil.LogError("WebGetRequestError=" + OutputStatus + "; address = " + address);
            }
            catch (Exception exw)
            {
                output = null;
                OutputStatus = exw.GetType().ToString();
                LoggerUtil.LogError("Exception caught: " + exw.GetType() + ", Request address: " + address + address, exw.Message);
                LoggerUtil.LogError("WebGetRequestError=" + OutputStatus + "; address = " + address);
            }

            return output;
        }
    }
}
