/*
 * Clears the logged-in user's local Temp folder and runs a package-level system temp cleanup on a
 * BackgroundWorker, while the calling thread animates a shared progress bar and posts status to a
 * state-data handler. DeleteAll starts the worker, then checks every 200 ms through WaitMethod
 * whether it is still busy. Worker_DoWork sends its outcome through ReportProgress, and
 * Bw_ProgressChanged stores it in the static result field. Once the worker stops, DeleteAll fills
 * the rest of its share of the bar, keeps the bar below 100, and posts Passed or Failed depending
 * on whether result equals 1.
 */
using BRALABEX.Utils;
using BRALABEX.ViewModel;
using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using Hp.Bridge.Client.BusinessLogic.PerfTuneupNativeBL;
using System.Threading;
using HP.OCF.StateData;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;

namespace BRALABEX.Model
{
    #region CleanUp

    public sealed class TemporaryFiles
    {
        /// <summary>
        /// Set to the UTC time at each DeleteAll call and passed to every XML error log entry, so
        /// all entries from one run share the same start time.
        /// </summary>
        private static string UniversalTestStartTime;
        private static LogWriter LogWrite = new LogWriter();
        /// <summary>
        /// Outcome code carried over from Bw_ProgressChanged: 1 means the cleanup succeeded, and 0
        /// or -1 means it did not. It starts at -1 and keeps the last reported value between calls.
        /// </summary>
        private static int result = -1;

        /// <summary>
        /// To start Delete Temporary files
        /// </summary>
        public static int DeleteAll(MainWindowVM obj, int percentageAssigned, Utils.StateDataHandler sdHandler)
        {
            // Returns result (1 on success) or -1 when an exception escapes. percentageAssigned is
            // the slice of the overall bar this step owns, counted from the bar's current value.
            try
            {
                UniversalTestStartTime = DateTime.UtcNow.ToString();
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = false;
                worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(Bw_ProgressChanged);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
                // alreadyAssigned captures the bar before this step starts, so the step's end
                // target is alreadyAssigned + percentageAssigned.
                int normalizer = 0, alreadyAssigned = obj.ProgressBarValue;
                normalizer = WaitMethod(worker);
                // aux is this step's own percent per bar tick. For example, percentageAssigned 20
                // gives aux 5, so 20 ticks reach 100. A value of 0 throws DivideByZeroException,
                // which lands in the catch and returns -1.
                int aux = 100 / percentageAssigned, runningPercent = 0;
                while (normalizer == 0)
                {
                    // The bar only advances to two points short of the target while the worker is
                    // busy. For example, with alreadyAssigned 40 and a share of 20, it stops at
                    // 57.
                    if (obj.ProgressBarValue < alreadyAssigned + percentageAssigned - 2)
                    {
                        obj.ProgressBarValue = obj.ProgressBarValue + 1;
                        runningPercent += aux;
                    }

                    // runningPercent is progress within this step, while alreadyAssigned gives the
                    // overall base the step started from.
                    sdHandler?.PostUpdateActionStatus(ActionResultID.TemporaryFiles, StateData_ActionStatus.InProgress, null, runningPercent, alreadyAssigned);
                    Thread.Sleep(200);
                    normalizer = WaitMethod(worker); ;
                }
                // Catch-up after the worker finishes. The loop bound is fixed by init, and the bar
                // is bumped on every pass, so going from 57 to a target of 60 runs four times and
                // leaves the bar at 61.
                for (int init = obj.ProgressBarValue; init <= alreadyAssigned + percentageAssigned; init++)
                {
                    obj.ProgressBarValue = obj.ProgressBarValue + 1;
                    runningPercent += aux;
                    Thread.Sleep(20);
                }
                // Pins the bar to the exact target after the catch-up loop's extra step.
                obj.ProgressBarValue = alreadyAssigned + percentageAssigned;
                runningPercent = 100;
                // Keeps this step from ever showing the bar as full.
                if (obj.ProgressBarValue >= 100)
                    obj.ProgressBarValue = 99;
                // Only a final reported value of 1 counts as success. Both 0 and -1 take the
                // failed branch.
                if (result == 1)
                {
                    sdHandler?.PostUpdateActionStatus(ActionResultID.TemporaryFiles, StateData_ActionStatus.Complete, null, runningPercent, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(ActionResultID.TemporaryFiles, StateData_StatusResult.Passed, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(ActionResultID.TemporaryFiles, HPPTUXMLLogging.LogXMLInternalCode.A3.ToString(), obj.HCSettings.getResourceTranslation("Welcome_bullet1"), StateData_ResultId.Solved);
                    sdHandler?.PostVerboseActionResults(ActionResultID.TemporaryFiles, obj.ProgressBarValue);
                }
                else
                {
                    sdHandler?.PostUpdateActionStatus(ActionResultID.TemporaryFiles, StateData_ActionStatus.Complete, null, runningPercent, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(ActionResultID.TemporaryFiles, StateData_StatusResult.Failed, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(ActionResultID.TemporaryFiles, HPPTUXMLLogging.LogXMLInternalCode.A1.ToString(), obj.HCSettings.getResourceTranslation("Welcome_bullet1"), StateData_ResultId.FailedToClean);
                    sdHandler?.PostVerboseActionResults(ActionResultID.TemporaryFiles, obj.ProgressBarValue);
                }
                return result;
            }
            catch (Exception ex)
            {
                // The exception path logs the error and clamps the bar, then posts Failed results
                // without the Complete status update that the normal path sends.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in TemporaryFiles DeleteAll(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.TemporaryFiles: " + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>Delete Temporary Files END>><<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.TemporaryFiles, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.A1, UniversalTestStartTime);
                if (obj.ProgressBarValue >= 100) obj.ProgressBarValue = 99;

                sdHandler?.PostCondensedActionResults(ActionResultID.TemporaryFiles, StateData_StatusResult.Failed, null, obj.ProgressBarValue);
                sdHandler?.AddActionResult(ActionResultID.TemporaryFiles, HPPTUXMLLogging.LogXMLInternalCode.A1.ToString(), obj.HCSettings.getResourceTranslation("Welcome_bullet1"), StateData_ResultId.FailedToClean);
                sdHandler?.PostVerboseActionResults(ActionResultID.TemporaryFiles, obj.ProgressBarValue);

                return -1;
            }
        }

        /// <summary>
        /// Overwrites crv with value unless crv already holds -1, so an earlier failure marker is
        /// kept.
        /// </summary>
        private static void SetReturnedValue(ref int crv, int value)
        {
            if (crv != -1)
                crv = value;
        }

        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                // Starts at 0 and becomes 1 only when the cleanup returns true.
                int res = 0;
                LogWrite.AddEntry(">>>>>>>>>>>>>>Delete Temporary Files START<<<<<<<<<<<<<<<<<<");
                if (RunSystemTemFilesCleanUpBoolean())
                {
                    SetReturnedValue(ref res, 1);
                }
                else
                {
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.TemporaryFiles, HPPTUXMLLogging.LogType.FatalError, "Operation not completed", "Operation not completed", HPPTUXMLLogging.LogXMLInternalCode.A1, UniversalTestStartTime);
                    // On failure -1 is reported first, then 0 at the next report. result ends as
                    // whichever arrives last, and neither value equals 1.
                    worker.ReportProgress(-1);
                }
                worker.ReportProgress(res);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in TemporaryFiles Worker_DoWork(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.TemporaryFiles: " + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>Delete Temporary Files END>><<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.TemporaryFiles, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.A1, UniversalTestStartTime);
                worker.ReportProgress(-1);
            }
        }

        private static bool RunSystemTemFilesCleanUpBoolean()
        {
            bool rst = false;
            try
            {
                bool result = false;

                // Builds a path such as C:\Users\<user>\AppData\Local\Temp from the system drive
                // root and the logged-in user name.
                string folderPath = System.IO.Path.GetPathRoot(Environment.SystemDirectory) + @"Users\" + CommonUtils.GetLoggedUserName() + @"\AppData\Local\Temp";
                // The returned async operation is not observed here. Success depends only on the
                // package cleanup below.
                Hp.Bridge.Client.SDKs.FileSystemNativeSDK.FileSystemHelperNative.DeleteFileSystemObjectAsync(folderPath, false);

                // The boolean from the package cleanup alone decides rst.
                result = PerformanceDiagnosticPackage.SystemTempFilesCleanupAsync().GetResults();
                if (result)
                {
                    rst = true;
                }
            }
            catch (Exception ex)
            {
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.TemporaryFiles: " + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>Delete Temporary Files END>><<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.TemporaryFiles, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.A1, UniversalTestStartTime);
                // Any exception during either cleanup call is logged and reported as false.
                rst = false;
            }

            return rst;
        }

        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWrite.AddEntry(">>>>>>>>>>>>>>Delete Temporary Files END>><<<<<<<<<<<<<<<<<<");
            // Sends the current result code to the reporting agent under attribute p1.
            CommonUtils.ReportingAgent.AddTracking(result, DataReporting.InternalReportAttribute.p1, "");
        }

        private static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage is used here to carry the outcome code, not a percentage.
            result = e.ProgressPercentage;
        }

        /// <summary>
        /// Returns 0 while the worker is still running and 1 once it has stopped. DeleteAll keeps
        /// polling while this returns 0.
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
    }

    #endregion
}
