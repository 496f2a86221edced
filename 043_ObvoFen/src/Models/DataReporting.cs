using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace ObvoFen.Models
{
    /// <summary>What the check reports about its run.</summary>
    internal enum DataReportPropertyTrackIndex
    {
        FirstDetectedPrinterStatusValue,
        FirstDetectedAutomaticFirmwareUpdateStatusValue,
        FirstDetectedPrinterDriverUpdateStatusValue,
        FirstDetectedWindowsUpdateStatusValue,
        DiagnosedPrinterProductNumberValue,
        LastDetectedPrinterStatusValue,
        LastDetectedAutomaticFirmwareUpdateStatusValue,
        LastDetectedPrinterDriverUpdateStatusValue,
        LastDetectedWindowsUpdateStatusValue,
        PrinterStatusNotDetectedCount,
        PrinterOfflineStatusDetectedCount,
        PrinterOnlineStatusDetectedCount,
        PrinterAutomaticFirmwareValue,
        AutomaticFirmwareUpdateStatusNotDetectedCount,
        AutomaticFirmwareUpdateStatusNotEnabledCount,
        AutomaticFirmwareUpdateStatusEnabledCount,
        PrinterDriverStatusValue,
        PrinterDriverStatusNotDetectedCount,
        PrinterDriverStatusNotUpdatedCount,
        PrinterDriverStatusUpdatedCount,
        WindowsUpdateStatusValue,
        WindowsUpdateStatusNotDetectedCount,
        WindowsUpdateStatusNotUpdatedCount,
        WindowsUpdateStatusUpdatedCount
    }

    /// <summary>
    /// The run's report: values and counts by index, sent through the framework's report program
    /// (HPSFReport.exe, which must carry the maker's signature) when the user consented (CIPOptin).
    /// </summary>
    internal class DataReporting
    {
        private readonly Dictionary<DataReportPropertyTrackIndex, string> values = new Dictionary<DataReportPropertyTrackIndex, string>();
        private readonly Dictionary<DataReportPropertyTrackIndex, int> counts = new Dictionary<DataReportPropertyTrackIndex, int>();
        private readonly DateTime sessionStart = DateTime.Now;

        internal void AddTrackingValue(DataReportPropertyTrackIndex index, string value)
        {
            lock (values)
                values[index] = value;
        }

        /// <summary>Counts one more; reset starts the count again.</summary>
        internal void AddTrackingCount(DataReportPropertyTrackIndex index, bool reset)
        {
            lock (counts)
                counts[index] = (reset || !counts.ContainsKey(index) ? 0 : counts[index]) + 1;
        }

        private static bool CIPOptin
        {
            get
            {
                using (RegistryKey hpsf = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + @"\HPActiveSupport\HPSF"))
                    return hpsf != null && hpsf.GetValue("CIPOptin", "").ToString() == "1";
            }
        }

        /// <summary>Posts the report (app, version, run time, result, values as v&lt;n&gt;, counts as c&lt;n&gt;); the reason when it is not sent, else empty.</summary>
        internal string SendReportData(string appName, string result)
        {
            string reportProgram = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "HP", "HP Support Framework", "Resources", "HPSFReport.exe");
            if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(reportProgram))
                return "HPSFReport.exe is not signed";
            if (!CIPOptin)
                return "CIP is not set";
            string query = "?App=" + HttpUtility.UrlEncode(appName) + "&Ver=" + HttpUtility.UrlEncode(CommonUtils.AppVersion)
                + "&Lp=" + HttpUtility.UrlEncode(CommandLineParser.LaunchPoint) + "&Time=" + (long)(DateTime.Now - sessionStart).TotalSeconds
                + "&Res=" + HttpUtility.UrlEncode(result)
                + string.Concat(values.Select(value => "&v" + (int)value.Key + "=" + HttpUtility.UrlEncode(value.Value)))
                + string.Concat(counts.Select(count => "&c" + (int)count.Key + "=" + count.Value));
            DynamicInvoke.Invoke(reportProgram, "HPSFReport.HPSFApp", "PostIISLog", new object[] { query });
            return string.Empty;
        }
    }
}
