using System.Collections.Generic;

namespace IXVEVO.SUDFClient.Report
{
    /// <summary>
    /// What the tasks of this run report: error codes (U_4 no cached answer, U_5 unreadable,
    /// U_6 not saved, U_7 service faults, U_8 failures), the service call's time and result, the
    /// number of updates it sent and of those not installed.
    /// </summary>
    public class Session
    {
        public static Session Instance { get; } = new Session();

        public List<string> Error { get; } = new List<string>();
        public string UpdTime { get; set; }
        public string UpdRes { get; set; }
        public string UpdRec { get; set; }
        public string UpdCount { get; set; }
    }
}
