/*
 * Collects usage counters for one session and, when allowed, posts them as a single query string
 * to the support suite's reporting component. Callers record per-step results and error text
 * through AddTracking, and navigation indices through Add_B_Property. The per-step lists are
 * static, so every instance shares them, while the joined strings, bValue and HasData belong to
 * one instance. SendReportData checks the component's signature and the registry opt-in, then
 * calls AddTrackingAll to flatten the lists into pValue0 to pValue8. It then adds the session
 * length in seconds, caps the counters at 512 characters and invokes PostIISLog.
 */
using IXVEVO.SupportFramework.Common.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace BRALABEX.Utils
{
    /// <summary>
    /// Create one instance per session, because sessionStartTime is taken at construction and is
    /// where the reported Time value is measured from.
    /// </summary>
    internal class DataReporting
    {
        /// <summary>
        /// Static, so entries added through any instance build up here for the life of the process;
        /// each list belongs to one trigger attribute, this one to p0.
        /// </summary>
        private static List<int> executionTimes = new List<int>();
        private static List<int> tempFilesResults = new List<int>();
        private static List<int> prefetchFilesResults = new List<int>();
        private static List<int> sysFilecheckResults = new List<int>();
        private static List<int> recycleBinResults = new List<int>();
        private static List<int> webCleanUpResults = new List<int>();
        private static List<int> searchIndexing = new List<int>();
        private static List<int> storageSense = new List<int>();
        /// <summary>
        /// Holds the desc text passed with p6, not an index, so its entries are copied into pValue6
        /// as text.
        /// </summary>
        private static List<string> errorList = new List<string>();
        /// <summary>
        /// Set only by AddTrackingAll, and only when at least one list has an entry; SendReportData
        /// sends nothing while it stays false.
        /// </summary>
        public bool HasData = false;

        private DateTime sessionStartTime = DateTime.Now;
        /// <summary>
        /// Only pValue8 is given string.Empty; the others start null, and every IsNullOrEmpty check
        /// below treats null and empty the same way.
        /// </summary>
        private string pValue0, pValue1, pValue2, pValue3, pValue4, pValue5, pValue6, pValue7, pValue8 = string.Empty;
        private int dPropertyCount = -1, pPropertyCount = -1, bPropertyCount = -1;
        /// <summary>
        /// Comma-separated navigation indices built by Add_B_Property and sent as the Nav
        /// parameter, which may be empty.
        /// </summary>
        private string bValue = string.Empty;

        /// <summary>
        /// AddTracking acts only on p0 to p8, each of which selects one list; b1 to b4 match no
        /// case in its switch and record nothing.
        /// </summary>
        public enum InternalReportAttribute
        {
            //Navigational props
            b1 = 1,
            b2 = 2,
            b3 = 3,
            b4 = 4,

            //trigger properties
            p0 = 5,
            p1 = 6,
            p2 = 7,
            p3 = 8,
            p4 = 9,
            p5 = 10,
            p6 = 11,
            p7 = 12,
            p8 = 13
        }

        /// <summary>
        /// A negative uiIndex is clamped to 0, so AddTracking(-3, InternalReportAttribute.p1)
        /// stores 0 in tempFilesResults; for p6, uiIndex is ignored and desc is stored instead.
        /// </summary>
        public void AddTracking(int uiIndex, InternalReportAttribute att, string desc = "")
        {
            if (uiIndex < 0)
            {
                uiIndex = 0;
            }

            // The switch compares the enum member's name as a string, so renaming a member without
            // changing its case label means nothing is recorded for it.
            switch (att.ToString())
            {
                case "p0":
                    executionTimes.Add(uiIndex);
                    break;

                case "p1":
                    tempFilesResults.Add(uiIndex);
                    break;

                case "p2":
                    prefetchFilesResults.Add(uiIndex);
                    break;

                case "p3":
                    sysFilecheckResults.Add(uiIndex);
                    break;

                case "p4":
                    recycleBinResults.Add(uiIndex);
                    break;

                case "p5":
                    webCleanUpResults.Add(uiIndex);
                    break;

                case "p6":
                    errorList.Add(desc);
                    break;
                case "p7":
                    searchIndexing.Add(uiIndex);
                    break;
                case "p8":
                    storageSense.Add(uiIndex);
                    break;
            }
        }

        /// <summary>
        /// Appends with a comma only after the first value, so calls with 2 and then 5 leave bValue
        /// as "2,5".
        /// </summary>
        public void Add_B_Property(int trackingIndex)
        {
            try
            {
                if (string.IsNullOrEmpty(bValue))
                {
                    bValue += trackingIndex.ToString();
                }
                else
                {
                    bValue += "," + trackingIndex.ToString();
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in AddTracking: " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Turns each list entry into "pN:value" and joins the entries with ';'; for example,
        /// tempFilesResults holding 3 and 5 gives pValue1 = "p1:3;p1:5". Results are appended to
        /// whatever the pValue strings already hold.
        /// </summary>
        public void AddTrackingAll()
        {

            foreach (int index in executionTimes)
            {
                if (!String.IsNullOrEmpty(pValue0))
                {
                    pValue0 += ";";
                }
                pValue0 += "p0:" + index.ToString();

                HasData = true;
            }

            foreach (int index in tempFilesResults)
            {
                if (!String.IsNullOrEmpty(pValue1))
                {
                    pValue1 += ";";
                }
                pValue1 += "p1:" + index.ToString();
                HasData = true;
            }

            foreach (int index in prefetchFilesResults)
            {
                if (!String.IsNullOrEmpty(pValue2))
                {
                    pValue2 += ";";
                }
                pValue2 += "p2:" + index.ToString();
                HasData = true;
            }

            foreach (int index in sysFilecheckResults)
            {
                if (!String.IsNullOrEmpty(pValue3))
                {
                    pValue3 += ";";
                }
                pValue3 += "p3:" + index.ToString();
                HasData = true;
            }


            foreach (int index in recycleBinResults)
            {
                if (!String.IsNullOrEmpty(pValue4))
                {
                    pValue4 += ";";
                }
                pValue4 += "p4:" + index.ToString();
                HasData = true;
            }

            foreach (int index in webCleanUpResults)
            {
                if (!String.IsNullOrEmpty(pValue5))
                {
                    pValue5 += ";";
                }
                pValue5 += "p5:" + index.ToString();

                HasData = true;
            }

            // Error texts are copied as they are, so an entry " 42-[C1]" from ReadXML becomes "p6:
            // 42-[C1]".
            foreach (string index in errorList)
            {
                if (!String.IsNullOrEmpty(pValue6))
                {
                    pValue6 += ";";
                }
                pValue6 += "p6:" + index.ToString();
                HasData = true;
            }
            foreach (int index in searchIndexing)
            {
                if (!String.IsNullOrEmpty(pValue7))
                {
                    pValue7 += ";";
                }
                pValue7 += "p7:" + index.ToString();
                HasData = true;
            }

            foreach (int index in storageSense)
            {
                if (!String.IsNullOrEmpty(pValue8))
                {
                    pValue8 += ";";
                }
                pValue8 += "p8:" + index.ToString();
                HasData = true;
            }

        }

        /// <summary>
        /// Read from the registry on every access; true only when the key exists and its CIPOptin
        /// value equals the string "1", with "" used when the value is absent.
        /// </summary>
        public bool CIPOptin
        {
            get
            {
                var hklm = Microsoft.Win32.Registry.LocalMachine;
                using (var key = hklm.OpenSubKey(@"Software\WOW6432Node\HP\HPActiveSupport\HPSF"))
                {
                    return key != null && (string)key.GetValue("CIPOptin", "") == "1";
                }
            }
        }

        /// <summary>
        /// Returns "error" when the component is unsigned, the opt-in is off or no data was
        /// collected, "1" after the invoke call returns, and "0" when an exception is caught. Both
        /// checks run before AddTrackingAll, so nothing is flattened when either fails.
        /// </summary>
        public string SendReportData(string appName, string resultString)
        {
            string pluginPath;
            pluginPath = CommonUtils.ProgramFilesPath + @"\HP\HP Support Framework\Resources\HPSFReport.exe";

            if (!WinTrust.VerifyHPSignature(pluginPath))
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("SendData: HPSFReport.exe is not signed", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
                return "error";
            }

            if (!CIPOptin)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("SendData: CIP is not set", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
                return "error";
            }

            try
            {
                // Span covers the time since this instance was constructed, not since the first
                // tracked event.
                TimeSpan Span = DateTime.Now - sessionStartTime;
                string timeText = string.Format("{0:00}.{1:00}.{2:00}.{3:00}", Span.Days, Span.Hours, Span.Minutes, Span.Seconds);
                AddTrackingAll();

                if (!HasData)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    {
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Metrics:SendData - No Report data collected, not sending metrics for this session", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    }
                    return "error";
                }

                try
                {
                    string[] timeTextSplit = timeText.Split('.', ':');
                    timeText = (
                            (long.Parse(timeTextSplit[0], CultureInfo.InvariantCulture) * 24L * 3600L) +
                            (long.Parse(timeTextSplit[1], CultureInfo.InvariantCulture) * 3600L) +
                            (long.Parse(timeTextSplit[2], CultureInfo.InvariantCulture) * 60L) +
                            long.Parse(timeTextSplit[3], CultureInfo.InvariantCulture)

                        ).ToString(CultureInfo.InvariantCulture);
                }
                catch { }

                // Type is always 0 here; Ver is the executing assembly's version and Lp comes from
                // CommandLineParser.LaunchPoint.
                string reportString = "?App=" + appName + "&Ver=" +
                                        Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                                        "&Lp=" + CommandLineParser.LaunchPoint +
                                        "&Time=" + timeText + "&Res=" + resultString + "&Type=0" + "&Nav=" + bValue;
                // Each non-empty pValue is followed by ';' except pValue8, so with only pValue1
                // set, pString is "p1:3;p1:5;".
                string pString = string.Empty;
                if (!string.IsNullOrEmpty(pValue0))
                {
                    pString += pValue0 + ";";
                }
                if (!string.IsNullOrEmpty(pValue1))
                {
                    pString += pValue1 + ";";
                }
                if (!string.IsNullOrEmpty(pValue2))
                {
                    pString += pValue2 + ";";
                }
                if (!string.IsNullOrEmpty(pValue3))
                {
                    pString += pValue3 + ";";
                }
                if (!string.IsNullOrEmpty(pValue4))
                {
                    pString += pValue4 + ";";
                }
                if (!string.IsNullOrEmpty(pValue5))
                {
                    pString += pValue5 + ";";
                }
                if (!string.IsNullOrEmpty(pValue6))
                {
                    pString += pValue6 + ";";
                }
                if (!string.IsNullOrEmpty(pValue7))
                {
                    pString += pValue7 + ";";
                }
                if (!string.IsNullOrEmpty(pValue8))
                {
                    pString += pValue8;
                }

                // Caps the counter block at 512 characters; the cut can fall in the middle of an
                // entry.
                if (pString?.Length > 512)
                {
                    pString = pString.Substring(0, 512);
                }

                // The p parameter is added only when there is counter text to send.
                if (!string.IsNullOrEmpty(pString))
                {
                    reportString += "&p=" + pString;
                }

                // Loads HPSFReport.HPSFApp from the path whose signature was checked above and
                // calls PostIISLog with the finished query string.
                IXVEVO.SupportFramework.Common.Utilities.DynamicInvoke.Invoke(pluginPath, "HPSFReport.HPSFApp", "PostIISLog", new object[] { reportString }, null, false, false);
                return "1";
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("SendData exception: " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
                return "0";
            }
        }
    }

}
