/*
 * Validates and runs a named diagnostic command through PrintUtil and returns its response string.
 * Validation runs first, outside the lock. It checks that the OS allows diagnostics, that both
 * inputs are non-empty and that the service check passes. Any rejection or exception is returned
 * as an XML failure result with code 1 instead of being thrown.
 */
using Ixvevo.PrintScanDoctor.Issues.Utils;
using static Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class RunCommandHelper
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// The checks run in a fixed order and the first failure sets the message, so on an
        /// unsupported OS even empty inputs get the OS message.
        /// </summary>
        internal static bool ValidateExecuteRunCommandFunctionInputs(string functionName, string parameters, out string response)
        {
            response = "";
            
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response = "Unable to execute function on this OS version. OS version should be RS5 or above";
                return false;
            }

            if (string.IsNullOrEmpty(functionName) || string.IsNullOrEmpty(parameters))
            {
                response = "Input parameters can not be empty or null.";
                return false;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response = "Failed to launch desktop extension in elevated mode [Error:" + PsdrServiceHelper.GetUACResponse().ToString() + "]";
                return false;
            }

            return true;
        }

        internal static string GenerateFailureResponse(string errorMessage)
        {
            return "<result><return>FAILED</return><code>1</code><message>" + errorMessage + "</message></result>";
        }

        internal static string ExecuteRunCommandFunction(string functionName, string parameters)
        {
            LogEntry();
            string response = "";

            if (!ValidateExecuteRunCommandFunctionInputs(functionName, parameters, out response))
            {
                return GenerateFailureResponse(response);
            }

            // The lock lets only one thread at a time run a command through PrintUtil. Validation
            // is not inside it.
            lock (lockObj)
            {
                try
                {
                    response = PrintUtil.ExecuteRunCommandFunction(functionName, parameters);
                }
                catch (System.Exception e)
                {
                    // An exception from PrintUtil becomes a failure result whose message comes
                    // from CommonUtil.GetInternalErrorString.
                    response = GenerateFailureResponse(CommonUtil.GetInternalErrorString(e));
                    LogException(e);
                }
            }
            LogExit();
            return response;
        }
    }
}
