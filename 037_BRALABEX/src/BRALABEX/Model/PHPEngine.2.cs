// The older repeat of Model/SystemFileChecker.cs, kept as it stood in PHPEngine.cs; out of the build.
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

namespace BRALABEX.Model
{
    #region SystemFileChecker

    /// <summary>
    /// Runs the component store repair and the system file check on a background worker while the
    /// calling thread moves the progress bar, then posts the outcome to the state-data handler. All
    /// state is static, so only one run at a time can be told apart.
    /// </summary>
    public sealed class SystemFileChecker
    {
        private static string UniversalTestStartTime;
        private static LogWriter LogWrite = new LogWriter();
        /// <summary>
        /// Holds the last value the worker reported, where 1 means success. It is set back to -1
        /// only at type load, so a run that reports nothing keeps the previous run's value.
        /// </summary>
        private static int result = -1;
        private static BRALABEXSettings HCSettings = new BRALABEXSettings();
        /// <summary>
        /// Id of the most recently started DISM or cmd process.
        /// </summary>
        private static int processID = 0;

        /// <summary>
        /// to start the process of system file check
        /// </summary>
        /// <param name="obj">view model that holds the progress bar</param>
        /// <param name="percentageAssigned">percentage assigned for this operation</param>
        /// <param name="sdHandler">handler that receives the state data</param>
        public static int Start(MainWindowVM obj, int percentageAssigned, Utils.StateDataHandler sdHandler)
        {
            // If percentageAssigned is 0, the division below throws, and the catch reports Failed
            // and returns -1.
            try
            {
                // Kept as the start time for every XML error entry written during this run.
                UniversalTestStartTime = DateTime.UtcNow.ToString();
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = false;
                worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(Bw_ProgressChanged);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
                // alreadyAssigned is the bar value when this step began. This step owns the range
                // from there up to alreadyAssigned + percentageAssigned.
                int normalizer = 0, alreadyAssigned = obj.ProgressBarValue;
                normalizer = WaitMethod(worker);
                // aux maps one bar tick to the handler's 0-100 scale. For example,
                // percentageAssigned 20 gives aux 5, so 20 ticks reach 100. Integer division drops
                // the remainder, so 30 gives aux 3 and 30 ticks reach only 90.
                int execution = 1, aux = 100 / percentageAssigned, runningPercent = 0;
                // WaitMethod returns 0 while the worker is busy, so this loop polls until the
                // worker finishes.
                while (normalizer == 0)
                {
                    // Stops 2 short of the step's end while the work is still running. For
                    // example, starting at 40 with 20 assigned, the bar halts at 58 until the
                    // worker finishes.
                    if (obj.ProgressBarValue < alreadyAssigned + percentageAssigned - 2)
                    {
                        obj.ProgressBarValue = obj.ProgressBarValue + 1;
                        runningPercent = runningPercent + aux;
                    }
                    sdHandler?.PostUpdateActionStatus(ActionResultID.SystemFileCheck, StateData_ActionStatus.InProgress, null, runningPercent, alreadyAssigned);
                    // The first poll comes after 7 s and each later one after 70 s, so the end of
                    // a long check may be noticed up to 70 s late.
                    if (execution == 1)
                        Thread.Sleep(7000); //7 secs wait
                    else
                        Thread.Sleep(70000); //70 secs wait
                    execution++;
                    normalizer = WaitMethod(worker); ;
                }
                // Once the worker is done, the bar steps quickly to the end of its range, then the
                // value is set exactly below.
                for (int init = obj.ProgressBarValue; init <= alreadyAssigned + percentageAssigned; init++)
                {
                    obj.ProgressBarValue = obj.ProgressBarValue + 1;
                    runningPercent += aux;
                    Thread.Sleep(20);
                }
                obj.ProgressBarValue = alreadyAssigned + percentageAssigned;

                runningPercent = 100;

                // The bar is capped at 99, so an earlier step never shows 100.
                if (obj.ProgressBarValue >= 100)
                    obj.ProgressBarValue = 99;
                // Only an exact final report of 1 counts as Passed. Any other value, including -1
                // or a stale value, posts Failed.
                if (result == 1)
                {
                    sdHandler?.PostUpdateActionStatus(ActionResultID.SystemFileCheck, StateData_ActionStatus.Complete, null, runningPercent, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(ActionResultID.SystemFileCheck, StateData_StatusResult.Passed, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(ActionResultID.SystemFileCheck, HPPTUXMLLogging.LogXMLInternalCode.C3.ToString(), obj.HCSettings.getResourceTranslation("ChkSystemFileCheck"), StateData_ResultId.Solved);
                    sdHandler?.PostVerboseActionResults(ActionResultID.SystemFileCheck, obj.ProgressBarValue);
                }
                else
                {
                    sdHandler?.PostUpdateActionStatus(ActionResultID.SystemFileCheck, StateData_ActionStatus.Complete, null, runningPercent, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(ActionResultID.SystemFileCheck, StateData_StatusResult.Failed, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(ActionResultID.SystemFileCheck, HPPTUXMLLogging.LogXMLInternalCode.C1.ToString(), obj.HCSettings.getResourceTranslation("ChkSystemFileCheck"), StateData_ResultId.FailedToCheck);
                    sdHandler?.PostVerboseActionResults(ActionResultID.SystemFileCheck, obj.ProgressBarValue);
                }
                return result;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in System File Checker Start(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.SystemFileChecker:" + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.SystemFileCheck, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.C1, UniversalTestStartTime);
                if (obj.ProgressBarValue >= 100) obj.ProgressBarValue = 99;

                sdHandler?.PostCondensedActionResults(ActionResultID.SystemFileCheck, StateData_StatusResult.Failed, null, obj.ProgressBarValue);
                sdHandler?.AddActionResult(ActionResultID.SystemFileCheck, HPPTUXMLLogging.LogXMLInternalCode.C1.ToString(), obj.HCSettings.getResourceTranslation("ChkSystemFileCheck"), StateData_ResultId.FailedToCheck);
                sdHandler?.PostVerboseActionResults(ActionResultID.SystemFileCheck, obj.ProgressBarValue);

                return -1;
            }
        }

        /// <summary>
        /// Returns true only when the platform's system file check completes with a true result. An
        /// exception is logged as C1 and gives false.
        /// </summary>
        private static bool RunSystemFileCheckerBoolean()
        {
            bool finalSfcResult = false;

            try
            {
                bool result = false;

                // Blocks the worker thread until the asynchronous check's result is available.
                result = PerformanceDiagnosticPackage.SystemFileCheckerUtilityAsync().GetResults();

                if (result)
                {
                    finalSfcResult = true;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in System File Checker RunSystemFileCheckerBoolean(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.SystemFileChecker:" + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.SystemFileCheck, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), HCSettings.getResourceTranslation("C1_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.C1, UniversalTestStartTime);
                finalSfcResult = false;
            }
            return finalSfcResult;
        }


        /// <summary>
        /// Runs DISM first and then the system file check, and reports 1 or -1 as the outcome. If
        /// an sfc process is already running, neither is started.
        /// </summary>
        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker START<<<<<<<<<<<<<<<<<<<");
            try
            {
                if (!SfcRunning())
                {
                    // DISM runs before the file check, so the check can use the repaired component
                    // store. ExecuteDISM handles its own exceptions.
                    ExecuteDISM(worker);
                    if (RunSystemFileCheckerBoolean())
                    {
                        // The report of 1 that DISM makes when it starts is overwritten here by
                        // the check's outcome.
                        worker.ReportProgress(1);
                    }
                    else
                    {
                        worker.ReportProgress(-1);
                        LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.SystemFileChecker: Operation not completed");
                        HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.SystemFileCheck, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("C0_ErrorMessage"), HCSettings.getResourceTranslation("C0_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.C0, UniversalTestStartTime);
                    }
                }
                else
                {
                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.SystemFileChecker: Another sfc.exe is running");
                    LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.SystemFileCheck, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("C0_ErrorMessage"), HCSettings.getResourceTranslation("C0_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.C0, UniversalTestStartTime);
                    worker.ReportProgress(-1);
                }
            }
            catch
            {
                try
                {
                    if (RunSystemFileCheckerBoolean())
                    {
                        worker.ReportProgress(1);
                    }
                    else
                    {
                        worker.ReportProgress(-1);
                        LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.SystemFileChecker: Operation not completed");
                        HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.SystemFileCheck, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("C0_ErrorMessage"), HCSettings.getResourceTranslation("C0_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.C0, UniversalTestStartTime);
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("exception in System File Checker Worker_DoWork(): " + Environment.NewLine + ex.ToString());
                    LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.SystemFileChecker:" + ex.Message.ToString());
                    LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.SystemFileCheck, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), HCSettings.getResourceTranslation("C1_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.C1, UniversalTestStartTime);
                    worker.ReportProgress(-1);
                }
            }
        }

        /// <summary>
        /// Starts the given executable hidden, from SystemX86 when is64bits is true and from System
        /// otherwise, and blocks until it exits. Its exit code is not read.
        /// </summary>
        private static void ExecuteCommandDirectly(BackgroundWorker bw, string command, string arguments, bool is64bits = true)
        {
            string filePath;
            if (is64bits)
                filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), command);
            else
                filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), command);

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo(filePath);
            startInfo.Arguments = arguments;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // This report sets result to 1 before the command runs. The final outcome must
            // therefore be reported after this point.
            bw.ReportProgress(1);
            process.StartInfo = startInfo;
            process.Start();
            processID = process.Id;
            process.WaitForExit();
        }

        /// <summary>
        /// Runs the arguments through cmd /C as a single quoted string, hidden, and blocks until it
        /// exits.
        /// </summary>
        private static void ExecuteCommandFromCMD(BackgroundWorker bw, string arguments, bool is64bits = true)
        {
            string filePath;
            if (is64bits)
                filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), "cmd.exe");
            else
                filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe");

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo(filePath);
            startInfo.Arguments = "/C \"" + arguments + "\"";
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.Verb = "runas";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            bw.ReportProgress(1);
            process.StartInfo = startInfo;
            process.Start();
            processID = process.Id;
            process.WaitForExit();
        }

        /// <summary>
        /// The component store repair runs only when the machine is online. If starting DISM
        /// directly throws, it is retried through cmd. A second failure is logged and swallowed, so
        /// the file check still runs.
        /// </summary>
        private static void ExecuteDISM(BackgroundWorker bw)
        {
            LogWrite.AddEntry("////Execute DISM Start/////");

            if (CommonUtils.IsConnectedToInternet())
            {
                try
                {
                    if (BRALABEXSettings.Is64BitOperatingSystem())
                        ExecuteCommandDirectly(bw, "DISM.exe", "/Online /Cleanup-image /Restorehealth", true);
                    else
                        ExecuteCommandDirectly(bw, "DISM.exe", "/Online /Cleanup-image /Restorehealth", false);

                    LogWrite.AddEntry("////Execute DISM End/////");
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("DISM.exe executed");
                }
                catch
                {
                    try
                    {
                        if (BRALABEXSettings.Is64BitOperatingSystem())
                            ExecuteCommandFromCMD(bw, "DISM /Online /Cleanup-image /Restorehealth", true);
                        else
                            ExecuteCommandFromCMD(bw, "DISM /Online /Cleanup-image /Restorehealth", false);

                        LogWrite.AddEntry("////Execute DISM End/////");
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("DISM.exe executed");
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("exception in System File Checker ExecuteDISM(): " + Environment.NewLine + ex.Message.ToString());
                        LogWrite.AddEntry(" ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.SystemFileChecker:" + ex.Message.ToString());
                        LogWrite.AddEntry("////Execute DISM End/////");
                    }
                }
            }
            else
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("No internet connection DISM ignored ExecuteDISM(): ");
                LogWrite.AddEntry("////No internet connection DISM ignored/////");
                LogWrite.AddEntry("////Execute DISM End/////");
            }
        }

        /// <summary>
        /// Logs the end of the run and sends result to tracking under p3.
        /// </summary>
        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");
            CommonUtils.ReportingAgent.AddTracking(result, DataReporting.InternalReportAttribute.p3, "");
        }

        /// <summary>
        /// Each report overwrites result, so only the last report counts.
        /// </summary>
        private static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            result = e.ProgressPercentage;
        }

        /// <summary>
        /// Returns 0 while the worker is busy and 1 once it is done.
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
        /// True if at least one process named sfc exists.
        /// </summary>
        private static bool SfcRunning()
        {
            bool flag = false;
            Process[] aux = Process.GetProcessesByName("sfc");
            for (int i = 0; i < aux.Length; i++)
            {
                Process sfcRunning = aux[i];
                flag = true;
                break;
            }
            return flag;
        }

        /// <summary>
        /// Kills every process named sfc, not only one started here.
        /// </summary>
        public static void KillSfc()
        {
            foreach (var item in Process.GetProcessesByName("sfc"))
            {
                item.Kill();
            }
        }
    }
    #endregion
}
