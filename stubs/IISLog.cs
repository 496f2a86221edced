// Stand-in for the usage logging of the warranty checker, which posts each lookup's outcome to the
// maker's logging servers: here the line it would post goes to the debug log.
using IXVEVO.SSF.Common;

namespace BRIVAZA
{
    static class IISLog
    {
        /// <summary>
        /// The program's first argument, sent with every line.
        /// </summary>
        public static string Param;

        public static bool DisableIISLog;

        public static void PostIISLog(string serialNumber, string productNumber, string countryCode, string code = "", string message = "", string elapsedTime = "", string result = "")
        {
            if (!DisableIISLog && DebugLog.IsDebug)
                DebugLog.LogDebugMessage(string.Format("IIS log: Param={0}&SN={1}&PN={2}&CC={3}&Code={4}&Msg={5}&Time={6}&Res={7}", Param, serialNumber, productNumber, countryCode, code, message, elapsedTime, result));
        }
    }
}
