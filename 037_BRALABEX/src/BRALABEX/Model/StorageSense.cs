/*
 * Switches on the current user's automatic disk clean-up by writing one registry value on a
 * BackgroundWorker, while the awaited Start method animates the shared progress bar and afterwards
 * reports the outcome. Start launches the worker and polls WaitMethod every two seconds;
 * Worker_DoWork calls EnableStorageSense and reports 1 on success, or -1 after logging a failure.
 * Bw_ProgressChanged stores that report in the static result field. Start uses it to choose
 * between the success and failure reports, and Worker_RunWorkerCompleted sends it to usage
 * tracking under p8. All fields are static and shared by every call.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BRALABEX.Utils;
using System.Management;
using System.Security.Principal;
using BRALABEX.ViewModel;
using System.Security.AccessControl;
using static BRALABEX.Utils.HPPTUXMLLogging;
using static BRALABEX.Utils.CommonUtils;
using static BRALABEX.Utils.DataReporting;

namespace BRALABEX.Model
{
    public class StorageSense
    {

        private static LogWriter LogWrite = new LogWriter();

        /// <summary>
        /// Holds the value the current worker run produced, 1 or -1. Start sets it back to -1
        /// before each run.
        /// </summary>
        private static int result = -1;

        private static BRALABEXSettings HCSettings = new BRALABEXSettings();

        /// <summary>
        /// Holds the UTC start time as text, which is passed to both XML error log calls.
        /// </summary>
        private static string UniversalTestStartTime;

        /// <summary>
        /// percentageAssigned is this step's share of the overall bar. Zero throws
        /// DivideByZeroException at the increaseFactor line after the worker has already started,
        /// so the registry write still happens while Start returns -1 through the catch.
        /// </summary>
        public static async Task<int> Start(MainWindowVM obj, int percentageAssigned, BRALABEX.Utils.StateDataHandler sdHandler)
        {
            try
            {
                UniversalTestStartTime = DateTime.UtcNow.ToString();
                result = -1;
                var worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = false;

                worker.DoWork += Worker_DoWork;
                worker.ProgressChanged += Bw_ProgressChanged;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                // IsBusy becomes true inside RunWorkerAsync, so after this await WaitMethod
                // returns 0 unless the single registry write has already completed, in which case
                // the polling loop is skipped entirely.
                await Task.Run(() =>
                {
                    worker.RunWorkerAsync();
                });

                int returnValue = 0;
                returnValue = WaitMethod(worker);
                int originalValue = obj.ProgressBarValue;
                // Example: a share of 5 gives an increaseFactor of 20, so each bar point stands
                // for 20 points of this action's own progress.
                int increaseFactor = 100 / (percentageAssigned);
                int actionProgress = 0;
                // Each two-second poll moves the bar one point until it is two below the end of
                // the share, for example from 60 with a share of 5 up to 63, and then holds.
                while (returnValue == 0)
                {
                    if (obj.ProgressBarValue < (originalValue + percentageAssigned) - 2) // couple of percentage points always remain to avoid 100% on app percentage then it jumps to the next tweaks value
                    {
                        obj.ProgressBarValue += 1;
                        actionProgress += increaseFactor;
                    }
                    // sdHandler is used here without the null-conditional operator used below, so
                    // a null handler throws on the first poll and ends the step through the catch.
                    sdHandler.PostUpdateActionStatus((int)StateDataHandler.ActionNumber.EnableStorageSense, HP.OCF.StateData.StateData_ActionStatus.InProgress, null, actionProgress, originalValue);
                    await Task.Delay(2000);
                    returnValue = WaitMethod(worker);
                }

                // The bound is inclusive: from 63 with an end of 65, the loop runs for 63, 64 and
                // 65, reaching 66, and the next line sets the bar back to exactly 65.
                for (int i = obj.ProgressBarValue; i <= (originalValue + percentageAssigned); i++)
                {
                    obj.ProgressBarValue += 1;
                    actionProgress += increaseFactor;
                    await Task.Delay(20);
                }

                obj.ProgressBarValue = originalValue + percentageAssigned;
                actionProgress = 100;
                // overall progress bar in this test has reached 100% DUE TO ROUNDINGS, we want to avoid reports to say that thw entire test has succeeded
                // we will reduce back 1% to ensure a FAIL status in the case is thee are failures in other components.
                 if (obj.ProgressBarValue >= 100) { obj.ProgressBarValue = 99;}

                // Any value other than the framework's SUCCESS takes the failure branch, which
                // posts the G1 code and TestFailed instead of G3 and TestSuccessNoEvents.
                if (result == (int)StateDataHandler.StateData_Result.SUCCESS)
                {
                    sdHandler?.PostUpdateActionStatus((int)StateDataHandler.ActionNumber.EnableStorageSense, HP.OCF.StateData.StateData_ActionStatus.Completed, null, actionProgress, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults((int)StateDataHandler.ActionNumber.EnableStorageSense, HP.OCF.StateData.StateData_StatusResult.SUCCESS, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult((int)StateDataHandler.ActionNumber.EnableStorageSense, HPPTUXMLLogging.LogXMLInternalCode.G3.ToString(), obj.HCSettings.getResourceTranslation("ChkEnableStorageSense"), HP.OCF.StateData.StateData_ResultId.TestSuccessNoEvents, null);
                    sdHandler?.PostVerboseActionResults((int)StateDataHandler.ActionNumber.EnableStorageSense, obj.ProgressBarValue);
                }
                else
                {
                    sdHandler?.PostUpdateActionStatus((int)StateDataHandler.ActionNumber.EnableStorageSense, HP.OCF.StateData.StateData_ActionStatus.Completed, null, actionProgress, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults((int)StateDataHandler.ActionNumber.EnableStorageSense, HP.OCF.StateData.StateData_StatusResult.FAILED, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult((int)StateDataHandler.ActionNumber.EnableStorageSense, HPPTUXMLLogging.LogXMLInternalCode.G1.ToString(), obj.HCSettings.getResourceTranslation("ChkEnableStorageSense"), HP.OCF.StateData.StateData_ResultId.TestFailed, null);
                    sdHandler?.PostVerboseActionResults((int)StateDataHandler.ActionNumber.EnableStorageSense, obj.ProgressBarValue);
                }
                // Returns the worker's raw report.
                return result;
            }
            catch (Exception error)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception executing EnableStorageSense Start(): " + Environment.NewLine + error.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
                LogWrite.AddEntry("FATAL ERROR-" + error.GetType().ToString() + "-Class: BRALABEX.Model.StorageSense:" + error.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>Enable Storage Sense END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.EnableStorageSense, HPPTUXMLLogging.LogType.FatalError, error.Message.ToString(), error.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.G1, UniversalTestStartTime);

                // overall progress bar in this test has reached 100% DUE TO ROUNDINGS, we want to avoid reports to say that thw entire test has succeeded
                // we will reduce back 1% to ensure a FAIL status in the case is thee are failures in other components.
                if (obj.ProgressBarValue >= 100) { obj.ProgressBarValue = 99;}

                // No Completed action status is posted on this path; the bar is capped and only
                // the failed results go out.
                sdHandler?.PostCondensedActionResults((int)StateDataHandler.ActionNumber.EnableStorageSense, HP.OCF.StateData.StateData_StatusResult.FAILED, null, obj.ProgressBarValue);
                sdHandler?.AddActionResult((int)StateDataHandler.ActionNumber.EnableStorageSense, HPPTUXMLLogging.LogXMLInternalCode.G1.ToString(), obj.HCSettings.getResourceTranslation("ChkEnableStorageSense"), HP.OCF.StateData.StateData_ResultId.TestFailed, null);
                sdHandler?.PostVerboseActionResults((int)StateDataHandler.ActionNumber.EnableStorageSense, obj.ProgressBarValue);

                return -1;
            }
        }

        /// <summary>
        /// Runs on a pool thread and reports one value: 1 after the registry write, or -1 after
        /// logging any exception that write throws.
        /// </summary>
        static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>Enable Storage Sense START<<<<<<<<<<<<<<<<<<<");
            try
            {
                EnableStorageSense();
                // The report comes only after SetValue returns, so a write the registry refuses
                // skips this line and leaves the -1 from the catch.
                result = 1;
                worker.ReportProgress(1);
            }
            catch (Exception error)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                {
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("exception executing EnableStorageSense Worker_DoWork(): " + Environment.NewLine + error.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
                LogWrite.AddEntry("FATAL ERROR-" + error.GetType().ToString() + "-Class: BRALABEX.Model.StorageSense:" + error.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.EnableStorageSense, HPPTUXMLLogging.LogType.FatalError, error.Message.ToString(), error.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.G1, UniversalTestStartTime);
                result = -1;
                worker.ReportProgress(-1);
            }
        }



        /// <summary>
        /// Runs after DoWork has returned. It closes the log section and passes result to usage
        /// tracking under p8.
        /// </summary>
        static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>Enable Storage Sense END<<<<<<<<<<<<<<<<<<<<<");
            ReportingAgent.AddTracking(result, InternalReportAttribute.p8, "");
        }

        /// <summary>
        /// This handler also writes result, alongside Start and the worker; the value is treated
        /// as a status code rather than a percentage.
        /// </summary>
        static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // To report progress from the background worker thread to the UI thread, call the ReportProgress method 
            // of the BackgroundWorker class, passing in an integer representing the percentage of progress completed.
            // By default, the WorkerReportsProgress property is set to false. 
            // Therefore, you must set it to true for your BackgroundWorker class so that it can report progress to the UI thread.
            result = e.ProgressPercentage;
        }

        /// <summary>
        /// Returns 0 while the worker is running and 1 once it is idle; Start keeps polling while
        /// it gets 0.
        /// </summary>
        private static int WaitMethod(BackgroundWorker bw)
        {
            if (bw.IsBusy) return 0;
            return 1;
        }

        /// <summary>
        /// The two strings join into one key path ending in StoragePolicy, under which DWORD 1 is
        /// written with the value name 01. HKEY_CURRENT_USER is the hive of the account the process
        /// runs as, so the setting applies to that user.
        /// </summary>
        public static void EnableStorageSense()
        {
            // Reset the registry key or create one if doesn't exist
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\StorageSense\Parameters" + "\\StoragePolicy", "01", 1, Microsoft.Win32.RegistryValueKind.DWord);
        }

    }
}
