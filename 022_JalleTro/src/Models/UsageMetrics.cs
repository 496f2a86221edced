/*
 * Accumulates per-session usage metrics in three text buffers and posts them through a separate
 * report executable. AddTracking, AddDiagnosticInfo and AddMastiffError append to the navigation,
 * diagnostic and error buffers and set HasData. SendData checks, in order, the executable's
 * signature, the CIPOptin registry flag and HasData. It then builds a query string with the
 * session uptime and optional device fields and hands it to DynamicInvoke by class and method
 * name. The buffers are not cleared after sending, so a second SendData posts everything gathered
 * so far again.
 */
#region Imports

using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Reflection;
using System.Web;
using JalleTro.Utils;

#endregion

namespace JalleTro.Models
{
    public class UsageMetrics
    {
        public bool HasData;
        private String bValue;
        private String dValue;
        private String pValue;
        /// <summary>
        /// Set when the instance is created; SendData measures the reported uptime from this point.
        /// </summary>
        DateTime sessionStartTime = DateTime.Now;


        /// <summary>
        /// These three properties are write-only from outside, and SendData adds each one as a
        /// query parameter only when it is non-empty.
        /// </summary>
        public string DevicePn { private get; set; }

        public string DevicePL { private get; set; }

        public string DeviceUUID { private get; set; }

        /// <summary>
        /// Reopens the key on every read. The result is true only when the CIPOptin string value is
        /// exactly 1, so a missing key or value counts as not opted in.
        /// </summary>
        public bool CIPOptin
        {
            get
            {
                using (RegistryKey keyHPSF = Registry.LocalMachine.OpenSubKey(RegPaths.Local_HPSF))
                    return (keyHPSF != null && (String)keyHPSF.GetValue("CIPOptin", "") == "1");
            }
        }

        /// <summary>
        /// Add tracking code.
        /// </summary>
        /// <param name="trackingIndex"></param>
        public void AddTracking(int trackingIndex)
        {
            try
            {
                // The first index becomes the whole buffer and later ones follow after commas,
                // giving, for example, 3,17,42.
                if (string.IsNullOrEmpty(bValue))
                {
                    bValue += trackingIndex.ToString();
                }
                else
                {
                    bValue = bValue + "," + trackingIndex.ToString();
                }
                HasData = true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in AddTracking: " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
            }
        }  

        /// <summary>
        /// Add Diagnostic Metrics.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void AddDiagnosticInfo(int index, int value)
        {
            try
            {
                if (!String.IsNullOrEmpty(dValue))
                    dValue += ";";
                // Entries take the form d4:120 and are joined by semicolons, for example
                // d4:120;d7:1.
                dValue = dValue + "d" + index.ToString() + ":" + value.ToString();
                HasData = true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in AddDiagnosticInfo: " + ex.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Add the mastiff error code
        /// </summary>
        /// <param name="errorCode"></param>
        public void AddMastiffError(string errorCode)
        {
            try
            {
                if (!String.IsNullOrEmpty(pValue))
                    pValue += ";";
                // Each error becomes p0: followed by its code, every one under the same index 0,
                // joined by semicolons.
                pValue = pValue + "p0:" + errorCode;
                HasData = true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in AddErrorInfo: " + ex.Message, DebugLog.IndentType.None);
            }
        }

        public void SendData()
        {
            // The executable path is fixed under Program Files, and nothing is sent unless that
            // file passes the signature check below.
            string sHPSFReportPath = Common.ProgramFilesPath + "\\HP\\HP Support Framework\\Resources\\HPSFReport.exe";

            if (!IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(sHPSFReportPath))
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("SendData: HPSFReport.exe is not signed", DebugLog.IndentType.None);
                return;
            }

            if (!CIPOptin)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("SendData: CIP is not set", DebugLog.IndentType.None);
                return;
            }

            if (!HasData)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Metrics:SendData - No tracking, diag or error metrics are reported, not sending metrics for this session", DebugLog.IndentType.None);
                return;
            }

            try
            {
                TimeSpan timeDiff = DateTime.Now - sessionStartTime;
                string appUptime = string.Format("{0:00}.{1:00}.{2:00}.{3:00}", timeDiff.Days, timeDiff.Hours, timeDiff.Minutes, timeDiff.Seconds);

                try
                {
                    string[] arrUptime = appUptime.Split(new[] { '.', ':' });
                    appUptime = (Int64.Parse(arrUptime[0], CultureInfo.InvariantCulture) * 24L * 3600L + Int64.Parse(arrUptime[1], CultureInfo.InvariantCulture) * 3600L + Int64.Parse(arrUptime[2], CultureInfo.InvariantCulture) * 60L + Int64.Parse(arrUptime[3], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                }
                catch { }

                // Nav is appended without URL encoding. The tracking buffer holds only digits and
                // commas, and a null buffer leaves Nav empty.
                string postQueryString = "?App=" + HttpUtility.UrlEncode(Common.AppProductName) +
                    "&Ver=" + HttpUtility.UrlEncode(Assembly.GetExecutingAssembly().GetName().Version.ToString()) +
                    "&Lp=" + HttpUtility.UrlEncode("0") +
                    "&Time=" + HttpUtility.UrlEncode(appUptime) +
                    "&Res=" + HttpUtility.UrlEncode("0") +
                    "&Type=" + HttpUtility.UrlEncode("1") +
                    "&Nav=" + bValue;

                // The raw diagnostic and error buffers are cut to 512 characters before encoding
                // and stay cut in the fields, so the encoded text can be longer than 512
                // characters.
                if (dValue?.Length > 512) dValue = dValue.Substring(0, 512);
                if (pValue?.Length > 512) pValue = pValue.Substring(0, 512);
                if (!String.IsNullOrEmpty(dValue)) postQueryString = postQueryString + "&d=" + HttpUtility.UrlEncode(dValue);
                if (!String.IsNullOrEmpty(pValue)) postQueryString = postQueryString + "&p=" + HttpUtility.UrlEncode(pValue);
                if (!string.IsNullOrEmpty(DevicePn)) postQueryString += $"&DevicePn={HttpUtility.UrlEncode(DevicePn)}";
                if (!string.IsNullOrEmpty(DevicePL)) postQueryString += $"&DevicePL={HttpUtility.UrlEncode(DevicePL)}";
                if (!string.IsNullOrEmpty(DeviceUUID)) postQueryString += $"&DeviceUUID={HttpUtility.UrlEncode(DeviceUUID)}";

                // Dt carries the current UTC date in invariant yyyy-MM-dd form.
                postQueryString += "&Dt=" + HttpUtility.UrlEncode(DateTime.UtcNow.ToString("yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo));

                // The built string starts with ? and is passed as the single argument to
                // PostIISLog. Any exception from this call is logged and swallowed.
                DynamicInvoke.Invoke(sHPSFReportPath, "HPSFReport.HPSFApp", "PostIISLog", new object[] { postQueryString });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("SendData exception: " + ex.Message, DebugLog.IndentType.None);
            }
        }
    }
}
