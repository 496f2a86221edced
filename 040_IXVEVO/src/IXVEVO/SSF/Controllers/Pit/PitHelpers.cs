using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.SSF.Common;
using SolutionsFrameworkService.Models;
using FH = FusionHarvester;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace IXVEVO.SSF.Controllers.Pit
{
    public class SoftwareChecker
    {
        private readonly string _swlsEnvironmentUri;

        /// <summary>
        /// Method to be called by PIT caller to get the needed results
        /// </summary>
        private readonly Action<int, DateTime, object> _callback;

        public SoftwareChecker(string swlsEnvironmentUri)
        {
            _swlsEnvironmentUri = swlsEnvironmentUri;
        }

        public SoftwareChecker(string swlsEnvironmentUri, Action<int, DateTime, object> callback)
        {
            _swlsEnvironmentUri = swlsEnvironmentUri;
            // A null callback becomes a no-op, so with this constructor the null checks in
            // GetSoftware always pass.
            _callback = callback ?? ((progress, time, result) => { });
        }

        public List<SwlsObject> GetSoftware(PitArgs pitArgs)
        {
            var swlsClient = new SwlsClient(new Uri(_swlsEnvironmentUri));
            List<SwlsObject> listResult = swlsClient.CallSoftwareLookupService(new PitArgs
            {
                CC = pitArgs.CC,
                Client = pitArgs.Client,
                FriendlyName = pitArgs.FriendlyName,
                LC = pitArgs.LC,
                OS = pitArgs.OS,
                PID = pitArgs.PID,
                ProductNumber = pitArgs.ProductNumber
            });

            // call back after swls service return
            if (_callback != null)
            {
                // Half progress is reported with the raw service list before any local checks;
                // Status and OldVersion are still unset at this point.
                _callback(50, DateTime.UtcNow, listResult);
            }

            // A null list from the client throws here and is reported as an error by the caller.
            foreach (var result in listResult)
            {
                // Set the InstanceVersion based on the instance in the registry
                var itemInformation = new FH.FusionHarvester().HarvestLaserJetInformation(result.UpgradeCode, result.FriendlyName);

                // Compare the Type founded in the registry with the one the swls sent us. Only if both are equals we are going to take into
                // consideration the InstanceVersion. Otherwise we set the version as an empty string
                string installerVersion = "";
                if (itemInformation != null && itemInformation.Type != null && result.Type != null)
                {
                    // The harvested version is trusted only when its type matches the service's
                    // type, so a same-code entry of a different kind is not taken as installed.
                    installerVersion = itemInformation.Type.Equals(result.Type, StringComparison.OrdinalIgnoreCase) ? itemInformation.InstanceVersion : "";
                }

                // If version is empty we query the registry to get information from the Uninstall registry store
                if (string.IsNullOrEmpty(installerVersion))
                {
                    installerVersion = VersionChecker.GetInstallerVersion(result.UpgradeCode);
                }

                result.Status = CompareVersion(installerVersion, result.Version);
                // OldVersion is never null, so consumers get an empty string for software that is
                // not installed.
                result.OldVersion = installerVersion ?? "";
            }

            if (_callback != null)
            {
                _callback(100, DateTime.UtcNow, listResult);
            }

            return listResult;
        }

        /// <summary>
        /// Compare two version
        /// </summary>
        /// <param name="installer">The local one</param>
        /// <param name="swls">The remote one</param>
        public static string CompareVersion(string installer, string swls)
        {
            string status = string.Empty;
            if (!string.IsNullOrEmpty(installer))
            {
                // Both strings must parse as System.Version, e.g. "1.2.3"; a malformed or null
                // remote version throws and fails the whole scan.
                var installerVersion = new Version(installer);
                var swlsVersion = new Version(swls);
                var comparison = installerVersion.CompareTo(swlsVersion);

                // Comparison <  0 installer < swls
                // Comparison == 0 installer == swls
                // Comparison >  0 installer > swls
                if (comparison < 0)
                {
                    // A local version newer than the remote one matches neither branch and leaves
                    // the status empty.
                    status = "out of date";
                }
                else if (comparison == 0)
                {
                    status = "current";
                }
            }
            else
            {
                status = "not installed";
            }

            return status;
        }
    }

    public class SwlsClient
    {
        private readonly Uri _basePidsUri;

        public SwlsClient(Uri basePidsUri)
        {
            _basePidsUri = basePidsUri;
        }

        /// <summary>
        /// Call the SWLS service to get the list of software
        /// </summary>
        /// <param name="swlsArgs">Product number, friendly name, client name, language code, country code, product ID and operating system</param>
        /// <returns>List of SwlsObject</returns>
        public List<SwlsObject> CallSoftwareLookupService(PitArgs swlsArgs)
        {
            // Each value is URL encoded, so an ampersand, '#' or space in a field stays in that field.
            var queryString = String.Format("?ProductNumber={0}&FriendlyName={1}&ClientName={2}&lc={3}&cc={4}&pid={5}&os={6}",
                                                                WebUtility.UrlEncode(swlsArgs.ProductNumber), WebUtility.UrlEncode(swlsArgs.FriendlyName), WebUtility.UrlEncode(swlsArgs.Client), WebUtility.UrlEncode(swlsArgs.LC), WebUtility.UrlEncode(swlsArgs.CC),
                                                                WebUtility.UrlEncode(swlsArgs.PID), WebUtility.UrlEncode(swlsArgs.OS));

            var webRequest = (HttpWebRequest)WebRequest.Create(String.Format("{0}/solutions/software{1}", _basePidsUri, queryString));
            // The response and its reader are disposed, so the connection goes back to the pool;
            // non-success HTTP status codes throw from GetResponse.
            string outputText;
            using (var response = webRequest.GetResponse())
            {
                var responseStream = response.GetResponseStream();
                if (responseStream == null)
                {
                    return null;
                }


                using (var reader = new StreamReader(responseStream))
                    outputText = reader.ReadToEnd();
            }

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Property names in the JSON must match SwlsObject; unknown fields are ignored and
            // missing ones stay null.
            return serializer.Deserialize<List<SwlsObject>>(outputText);
        }

    }
}
