using System.Collections.Generic;
using IXVEVO.SSF.Controllers.Pit;
using IXVEVO.SUDFClient.Model;

namespace IXVEVO.SUDFClient.Detector
{
    /// <summary>Compares each update with the version installed (the Uninstall store's entry of its upgrade code).</summary>
    internal class PrinterUpdateDetector
    {
        /// <summary>Status "not installed", "out of date" or "current"; OldVersion the installed one.</summary>
        public void SetStatus(List<SwlsObject> updates, string productInstance)
        {
            foreach (SwlsObject update in updates)
            {
                update.OldVersion = VersionChecker.GetInstallerVersion(update.UpgradeCode);
                update.Status = SoftwareChecker.CompareVersion(update.OldVersion, update.Version);
            }
        }
    }
}
