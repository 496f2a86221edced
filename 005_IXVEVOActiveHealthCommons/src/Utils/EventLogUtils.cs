using System;
using System.Diagnostics;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public static class EventLogUtils
    {
        /// <summary>
        /// Writes to the Application log under the application's name; a log that can't be
        /// written to is skipped, for reporting must not stop the caller.
        /// </summary>
        public static void WriteEntryInEvents(string message, EventLogEntryType type, WindowsEventCodes code)
        {
            try
            {
                EventLog.WriteEntry(ActiveHealthConstants.ApplicationName, message, type, (int)code);
            }
            catch (Exception)
            {
                // nothing
            }
        }
    }
}
