/*
 * Collects usage metrics during a session and sends them as one query string through a separately
 * loaded report executable. AddTracking files integer results and error text into static
 * per-category lists, and Add_B_Property appends navigation indexes to an instance string.
 * SendReportData first checks the report executable's signature and turns the lists into p0 to p6
 * segments through AddTrackingAll. It stops if nothing was gathered. Otherwise it builds the query
 * with the seconds elapsed since the instance was created, invokes PostIISLog, and clears the
 * lists only after that call returns.
 */
using IXVEVO.SupportFramework.Common.Security;
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace BRALABEX.Utils
{
    internal class DataReporting
    {
        /// <summary>
        /// Captured when the instance is created; SendReportData measures elapsed time from here,
        /// so the instance should be created at session start.
        /// </summary>
        private DateTime sessionStartTime = DateTime.Now;
        /// <summary>
        /// Set by Add_B_Property and AddTrackingAll; SendReportData sends nothing while it is
        /// false.
        /// </summary>
        public bool HasData = false;

        /// <summary>
        /// AddTracking routes only p0 to p6 to lists; b1 to b4, p7 and p8 are accepted but stored
        /// nowhere. Numbering starts at 1, so p0 has the value 5.
        /// </summary>
        public enum InternalReportAttribute
        {
            b1 = 1,
            b2,
            b3,
            b4,
            p0,
            p1,
            p2,
            p3,
            p4,
            p5,
            p6,
            p7,
            p8
        }

        /// <summary>
        /// These lists are static, so values gather across every DataReporting instance in the
        /// process until a report is sent.
        /// </summary>
        private static List<int> executionTimes = new List<int>();
        private static List<int> tempFilesResults = new List<int>();
        private static List<int> prefetchFilesResults = new List<int>();
        private static List<int> sysFilecheckResults = new List<int>();
        private static List<int> recycleBinResults = new List<int>();
        private static List<int> webCleanUpResults = new List<int>();
        private static List<string> errorList = new List<string>();
 
        /// <summary>
        /// Each holds one category as rendered by AddTrackingAll, such as p1:3;p1:0 for results 3
        /// and 0.
        /// </summary>
        private string pValue0;
        private string pValue1;
        private string pValue2;
        private string pValue3;
        private string pValue4;
        private string pValue5;
        private string pValue6;
        /// <summary>
        /// Comma-separated navigation indexes sent as Nav; SendReportData does not reset it, so a
        /// reused instance keeps earlier entries.
        /// </summary>
        private string bValue;
        private int dPropertyCount = -1;
        private int pPropertyCount = -1;
        private int bPropertyCount = -1; 

        public void AddTracking(int uiIndex, InternalReportAttribute att, string desc = "")
        {
            // Negative values are stored as 0, so -2 is recorded as p1:0.
            if (uiIndex < 0) uiIndex = 0;

            // Dispatches on the member name; a name without a case falls through and nothing is
            // recorded.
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

                // Only this category uses desc; uiIndex is ignored for it.
                case "p6":
                    errorList.Add(desc);
                    break;
            }
        }

        public void Add_B_Property(int trackingIndex)
        {
            try
            {
                // The first index is written alone and later ones get a leading comma, so 4 then 9
                // gives 4,9.
                if (string.IsNullOrEmpty(bValue))
                {
                    bValue = bValue + trackingIndex.ToString();
                }
                else
                {
                    bValue = bValue + "," + trackingIndex.ToString();
                }

                HasData = true;
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in AddTracking: " + exc.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Rebuilds the pValue strings from the stored lists, so a second call does not repeat
        /// any entry.
        /// </summary>
        public void AddTrackingAll()
        {
            pValue0 = pValue1 = pValue2 = pValue3 = pValue4 = pValue5 = pValue6 = null;

            foreach (var x in executionTimes)
            {
                // The separator goes before every entry but the first, giving p0:12;p0:30 for
                // times 12 and 30.
                if (!string.IsNullOrEmpty(pValue0)) pValue0 += ";";
                pValue0 = pValue0 + "p0" + ":" + x.ToString();
                // Any stored entry in any list marks the instance as having data.
                HasData = true;
            }

            foreach (var x in tempFilesResults)
            {
                if (!string.IsNullOrEmpty(pValue1)) pValue1 += ";";
                pValue1 = pValue1 + "p1" + ":" + x.ToString();
                HasData = true;
            }

            foreach (var x in prefetchFilesResults)
            {
                if (!string.IsNullOrEmpty(pValue2)) pValue2 += ";";
                pValue2 = pValue2 + "p2" + ":" + x.ToString();
                HasData = true;
            }

            foreach (var x in sysFilecheckResults)
            {
                if (!string.IsNullOrEmpty(pValue3)) pValue3 += ";";
                pValue3 = pValue3 + "p3" + ":" + x.ToString();
                HasData = true;
            }

            foreach (var x in recycleBinResults)
            {
                if (!string.IsNullOrEmpty(pValue4)) pValue4 += ";";
                pValue4 = pValue4 + "p4" + ":" + x.ToString();
                HasData = true;
            }

            foreach (var x in webCleanUpResults)
            {
                if (!string.IsNullOrEmpty(pValue5)) pValue5 += ";";
                pValue5 = pValue5 + "p5" + ":" + x.ToString();
                HasData = true;
            }

            foreach (var x in errorList)
            {
                if (!string.IsNullOrEmpty(pValue6)) pValue6 += ";";
                pValue6 = pValue6 + "p6" + ":" + x.ToString();
                HasData = true;
            }
        }

        public string SendReportData(string appName, string resultString)
        {
            // Built from the Program Files path; the signature check below must pass before
            // anything else, including AddTrackingAll, runs.
            var reportExePath = CommonUtils.ProgramFilesPath + @"\HP\HP Support Framework\Resources\HPSFReport.exe";

            if (!WinTrust.VerifyHPSignature(reportExePath))
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SendData: HPSFReport.exe is not signed", DebugLog.IndentType.None);
                // Nothing is cleared on this path, so the gathered lists remain for a later
                // attempt.
                return "error";
            }

            AddTrackingAll();

            if (!HasData)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Metrics:SendData - No Report data collected, not sending metrics for this session", DebugLog.IndentType.None);
                return "error";
            }

            try
            {
                var timeSpan = DateTime.Now - sessionStartTime;

                // Formats days, hours, minutes and seconds as two-digit fields separated by dots.
                var executionTime = string.Format("{0:00}.{1:00}.{2:00}.{3:00}", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);


                try
                {
                    var splitTime = executionTime.Split('.', ':');

                    executionTime = ((long.Parse(splitTime[0], CultureInfo.InvariantCulture) * 24 * 3600) +
                    (long.Parse(splitTime[1], CultureInfo.InvariantCulture) * 3600) +
                    (long.Parse(splitTime[2], CultureInfo.InvariantCulture) * 60) +
                    long.Parse(splitTime[3], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                }
                catch { }

                // A null bValue concatenates as empty, so Nav= is sent with no value when no
                // navigation index was recorded.
                string queryStr = "?App=" + appName +
                    "&Ver=" + Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                    "&Lp=" + CommandLineParser.LaunchPoint +
                    "&Time=" + executionTime +
                    "&Res=" + resultString +
                    "&Type=0" +
                    "&Nav=" + bValue;

                var propertyStr = String.Empty;

                // Each non-empty category is followed by a semicolon except p6, so the string ends
                // with a semicolon when there are no errors.
                if (!string.IsNullOrEmpty(pValue0)) propertyStr = propertyStr + pValue0 + ";";
                if (!string.IsNullOrEmpty(pValue1)) propertyStr = propertyStr + pValue1 + ";";
                if (!string.IsNullOrEmpty(pValue2)) propertyStr = propertyStr + pValue2 + ";";
                if (!string.IsNullOrEmpty(pValue3)) propertyStr = propertyStr + pValue3 + ";";
                if (!string.IsNullOrEmpty(pValue4)) propertyStr = propertyStr + pValue4 + ";";
                if (!string.IsNullOrEmpty(pValue5)) propertyStr = propertyStr + pValue5 + ";";
                if (!string.IsNullOrEmpty(pValue6)) propertyStr = propertyStr + pValue6;

                // Cuts the segment to 512 characters from the end, so later categories such as
                // error text are the first to be lost.
                if (propertyStr?.Length > 512) propertyStr = propertyStr.Substring(0, 512);

                if (!string.IsNullOrEmpty(propertyStr)) queryStr = queryStr + "&p=" + propertyStr;

                // Passes the query as the single argument to PostIISLog; if this throws, the catch
                // returns 0 and the lists are kept.
                DynamicInvoke.Invoke(reportExePath, "HPSFReport.HPSFApp", "PostIISLog", new object[] { queryStr }, null, false, false);

                // The lists are static, so clearing them here empties them for every instance and
                // a later report starts from nothing.
                executionTimes.Clear();
                tempFilesResults.Clear();
                prefetchFilesResults.Clear();
                sysFilecheckResults.Clear();
                recycleBinResults.Clear();
                webCleanUpResults.Clear();
                errorList.Clear();

                // Results are strings: 1 for sent, 0 for an exception while building or sending,
                // and error for a failed signature check or no data.
                return "1";
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SendData exception: " + exc.Message, DebugLog.IndentType.None);

                return "0";
            }
        }
    }
}
