using System;
using System.Net;
using System.Threading;
using IXVEVO.SSF.Common;
using SolutionsFrameworkService.Models;

namespace IXVEVO.SSF.Controllers.Pit
{
    /// <summary>
    /// Supports PIT operations.
    /// </summary>
    public class PitController : Controller<PitArgs>
    {
        private static readonly string SwlsEnvironmentUri;

        static PitController()
        {
            // Read once per process; a null value is only logged here and surfaces later when the
            // Uri is built in the worker.
            SwlsEnvironmentUri = SsfConfigurationManager.AppSettings["SoftwareLookupServiceBaseUri"];
            if (SwlsEnvironmentUri == null)
            {
                DebugLog.LogDebugMessage("No Software Lookup Service URL found in config file.");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PitController"/> class.
        /// </summary>
        /// <param name="queryString">The query string.</param>
        /// <param name="cache">The cache.</param>
        /// <param name="request">The request object from which this request was sent.</param>
        public PitController(string queryString, ICache<ScanResult> cache, HttpListenerRequest request)
            : base(queryString, cache, request) { }

        public override void Run()
        {
            // A second request for the same key while a scan runs returns at once and leaves the
            // running scan to report.
            if (IsScanInProgress()) return;
            // Results are reset before the thread starts so callers polling immediately see a
            // fresh scan rather than a previous result.
            ResetResults(DateTime.UtcNow, null);
            // The scan runs on its own thread so Run returns without waiting for the network call
            // and version checks.
            new Thread(Worker).Start();
        }

        /// <summary>
        /// All the work for this object.
        /// </summary>
        private void Worker()
        {
            try
            {
                var pitChecker = new SoftwareChecker(SwlsEnvironmentUri, SetResults);
                pitChecker.GetSoftware(new PitArgs
                {
                    CC = Param.CC,
                    Client = Param.Client,
                    FriendlyName = Param.FriendlyName,
                    LC = Param.LC,
                    OS = Param.OS,
                    PID = Param.PID,
                    ProductNumber = Param.ProductNumber
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(String.Format("Error in PIT: {0}", ex.Message));
                }
                // Any failure, including a missing base URL from the static constructor, ends the
                // scan at progress 100 with a wrapped error, so pollers never wait for progress
                // that will not come.
                SetResults(100, DateTime.UtcNow, new Exception(ErrorCodes.PitError, ex));
            }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <returns>String</returns>
        protected override string GetKey()
        {
            return Param.GetKey();
        }
    }
}
