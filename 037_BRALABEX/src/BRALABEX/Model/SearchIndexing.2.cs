/*
 * Disables the Windows Search service on a BackgroundWorker while the calling thread animates a
 * progress bar and posts state-data updates. The worker asks WMI for the WSearch start mode and,
 * unless it is already Disabled, stops the service and runs `sc config` through cmd.exe. It
 * reports 1 or -1 through ReportProgress, and Bw_ProgressChanged copies that value into the static
 * result field. Start polls IsBusy through WaitMethod, then reads result to choose the success or
 * failure records it posts. The static fields are shared by all calls, and Start does not reset
 * result, so it keeps the last value any worker reported.
 */
using HP.OCF.StateData;
using IXVEVO.SupportFramework.Common.Utilities;
using BRALABEX.Utils;
using BRALABEX.Utils.DataReporting;
using BRALABEX.ViewModel;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Threading;
namespace BRALABEX.Model
{
    class Directory<T>
    {
    }
    public class SearchIndexing
    {
        private const int SearchIndexingActionId = 5;
        private static LogWriter LogWrite = new LogWriter();
        private static int result = -1;
        private static BRALABEXSettings HCSettings = new BRALABEXSettings();
        private static int processID = 0;
        private static string UniversalTestStartTime;
        /// <summary>
        /// Blocks the caller until the worker finishes. Returns 1 on success, and -1 on failure or
        /// on any exception.
        /// </summary>
        public static int Start(MainWindowVM obj, int percentageAssigned, StateDataHandler sdHandler)
        {
            try
            {
                UniversalTestStartTime = DateTime.UtcNow.ToString();
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;    // set the WorkerReportsProgress property to true
                bw.WorkerSupportsCancellation = false;
                bw.DoWork += new DoWorkEventHandler(Worker_DoWork);
                bw.ProgressChanged += new ProgressChangedEventHandler(Bw_ProgressChanged);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
                bw.RunWorkerAsync();
                int popupResult = 0;
                popupResult = WaitMethod(bw);
                int tmp = obj.ProgressBarValue;
                // Sets the action-progress step per tick. For example, percentageAssigned 20 gives
                // 5, and anything above 100 gives 0. A value of 0 throws DivideByZeroException,
                // which the catch turns into -1.
                int percent = 100 / percentageAssigned;
                int percent2 = 0;
                while (popupResult == 0)
                {
                    // Advances the overall bar by one per tick, stopping two short of its share.
                    // With tmp 40 and percentageAssigned 20, it stops at 58 however long the
                    // worker runs.
                    if (obj.ProgressBarValue < tmp + percentageAssigned - 2)
                    {
                        obj.ProgressBarValue = obj.ProgressBarValue + 1;
                        percent2 += percent;
                    }
                    // This call has no null check, so a null sdHandler throws here and ends in the
                    // catch. The StateDataHandler in this program also sleeps after each post,
                    // which lengthens every polling tick.
                    sdHandler.PostUpdateActionStatus(SearchIndexingActionId, StateData_ActionStatus.InProgress, null, percent2, tmp);
                    Thread.Sleep(2000);
                    popupResult = WaitMethod(bw);
                }
                // Tops the bar up in small, visible steps. The loop is inclusive and can
                // overshoot: from 58 toward a target of 60 it adds three and reaches 61, which is
                // why the next assignment sets the exact target.
                for (int i = obj.ProgressBarValue; i <= (tmp + percentageAssigned); i++)
                {
                    obj.ProgressBarValue = obj.ProgressBarValue + 1;
                    percent2 += percent;
                    Thread.Sleep(20);
                }
                obj.ProgressBarValue = tmp + percentageAssigned;
                percent2 = 100;
                // Keeps the overall value at most 99, even when this action's share would reach or
                // pass 100.
                if (obj.ProgressBarValue >= 100)
                {
                    obj.ProgressBarValue = 99;
                }
                // Only the worker's explicit 1 counts as success. A reported -1, or the initial -1
                // when no report arrived, takes the failure branch.
                if (result == 1)
                {
                    sdHandler?.PostUpdateActionStatus(SearchIndexingActionId, StateData_ActionStatus.Complete, null, percent2, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(SearchIndexingActionId, StateData_StatusResult.Success, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(SearchIndexingActionId, HPPTUXMLLogging.LogXMLInternalCode.F3.ToString(), obj.HCSettings.getResourceTranslation("ChkDisableSearchIndexing"), StateData_ResultId.Success, null);
                    sdHandler?.PostVerboseActionResults(SearchIndexingActionId, obj.ProgressBarValue);
                }
                else
                {
                    sdHandler?.PostUpdateActionStatus(SearchIndexingActionId, StateData_ActionStatus.Complete, null, percent2, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(SearchIndexingActionId, StateData_StatusResult.Failure, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(SearchIndexingActionId, HPPTUXMLLogging.LogXMLInternalCode.F1.ToString(), obj.HCSettings.getResourceTranslation("ChkDisableSearchIndexing"), StateData_ResultId.HardError, null);
                    sdHandler?.PostVerboseActionResults(SearchIndexingActionId, obj.ProgressBarValue);
                }
                // Returns the same value that chose the branch above.
                return result;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception executing DisableSearchIndexing Start(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.SearchIndexing:" + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>Disable Search Indexing END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.DisableSerchIndexing, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.F1, UniversalTestStartTime);
                // Applies the same 99 cap before the failure records, because an exception may
                // come after the bar was advanced.
                if (obj.ProgressBarValue >= 100) obj.ProgressBarValue = 99;
                sdHandler?.PostCondensedActionResults(SearchIndexingActionId, StateData_StatusResult.Failure, null, obj.ProgressBarValue);
                sdHandler?.AddActionResult(SearchIndexingActionId, HPPTUXMLLogging.LogXMLInternalCode.F1.ToString(), obj.HCSettings.getResourceTranslation("ChkDisableSearchIndexing"), StateData_ResultId.HardError, null);
                sdHandler?.PostVerboseActionResults(SearchIndexingActionId, obj.ProgressBarValue);
                return -1;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. Its only output is the value passed to ReportProgress, and
        /// every path reports exactly once unless ExecuteCommandFromCMD throws before reporting.
        /// </summary>
        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // get the BackgroundWorker instance that raised this event
            BackgroundWorker bw = sender as BackgroundWorker;
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>Disable Search Indexing START<<<<<<<<<<<<<<<<<<<");
            try
            {
                // Runs the stop and configure steps only when the start mode is not already
                // Disabled.
                if (IsServiceEnabled())
                {
                    // Both branches do the same work. The flag only picks which cmd.exe
                    // ExecuteCommandFromCMD starts.
                    if (BRALABEXSettings.Is64BitOperatingSystem())
                    {
                        StopService("WSearch", 10000);
                        ExecuteCommandFromCMD(bw, "sc config \"WSearch\" start= disabled", true);
                    }
                    else
                    {
                        StopService("WSearch", 10000);
                        ExecuteCommandFromCMD(bw, "sc config \"WSearch\" start= disabled", false);
                    }
                }
                else
                {
                    // Treats an already disabled service as success.
                    bw.ReportProgress(1);
                }
            }
            catch (Exception ex)
            {
                // A service that is not running makes Stop fail; it is still disabled.
                if (ex.InnerException != null && ex.InnerException.Message.Contains("The service has not been started"))
                {
                    // Still configures the start mode, and ExecuteCommandFromCMD reports the
                    // outcome from the command's exit code.
                    ExecuteCommandFromCMD(bw, "sc config \"WSearch\" start= disabled", BRALABEXSettings.Is64BitOperatingSystem());
                }
                else
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception executing Disable Search Indexing Worker_DoWork(): " + Environment.NewLine + ex.ToString());
                    LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.SearchIndexing:" + ex.Message.ToString());
                    LogWrite.AddEntry(">>>>>>>>>>>>>>>>Disable Search Indexing END<<<<<<<<<<<<<<<<<<<<<");
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.DisableSerchIndexing, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.F1, UniversalTestStartTime);
                    // Any other failure reports -1, so Start posts the failure records.
                    bw.ReportProgress(-1);
                }
            }
        }
        /// <summary>
        /// Starts cmd.exe with `/C` and the given command, waits for it to exit and reports 1 or -1
        /// to the worker.
        /// </summary>
        private static void ExecuteCommandFromCMD(BackgroundWorker bw, string arguments, bool is64bits = true)
        {
            string exeLocation;
            // When the flag is true, uses the cmd.exe in the SystemX86 folder; otherwise it uses
            // the one in the System folder.
            if (is64bits)
            {
                exeLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "cmd.exe");// Get the exe location    
            }
            else
            {
                exeLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe");// Get the exe location
            }

            using (Process proc = new Process())
            {

            ProcessStartInfo processInfo = new ProcessStartInfo(exeLocation)
            {
                Arguments = "/C " + arguments + "\"",
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };
            
            // Reports success only once the command has exited with code 0.
            proc.StartInfo = processInfo;
            proc.Start();
            // Saves the process id in the shared static field.
            processID = proc.Id;
            proc.WaitForExit();
            bw.ReportProgress(proc.ExitCode == 0 ? 1 : -1);
            }
        }
        /// <summary>
        /// Function to verify that the service is enabled. 
        /// </summary>
        public static bool IsServiceEnabled()
        {
            // Asks WMI for the service entry by name.
            string query = "SELECT * FROM Win32_Service WHERE Name='WSearch'";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

            ManagementObjectCollection services = searcher.Get();
            // Starts at true, so an empty result, such as a machine without this service, counts
            // as enabled.
            bool res = true;
            foreach (ManagementObject availableProcess in services)
            {
                // Compares the WMI StartMode text exactly, so only "Disabled" makes the method
                // return false.
                if (availableProcess["StartMode"].ToString() == "Disabled")
                    res = false;
            }
            return res;
        }

        /// <summary>
        /// Raised after DoWork returns. It logs the end marker and sends the stored result to
        /// reporting under attribute p7.
        /// </summary>
        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>Disable Search Indexing END<<<<<<<<<<<<<<<<<<<<<");
            CommonUtils.ReportingAgent.AddTracking(result, InternalReportAttribute.p7, "");
        }
        /// <summary>
        /// Uses ProgressPercentage as a status code of 1 or -1, not as a percentage.
        /// </summary>
        private static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            result = e.ProgressPercentage;
        }
        /// <summary>
        /// Maps the worker state to Start's loop flag: 0 while busy, 1 once done.
        /// </summary>
        private static int WaitMethod(BackgroundWorker bw)
        {
            if (bw.IsBusy)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Stops the given service and waits until it has stopped.
        /// </summary>
        public static void StopService(string serviceName, int timeoutMilliseconds)
        {
            // The controller is disposed when the block ends, including when Stop or WaitForStatus
            // throws.
            using (ServiceController service = new ServiceController(serviceName))
            {
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            // A service that is already stopped needs nothing; WaitForStatus throws on timeout.
            if (service.Status == ServiceControllerStatus.Stopped)
            {
                return;
            }
            // If the service is not running, Stop throws an InvalidOperationException;
            // Worker_DoWork checks its inner exception message for that case.
            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
        }
    }
}
