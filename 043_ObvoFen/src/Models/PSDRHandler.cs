/*
 * Runs printer diagnostics, automatic fixes and printer installation through the PrintScanDoctor
 * library, and turns its responses into simple status values. CheckPrinterStatus sends one
 * diagnose request. FixOfflineIssue repeats fix requests until every attempted fix action reports
 * success. InstallPrinter retries an install request until it succeeds or finds the printer
 * already present at the same IP. Each entry point catches all exceptions and keeps its starting
 * value, so callers get NotDetected or false rather than an exception. With debug logging on, a
 * response that carries both diagnose and fix info is logged by GetPsdrVerboseTestResponse between
 * the two banner fields.
 */
using System;
using System.Linq;
using Ixvevo.PrintScanDoctor;
using Ixvevo.PrintScanDoctor.Enums;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;

namespace ObvoFen.Models
{
    /// <summary>
    /// Class for wrapping up PSDR functionalities
    /// </summary>
    internal static class PSDRHandler
    {
        /// <summary>
        /// Returns Online only when the diagnose result is Healthy; a null response or null
        /// DiagnoseInfo compares unequal to Healthy and gives Offline.
        /// </summary>
        internal static EPrinterStatus CheckPrinterStatus(string printerQueueName, string printerSerialNumber)
        {
            // Stays NotDetected only when an exception occurs before the result is assigned, so
            // callers can tell a failed check from an offline printer.
            EPrinterStatus bIsOnline = EPrinterStatus.NotDetected;

            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Check printer status.");
                }

                // The request names the printer by both queue name and serial number, and runs the
                // single auto-run test in diagnose mode.
                PsdrTestRequest psdrTestRequest = new PsdrTestRequest();
                psdrTestRequest.Id = TestId.SingleAutoRunTest;
                psdrTestRequest.Type = RequestType.Diagnose;
                psdrTestRequest.SerialNumber = printerSerialNumber;
                psdrTestRequest.PrintQueueName = printerQueueName;

                PsdrTestResponse psdrResult = new PrintScanDoctor().RunSingleTest(psdrTestRequest);

                if (DebugLog.IsDebug && psdrResult?.DiagnoseInfo != null && psdrResult.FixInfo != null)
                {
                    // The verbose dump dereferences DiagnoseInfo and FixInfo without null checks,
                    // so it is skipped for a response missing either.
                    DebugLog.LogDebugMessage(_Start + GetPsdrVerboseTestResponse(psdrResult) + _End);
                }

                bIsOnline = psdrResult?.DiagnoseInfo?.Result == DiagnoseResult.Healthy ? EPrinterStatus.Online : EPrinterStatus.Offline;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception on CheckPrinterStatus() => " + ex.Message);
                }
            }

            return bIsOnline;
        }

        /// <summary>
        /// Each attempt sends a new fix request, and the loop stops at the first attempt where all
        /// attempted fix actions succeeded. With numAttempts of zero or less the loop never runs
        /// and NotDetected is returned; if every attempt fails the result is Offline.
        /// </summary>
        internal static EPrinterStatus FixOfflineIssue(string printerQueueName, string printerSerialNumber, int numAttempts = 3)
        {
            EPrinterStatus bFixed = EPrinterStatus.NotDetected;

            try
            {
                for (int num = 1; num <= numAttempts; num++)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Running fix offline issue => Attempt " + num + "/" + numAttempts + ".");
                    }
                    
                    PsdrTestRequest psdrTestRequest = new PsdrTestRequest();
                    psdrTestRequest.Id = TestId.SingleAutoRunTest;
                    psdrTestRequest.Type = RequestType.Fix;
                    psdrTestRequest.SerialNumber = printerSerialNumber;
                    psdrTestRequest.PrintQueueName = printerQueueName;

                    // A new PrintScanDoctor instance is created for every attempt, unlike
                    // InstallPrinter, which reuses one instance.
                    PrintScanDoctor psd = new PrintScanDoctor();
                    // The check below counts a response as fixed when the number of actions with
                    // Success status equals the list length. For example, 2 successes out of 3
                    // actions keeps looping, and an empty list passes because 0 equals 0. A null
                    // response, FixInfo or action list counts as not fixed.
                    PsdrTestResponse psdrResult = psd.RunSingleTest(psdrTestRequest);

                    // Check if fix applied and passed
                    if (psdrResult?.FixInfo?.AttemptedFixActionList != null && psdrResult.FixInfo.AttemptedFixActionList.FindAll(fix=> fix.Status == FixActionStatus.Success).Count() == psdrResult.FixInfo.AttemptedFixActionList.Count)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Printer offline issue fixed.");
                        }

                        bFixed = EPrinterStatus.Online;
                        break;
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Printer offline issue not fixed.");
                    }

                    // Offline is set on every failed attempt, so it remains after the loop only if
                    // no attempt passed.
                    bFixed = EPrinterStatus.Offline;

                    // The verbose dump is written only for failed attempts, because a passing
                    // attempt breaks out of the loop before reaching it.
                    if (DebugLog.IsDebug && psdrResult?.DiagnoseInfo != null && psdrResult.FixInfo != null)
                    {
                        DebugLog.LogDebugMessage(_Start + GetPsdrVerboseTestResponse(psdrResult) + _End);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception on FixOfflineIssue() => " + ex.Message);
                }
            }

            return bFixed;
        }

        /// <summary>
        /// Banner lines written before and after the verbose test response in the debug log.
        /// </summary>
        static string _Start = "################# PSDR Run Single Test Response - Start #################\n";
        static string _End= "################# PSDR Run Single Test Response - End #################\n";

        /// <summary>
        /// Method for invoking PSDR for installing a printer
        /// </summary>
        /// <param name="printerIPAddress">Printer's IP</param>
        /// <param name="printerUUID">Printer's UUID</param>
        /// <param name="numAttempts">Number of attempts</param>
        internal static bool InstallPrinter(string printerIPAddress, string printerUUID, int numAttempts = 1)
        {
            // Becomes true on the first attempt whose result is Success or ExistingWithSameIp. It
            // stays false if every attempt fails, if numAttempts is zero or less, or if any
            // exception is thrown during an attempt.
            bool bResult = false;

            try
            {
                PsdrInstallRequest insRequest = new PsdrInstallRequest
                {
                    IpAddress = printerIPAddress,
                    UUId = printerUUID
                };
                // The handler is attached once, and the same request object and PrintScanDoctor
                // instance are reused for every attempt, so driver update notifications from all
                // attempts reach this one handler.
                insRequest.UpdateDriverResponse += PsdrInstallRequest_UpdateDriverResponse;

                PrintScanDoctor psdr = new PrintScanDoctor();

                for(int index = 1; index <= numAttempts; index++)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Start running mPSDR for installing a printer. [IP = " + printerIPAddress + "] | [UUID = " + printerUUID + "] => Attempt = " + index + "/" + numAttempts + ".");
                    }

                    PsdrInstallPrinterResponse insResponse = psdr.InstallPrinterDevice(insRequest);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Printer installation attempt " + index + " completed. | Time Elapsed = " + insResponse.TimeElapsed);
                    }

                    // A printer already installed with the same IP address counts as success and
                    // ends the retries.
                    if (insResponse.Result == PsdrInstallResult.Success || insResponse.Result == PsdrInstallResult.ExistingWithSameIp)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Printer installation attempt " + index + " succeded.");
                        }

                        bResult = true;
                        break;
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Printer installation attempt " + index + " failed => Result = " + insResponse.Result + " | Message = " + insResponse.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in InstallPrinter()" + ex.Message);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Progress notification method after the printer is installed
        /// </summary>
        /// <param name="response">Update driver repsonse</param>
        private static void PsdrInstallRequest_UpdateDriverResponse(PsdrUpdateDriverResponse response)
        {
            // Only writes to the log. The Error branch records the case where the printer was
            // installed but its driver update failed; nothing here changes the result of
            // InstallPrinter.
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Printer installation - Update driver response => Message = " + response.Message + " | Result = " + response.Result + " | Time Elapsed = " + response.TimeElapsed);

                if (response.Result == PsdrUpdateDriverResult.Error)
                {
                    DebugLog.LogDebugMessage("Printer installation succeed but printer driver installation failed => " + response.Message);
                }
            }
        }

        /// <summary>
        /// Builds a multi-line text dump of a test response. DiagnoseInfo and FixInfo are
        /// dereferenced directly, so both callers check them for null first. Sections appear in
        /// this order: test id, elapsed time, diagnose code, diagnose message, detected problems,
        /// fix code, fix message, then attempted fix actions.
        /// </summary>
        private static string GetPsdrVerboseTestResponse(PsdrTestResponse pasrTestResponse)
        {
            string strReturn = "";
            string strDiagnoseProblems = "";
            string attemptedFixActionList = "";

            //Add Diagnoses Detected problems
            if (pasrTestResponse.DiagnoseInfo.Result == DiagnoseResult.Unhealthy && pasrTestResponse.DiagnoseInfo.DetectedProblemList != null)
            {
                // Problems are listed only when the diagnosis is Unhealthy and the list exists; an
                // empty list still writes the heading followed by a blank line.
                strDiagnoseProblems = strDiagnoseProblems + "\tLIST OF PROBLEMS DETECTED:" + Environment.NewLine;

                foreach (DetectedProblemInfo problem in pasrTestResponse.DiagnoseInfo.DetectedProblemList)
                {
                    strDiagnoseProblems = strDiagnoseProblems + "\t\t=====> " + problem.ProblemStr + Environment.NewLine;
                }

                strDiagnoseProblems += Environment.NewLine;
            }

            //Add fix actions list
            if (pasrTestResponse.FixInfo.AttemptedFixActionList != null)
            {
                // Each action is written on its own line as its action text followed by its status
                // in brackets.
                attemptedFixActionList += "\r\n\r\n\tLIST OF AUTO FIX ACTIONS PERFORMED:";

                foreach (FixActionInfo fix in pasrTestResponse.FixInfo.AttemptedFixActionList)
                {
                    attemptedFixActionList = attemptedFixActionList + "\r\n\t\t====> [" + fix.ActionStr + "][" + fix.Status + "]";
                }
            }

            //Add diagnose message
            string strDiagnoseResultMessage = "";
            // A null or empty message is left out entirely, label included.
            if (!string.IsNullOrEmpty(pasrTestResponse.DiagnoseInfo.Message))
            {
                strDiagnoseResultMessage = "\tDIAGNOSE RESULT MESSAGE: " + pasrTestResponse.DiagnoseInfo.Message + "\r\n\r\n";
            }

            //Add fix message
            string strFixResultMessage = "";
            if (!string.IsNullOrEmpty(pasrTestResponse.FixInfo.Message))
            {
                strFixResultMessage = "\n\tFIX RESULT MESSAGE:" + pasrTestResponse.FixInfo.Message + "\r\n\r\n";
            }

            //Create response string
            strReturn = strReturn + "\tTEST ID: " + pasrTestResponse.Id + "\r\n\r\n";
            strReturn = strReturn + "\tTIME ELAPSED: " + pasrTestResponse.TimeElapsed + "\r\n\r\n";
            strReturn = strReturn + "\tDIAGNOSE RESULT CODE: " + pasrTestResponse.DiagnoseInfo.Result + "\r\n\r\n";
            strReturn += strDiagnoseResultMessage;
            strReturn += strDiagnoseProblems;
            strReturn = strReturn + "\tFIX RESULT CODE: " + pasrTestResponse.FixInfo.Result;
            strReturn += strFixResultMessage;
            strReturn += attemptedFixActionList;

            return strReturn;
        }
    }
}
