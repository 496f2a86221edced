/*
 * Detects and clears print jobs left in one print queue, with different behaviour when the current
 * process name contains "PrinterHealthMonitor". Diagnose reads the job count. Any other caller is
 * flagged at once, while that monitor process polls up to four more times, 5 seconds apart, and is
 * flagged only if jobs remain. Fix reads the count again itself and does nothing when it is zero.
 * Otherwise it clears jobs directly, or, for the monitor, goes through a chain of conditional
 * clears, and stores the remaining count in finalPrintQueueData.
 */
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Threading.Tasks;
using Ixvevo.PrintScanDoctor.Enums;
using System.Diagnostics;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    /// <summary>
    /// Keeps the last job count and status read from the queue; Diagnose and Fix each refresh them
    /// rather than relying on the other.
    /// </summary>
    class PrintJobStuckInQueueIssue : Issue
    {
        private DiagnosticsData diagnosticsData;
        private int jobsInQueue;
        /// <summary>
        /// The queue status is kept only for the log message written when jobs are still found
        /// after polling.
        /// </summary>
        private int printQueueStatus;

        public PrintJobStuckInQueueIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.diagnosticsData = diagnosticsData;
            this.testID = testID;
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry(' ');
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);
            // Roaming queues, and runs where collecting data threw, are skipped with
            // NoProblemFound.
            if (diagnosticsData.diagnosticDataException != null || diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                return diagnoseInfo;
            }

            try
            {
                PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                jobsInQueue = printQueueInfo.jobsCount;
                printQueueStatus = printQueueInfo.status;
                diagnosticsData.PrintQueueData.numJobsStuckInQueue = jobsInQueue;
                LoggerUtil.LogInfo(string.Format("Get print jobs count {0}", jobsInQueue));                

                if (jobsInQueue > 0)
                {
                    string calledExe = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                    // The match is a case-sensitive substring test on the process name; an empty
                    // name counts as a non-monitor caller.
                    if (string.IsNullOrEmpty(calledExe) || !calledExe.Contains("PrinterHealthMonitor"))
                    {
                        UpdateDiagnoseResultInfo(DetectedProblemId.JobsStuckInPrintQueue, "Jobs were found stuck in the queue [count " + jobsInQueue + "]");
                    }
                    else
                    {
                        // Retry logic below is only for Printer Health Monitor (PHM).
                        for (int i=0;i < 4; i++)
                        {
                            // Each pass blocks the calling thread for 5 seconds, so the loop can
                            // take up to 20 seconds; for example, 3 jobs that drop to 0 after the
                            // first wait break out and nothing is reported.
                            Task.Run(async () => 
                            { 
                                await Task.Delay(5 * 1000); 
                            }).Wait();
                            printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                            jobsInQueue = printQueueInfo.jobsCount;
                            printQueueStatus = printQueueInfo.status;
                            if (jobsInQueue == 0)
                                break;
                        }

                        // The count checked here is the one from the last poll, not the first
                        // read.
                        if (jobsInQueue > 0)
                        {
                            LoggerUtil.LogInfo(string.Format("print Queue Status during diagnosis {0}", printQueueStatus));
                            UpdateDiagnoseResultInfo(DetectedProblemId.JobsStuckInPrintQueue, "Jobs were found stuck in the queue [count " + jobsInQueue + "]");
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                SetDiagnoseFailed(e);
            }
            LoggerUtil.LogExit(' ');
            return diagnoseInfo;
        }

        /// <summary>
        /// Works from a fresh queue read, so a queue that emptied after Diagnose leaves the result
        /// at Success with no action recorded.
        /// </summary>
        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry(' ');
            PrintQueue queueData = diagnosticsData.PrintQueueData;
            PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
            jobsInQueue = printQueueInfo.jobsCount;
            printQueueStatus = printQueueInfo.status;
            SetFixResult(FixResult.Success);
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);
            try
            {
                if (jobsInQueue > 0)
                {
                    string calledExe = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                    if (string.IsNullOrEmpty(calledExe) || !calledExe.Contains("PrinterHealthMonitor"))
                    {
                        // If the caller is not PHM, the print jobs are cleared with no retry logic.
                        bool isClearPrintJobs = PrintUtil.ClearPrintJobs(queueData.QueueName);
                        LoggerUtil.LogInfo(string.Format("Clear print jobs status {0}", isClearPrintJobs));
                        UpdateFixResultInfo(isClearPrintJobs, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.ClearAllPrintJobs);
                        jobsInQueue = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName).jobsCount;
                        diagnosticsData.finalPrintQueueData.numJobsStuckInQueue = jobsInQueue;
                    }
                    else
                    {
                        // If the caller is PHM, the print jobs are checked again before they are cleared.
                        bool retryClearJobs;
                        // When this returns true, the out value decides whether the clear is
                        // recorded as a success; when it returns false, the age-based path below
                        // is tried.
                        if (PrintUtil.CheckAndClearAllPrintJobs(diagnosticsData.PrintQueueData.QueueName, out retryClearJobs))
                        {
                            UpdateFixResultInfo(retryClearJobs, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.ClearAllPrintJobs);
                            printQueueInfo = PrintUtil.GetPrintQueueInfoAfterWaitTime(diagnosticsData.PrintQueueData.QueueName);
                        }
                        else
                        {
                            // Otherwise proceed to clear any old print jobs.
                            bool retryClearStuckJobs;
                            if (PrintUtil.CheckAgeAndClearPrintJobs(diagnosticsData.PrintQueueData.QueueName, out retryClearStuckJobs))
                            {
                                UpdateFixResultInfo(retryClearStuckJobs, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.ClearAllPrintJobs);
                                printQueueInfo = PrintUtil.GetPrintQueueInfoAfterWaitTime(diagnosticsData.PrintQueueData.QueueName);
                            }
                            else
                            {
                                // When neither conditional clear applies, the problem is recorded
                                // as failed with NoAction.
                                UpdateFixResultInfo(false, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.NoAction);
                                printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                            }
                        }

                        // The stored final count comes from a separate read made after whichever
                        // branch ran.
                        jobsInQueue = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName).jobsCount;
                        diagnosticsData.finalPrintQueueData.numJobsStuckInQueue = jobsInQueue;
                    }
                }
            }
            catch(Exception e)
            {
                SetFixFailed(e);
            }
            LoggerUtil.LogExit(' ');
            return fixInfo;
        }

        /// <summary>
        /// Mirrors the non-monitor branch of Fix: clears every job, records the outcome, and stores
        /// the remaining count as the final value.
        /// </summary>
        private void ClearPrintJobs()
        {
            bool isClearPrintJobs = PrintUtil.ClearPrintJobs(diagnosticsData.PrintQueueData.QueueName);
            LoggerUtil.LogInfo(string.Format("Clear print jobs status {0}", isClearPrintJobs));
            UpdateFixResultInfo(isClearPrintJobs, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.ClearAllPrintJobs);
            jobsInQueue = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName).jobsCount;
            diagnosticsData.finalPrintQueueData.numJobsStuckInQueue = jobsInQueue;
        }
    }
}
