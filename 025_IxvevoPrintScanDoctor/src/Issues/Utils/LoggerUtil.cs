/*
 * The doctor's log: entries, exits, information and errors of its methods, written to the
 * support framework's debug log with the calling method's name.
 */
using System;
using System.Runtime.CompilerServices;
using IXVEVO.SSF.Common;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal static class LoggerUtil
    {
        private static void Write(string text, string method, DebugLog.IndentType indent = DebugLog.IndentType.None)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[PSDR] " + method + ": " + text, indent);
        }

        internal static void LogEntry(string message = "", [CallerMemberName] string method = "")
        {
            Write("Entry " + message, method, DebugLog.IndentType.Indent);
        }

        internal static void LogEntry(char marker, [CallerMemberName] string method = "")
        {
            LogEntry(marker.ToString().Trim(), method);
        }

        internal static void LogExit(string message = "", [CallerMemberName] string method = "")
        {
            Write("Exit " + message, method, DebugLog.IndentType.Outdent);
        }

        internal static void LogExit(char marker, [CallerMemberName] string method = "")
        {
            LogExit(marker.ToString().Trim(), method);
        }

        internal static void LogInfo(string message, [CallerMemberName] string method = "")
        {
            Write(message, method);
        }

        /// <summary>Each line of the text as its own entry.</summary>
        internal static void LogMultiLineInfo(string message, [CallerMemberName] string method = "")
        {
            foreach (string line in (message ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                Write(line, method);
        }

        internal static void LogError(string message, string details = "", [CallerMemberName] string method = "")
        {
            Write("Error " + message + (string.IsNullOrEmpty(details) ? string.Empty : " (" + details + ")"), method);
        }

        internal static void LogException(Exception e, string message = "", [CallerMemberName] string method = "")
        {
            Write("Exception " + message + " " + e, method);
        }

        /// <summary>Notes in the exception's data the method where it was caught, and gives it back to be thrown on.</summary>
        internal static Exception AddErrorContext(Exception e, [CallerMemberName] string method = "")
        {
            e.Data["InternalErrorKey"] = method;
            LogException(e, string.Empty, method);
            return e;
        }
    }
}
