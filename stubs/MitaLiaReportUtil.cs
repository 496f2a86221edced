// Stand-in for the update program's usage logging, which posts each update's outcome to the
// maker's logging servers: here the line it would post goes to the debug log.
using IXVEVO.SSF.Common;

namespace MitaLia
{
    public static class ReportUtil
    {
        /// <summary>An update's state change (postponed, dismissed, blocked), or its install's start.</summary>
        public static void SendUpdateIISLog(Update update, bool isInstall)
        {
            Post("Update", update, isInstall);
        }

        /// <summary>An install's end, successful or not.</summary>
        public static void SendUpdateInstallIISLog(Update update, bool succeeded)
        {
            Post("Install", update, succeeded);
        }

        private static void Post(string kind, Update update, bool flag)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage(string.Format("IIS log: {0}&SN={1}&SP={2}&Id={3}&Res={4}&Postpone={5}&Flag={6}&Client={7}&Session={8}",
                    kind, update.SerialNumber, update.SPName, update.SoftwareID, update.Result, update.PostponeStatus, flag, SharedCommon.Client, SharedCommon.SessionID));
        }
    }
}
