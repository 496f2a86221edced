/*
 * Turns on Storage Sense for the current user by writing one registry value on a BackgroundWorker,
 * while the calling thread advances a progress bar and posts state-data updates. Start polls the
 * worker through WaitMethod every two seconds. The worker's ReportProgress value (1 or -1) reaches
 * the static result field through Bw_ProgressChanged, and Start then posts success or failure
 * records with action id 6. Because result is static and Start does not reset it, it holds the
 * last value any worker reported.
 */
using HP.OCF.StateData;
using IXVEVO.SupportFramework.Common.Utilities;
using BRALABEX.Properties;
using BRALABEX.Utils;
using BRALABEX.Utils.DataReporting;
using BRALABEX.ViewModel;
using Microsoft.Win32;
using System.ServiceProcess;
using System;
using System.ComponentModel;
using System.Threading;
using System.Management;
using System.IO;

namespace BRALABEX.Model
{
    public class StorageSense
    {
        private const int StorageSenseActionId = 6;
        private static LogWriter LogWrite = new LogWriter();
        private static int result = -1;
        private static BRALABEXSettings HCSettings = new BRALABEXSettings();
        private static string UniversalTestStartTime;
        /// <summary>
        /// Blocks the caller until the registry write finishes. Returns 1 on success, and -1 on
        /// failure or on any exception.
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
                // Sets the step added per tick: 100 divided by percentageAssigned in integer math.
                // For example, 25 gives 4. A value of 0 throws DivideByZeroException and ends in
                // the catch with -1.
                int percent = 100 / percentageAssigned;
                int percent2 = 0;
                while (popupResult == 0)
                {
                    // Moves the bar one point per two-second tick, but never past two below this
                    // action's share. With tmp 10 and percentageAssigned 10, it stops at 18.
                    if (obj.ProgressBarValue < tmp + percentageAssigned - 2)
                    {
                        obj.ProgressBarValue = obj.ProgressBarValue + 1;
                        percent2 += percent;
                    }
                    // No null check here, unlike the later calls, so a null sdHandler ends in the
                    // catch.
                    sdHandler.PostUpdateActionStatus(StorageSenseActionId, StateData_ActionStatus.InProgress, null, percent2, tmp);
                    Thread.Sleep(2000);
                    popupResult = WaitMethod(bw);
                }
                // The inclusive bound can overshoot by one, and the next assignment then sets the
                // exact target value.
                for (int i = obj.ProgressBarValue; i <= (tmp + percentageAssigned); i++)
                {
                    obj.ProgressBarValue = obj.ProgressBarValue + 1;
                    percent2 += percent;
                    Thread.Sleep(20);
                }
                obj.ProgressBarValue = tmp + percentageAssigned;
                percent2 = 100;
                // Caps the overall value at 99, even if this action's share would reach 100.
                if (obj.ProgressBarValue >= 100)
                {
                    obj.ProgressBarValue = 99;
                }
                // Only an explicit 1 from the worker counts as success. Otherwise the G1 code is
                // posted with HardError.
                if (result == 1)
                {
                    sdHandler?.PostUpdateActionStatus(StorageSenseActionId, StateData_ActionStatus.Complete, null, percent2, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(StorageSenseActionId, StateData_StatusResult.Success, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(StorageSenseActionId, HPPTUXMLLogging.LogXMLInternalCode.G3.ToString(), obj.HCSettings.getResourceTranslation("ChkEnableStorageSense"), StateData_ResultId.Success, null);
                    sdHandler?.PostVerboseActionResults(StorageSenseActionId, obj.ProgressBarValue);
                }
                else
                {
                    sdHandler?.PostUpdateActionStatus(StorageSenseActionId, StateData_ActionStatus.Complete, null, percent2, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(StorageSenseActionId, StateData_StatusResult.Failure, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(StorageSenseActionId, HPPTUXMLLogging.LogXMLInternalCode.G1.ToString(), obj.HCSettings.getResourceTranslation("ChkEnableStorageSense"), StateData_ResultId.HardError, null);
                    sdHandler?.PostVerboseActionResults(StorageSenseActionId, obj.ProgressBarValue);
                }
                // Returns the same value that chose the branch above.
                return result;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception executing EnableStorageSense Start(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.StorageSense:" + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>Enable Storage Sense END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.EnableStorageSense, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.G1, UniversalTestStartTime);
                // Applies the same 99 cap before posting failure.
                if (obj.ProgressBarValue >= 100) obj.ProgressBarValue = 99;
                sdHandler?.PostCondensedActionResults(StorageSenseActionId, StateData_StatusResult.Failure, null, obj.ProgressBarValue);
                sdHandler?.AddActionResult(StorageSenseActionId, HPPTUXMLLogging.LogXMLInternalCode.G1.ToString(), obj.HCSettings.getResourceTranslation("ChkEnableStorageSense"), StateData_ResultId.HardError, null);
                sdHandler?.PostVerboseActionResults(StorageSenseActionId, obj.ProgressBarValue);
                return -1;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. It reports 1 after a successful registry write, or -1 if
        /// the write throws.
        /// </summary>
        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // get the BackgroundWorker instance that raised this event
            BackgroundWorker bw = sender as BackgroundWorker;
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>Enable Storage Sense START<<<<<<<<<<<<<<<<<<<");
            try
            {
                EnableStorageSense();
                bw.ReportProgress(1);


            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception executing EnableStorageSense Worker_DoWork(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.StorageSense:" + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.EnableStorageSense, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.G1, UniversalTestStartTime);
                bw.ReportProgress(-1);
            }
        }

        /// <summary>
        /// Raised after DoWork ends. It logs the end marker and sends result to reporting under
        /// attribute p8.
        /// </summary>
        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>Enable Storage Sense END<<<<<<<<<<<<<<<<<<<<<");
            CommonUtils.ReportingAgent.AddTracking(result, InternalReportAttribute.p8, "");
        }
        /// <summary>
        /// Stores the worker's status code (1 or -1). It is not a percentage.
        /// </summary>
        private static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            result = e.ProgressPercentage;
        }
        /// <summary>
        /// Returns 0 while the worker is busy and 1 once it is done, which ends Start's polling
        /// loop.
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
        /// This function will enable the Storage Sense feature
        /// https://docs.microsoft.com/en-us/answers/questions/572381/problem-to-activate-storage-sense-via-registry.html
        /// </summary>
        public static void EnableStorageSense()
        {
            // Writes under HKEY_CURRENT_USER, so the change applies to the user account the
            // process runs as.
            string regPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\StorageSense\Parameters\StoragePolicy";
            // Registry.SetValue creates missing keys along the path and overwrites an existing
            // value of this name.
            Registry.SetValue(regPath, "01", 1, RegistryValueKind.DWord);
        }
    }
}
