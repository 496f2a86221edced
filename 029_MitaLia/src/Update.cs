using System;
using System.Web.Script.Serialization;

namespace MitaLia
{
    /// <summary>The codes of an update's outcome (sent with its usage log line).</summary>
    public static class IssueResult
    {
        public const int Unresolved = 0;
        public const int Resolved = 1;
        public const int Failed = 2;
        public const int PostponeNever = 3;
        public const int Postpone1Day = 4;
        public const int Postpone1Week = 5;
        public const int Postpone1Month = 6;
        public const int MsiLockError = 20;
    }

    public static class PostPoneChoice
    {
        public const int NotPostponed = IssueResult.Unresolved;
    }

    /// <summary>
    /// One update of a device as the scan found it and the user handled it. CanBeDetected: "0" to
    /// install, "1" installed, "2" no longer offered, "3" installed and waiting for a restart.
    /// </summary>
    public class Update
    {
        public string SerialNumber { get; set; }
        public string SoftwareID { get; set; }
        /// <summary>The package's name (its file name).</summary>
        public string SPName { get; set; }
        public string Symptom { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public int SPSize { get; set; }
        public string UrlResultUI { get; set; }
        public string SilentInstallCmd { get; set; }
        public string UpgradeCode { get; set; }
        public Enums.ActionType ActionType { get; set; }
        /// <summary>0 critical (installed on its own), 1 recommended.</summary>
        public int Importance { get; set; }
        public string CanBeDetected { get; set; } = "0";
        public int Result { get; set; }
        public int PostponeStatus { get; set; }
        public DateTime StatusChangeDate { get; set; }
        public DateTime DetectedDate { get; set; }
        public bool IsNotified { get; set; }
        public bool IsMSIPending { get; set; }

        [ScriptIgnore]
        public bool IsPending
        {
            get { return CanBeDetected == "3"; }
        }

        /// <summary>Whether the user's postponement of it has run out (or there is none).</summary>
        [ScriptIgnore]
        public bool IsPostponeOver
        {
            get
            {
                switch (PostponeStatus)
                {
                    case IssueResult.PostponeNever:
                        return false;
                    case IssueResult.Postpone1Day:
                        return DateTime.UtcNow >= StatusChangeDate.AddDays(1);
                    case IssueResult.Postpone1Week:
                        return DateTime.UtcNow >= StatusChangeDate.AddDays(7);
                    case IssueResult.Postpone1Month:
                        return DateTime.UtcNow >= StatusChangeDate.AddMonths(1);
                    default:
                        return true;
                }
            }
        }
    }
}
