using System;
using System.Collections.Generic;
using System.Diagnostics;
using IXVEVO.SSF.Controllers.Pit;
using MitaLia.Properties;

namespace MitaLia
{
    public class DetectUtil
    {
        /// <summary>Whether the system started after the program's last run.</summary>
        public static bool IsSystemRestarted()
        {
            DateTime bootTime = DateTime.Now - TimeSpan.FromSeconds(Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency);
            return Settings.Default.LastRun.HasValue && bootTime > Settings.Default.LastRun.Value;
        }

        /// <summary>
        /// After a restart, each installed update that waited for it is checked: installed at its
        /// version (the Uninstall store's entry of its upgrade code) it is resolved, else it is to
        /// install again.
        /// </summary>
        public void ValidateCompletedUpdates()
        {
            if (!IsSystemRestarted())
                return;
            foreach (Update update in FileUtil.LoadPendingUpdates(string.Empty))
            {
                bool installed = SoftwareChecker.CompareVersion(VersionChecker.GetInstallerVersion(update.UpgradeCode), update.Version) == "current";
                update.CanBeDetected = installed ? "1" : "0";
                update.Result = installed ? IssueResult.Resolved : IssueResult.Failed;
                update.StatusChangeDate = DateTime.UtcNow;
                FileUtil.SaveToFile(new List<Update> { update }, false, update.SerialNumber);
            }
        }
    }
}
