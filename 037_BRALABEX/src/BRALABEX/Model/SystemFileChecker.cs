/*
 * Runs a Windows system-file repair as one timed step of a larger progress bar and posts pass or
 * fail to a state-data handler. Start launches Worker_DoWork without awaiting it, and then polls
 * it while nudging the bar forward. The worker stops with -1 if an sfc process already exists.
 * Otherwise it runs DISM RestoreHealth (only when online) and then sfc /SCANNOW, each as a hidden
 * child process awaited until it exits, and retries through cmd.exe when a launch throws. Outcomes
 * travel only through an IProgress callback into the static result field: 1 when a launch exits
 * with code 0, -1 on failure. KillSfc ends every
 * running sfc process.
 */
using HP.OCF.StateData;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using BRALABEX.Utils;
using BRALABEX.ViewModel;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using static BRALABEX.Utils.DataReporting;
using static BRALABEX.Utils.HPPTUXMLLogging;

namespace BRALABEX.Model
{
    /// <summary>
    /// Has no instance state; every field is static, so each call to Start reuses the same result,
    /// start time and process Id.
    /// </summary>
    public sealed class SystemFileChecker
    {
        #region Variables

        private static LogWriter LogWrite = new LogWriter();
        /// <summary>
        /// Holds the outcome written by the progress callback. It starts at -1, becomes 1 when a
        /// child process exits with code 0 and
        /// returns to -1 when the worker reports a failure; Start
        /// reads it after the work task finishes to choose pass or fail.
        /// </summary>
        private static int result = -1;
        /// <summary>
        /// Within this class it is used only to translate the error-message resources passed to the
        /// XML error logs.
        /// </summary>
        private static BRALABEXSettings HCSettings = new BRALABEXSettings();
        /// <summary>
        /// Start sets it, and every XML error log this class writes is stamped with it, so worker
        /// errors carry the time the step began.
        /// </summary>
        private static string UniversalTestStartTime;

        #endregion Variables

        #region Properties
        /// <summary>
        /// Id of the most recently started child process; each launch overwrites it.
        /// </summary>
        private static int processID = 0;
        #endregion

        #region SystemFileChecker Module

        /// <summary>
        /// This function runs the SystemFileChecker in the background
        /// 
        /// obj = the MainWindowVM object
        /// percentageAssigned, the percentage gain whern this module executes 
        /// return result = -1 -- module failed (default) 
        /// return result = 0 -- module ended with no success in one or more sfc scans 
        /// return result = 1 -- module ended with success on all sfc scans 
        /// </summary>

        /// <Return param = "result"></Return>
        public static async Task<int> Start(MainWindowVM obj, int percentageAssigned, Utils.StateDataHandler sdHandler)
        {
            try
            {
                // Captured before any work begins, so all XML error logs for this run share one
                // start time.
                UniversalTestStartTime = DateTime.UtcNow.ToString();
                int originalValue = obj.ProgressBarValue;
                int firstTime = 1;
                // Integer share of the action's own 0–100 progress per bar step. For example,
                // percentageAssigned 20 gives 5 and 30 gives 3 (rounded down); 0 throws
                // DivideByZeroException, which the catch turns into -1.
                int increaseFactor = 100 / percentageAssigned;
                int actionProgress = 0;

                // Started without awaiting, so the loop below can animate the bar while DISM and
                // sfc run; the Progress<int> lambda copies each reported value into result.
                var task = Worker_DoWork(new Progress<int>((percent) => result = percent));

                // Polls instead of awaiting, and each pass advances the bar one point and re-posts
                // the running status. The creep stops two points short of the share: originalValue
                // 40 with percentageAssigned 20 caps it at 58. The first wait is 7 seconds and
                // later ones are 70, so completion can be noticed up to 70 seconds late.
                while (task.Status != TaskStatus.RanToCompletion)
                {
                    if (obj.ProgressBarValue < originalValue + percentageAssigned - 2)
                    {
                        obj.ProgressBarValue += 1;
                        actionProgress += increaseFactor;
                    }
                    sdHandler.PostUpdateActionStatus(2, StateData_ActionStatus.ActionRunning, null, actionProgress, originalValue);
                    if (firstTime == 1)
                    {
                        await Task.Delay(7000);
                    }
                    else
                    {
                        await Task.Delay(70000);
                    }
                    firstTime++;
                }

                // The loop only exits on RanToCompletion, so this await returns at once.
                await task;

                LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");

                // Tracks the final outcome under attribute p3.
                CommonUtils.ReportingAgent.AddTracking(result,  InternalReportAttribute.p3, "");

                // Fills the rest of the share in 20 ms steps. The loop runs from the current value
                // through the target inclusive: bar 58 and target 60 take three steps to 61, which
                // the next line pins back to 60.
                for (int i = obj.ProgressBarValue; i <= originalValue + percentageAssigned; i++)
                {
                    obj.ProgressBarValue += 1;
                    actionProgress += increaseFactor;
                    await Task.Delay(20);
                }
                obj.ProgressBarValue = originalValue + percentageAssigned;
                actionProgress = 100;

                // Keeps the bar at 99 at most, so this step never shows 100.
                if (obj.ProgressBarValue >= 100)
                {
                    obj.ProgressBarValue = 99;
                }
                // Only result 1 counts as a pass; -1, whether reported or left as the default,
                // takes the fail branch. Both branches close the action with progress 100 and post
                // condensed and verbose results, and they differ in status, internal code and
                // result id.
                if (result == 1)
                {
                    sdHandler?.PostUpdateActionStatus(2, StateData_ActionStatus.ActionClosed, null, actionProgress, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(2, StateData_StatusResult.Pass, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(2, LogXMLInternalCode.C3.ToString(), obj.HCSettings.getResourceTranslation("ChkSystemFileCheck"), StateData_ResultId.Critical_error_no_action_available, null);
                    sdHandler?.PostVerboseActionResults(2, obj.ProgressBarValue);
                }
                else
                {
                    sdHandler?.PostUpdateActionStatus(2, StateData_ActionStatus.ActionClosed, null, actionProgress, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(2, StateData_StatusResult.Fail, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(2, LogXMLInternalCode.C1.ToString(), obj.HCSettings.getResourceTranslation("ChkSystemFileCheck"), StateData_ResultId.Could_not_complete_command, null);
                    sdHandler?.PostVerboseActionResults(2, obj.ProgressBarValue);
                }
                return result;
            }
            catch (Exception ct)
            {

                // Unlike the normal path, no ActionClosed status is posted here; the catch posts
                // Fail results with code C1 and returns -1.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in System File Checker Start(): " + Environment.NewLine + ct.ToString(), DebugLog.IndentType.None);
                }
                LogWrite.AddEntry("FATAL ERROR-" + ct.GetType().ToString() + "-Class: BRALABEX.Model.SystemFileChecker:" + ct.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");

                HPPTUXMLLogging.AddErrorLog(LogXMLElementName.SystemFileCheck, LogType.FatalError, ct.Message.ToString(), ct.Message.ToString(), LogXMLInternalCode.C1, UniversalTestStartTime);

                if (obj.ProgressBarValue >= 100)
                {
                    obj.ProgressBarValue = 99;
                }

                sdHandler?.PostCondensedActionResults(2, StateData_StatusResult.Fail, null, obj.ProgressBarValue);
                sdHandler?.AddActionResult(2, LogXMLInternalCode.C1.ToString(), obj.HCSettings.getResourceTranslation("ChkSystemFileCheck"), StateData_ResultId.Could_not_complete_command, null);
                sdHandler?.PostVerboseActionResults(2, obj.ProgressBarValue);

                return -1; //catch all to report the error
            }
        }

        private static bool RunSystemFileCheckerBoolean()
        {

            bool returnData = false;


            try
            {
            }
            catch (Exception exx)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in System File Checker RunSystemFileCheckerBoolean(): " + Environment.NewLine + exx.ToString(), DebugLog.IndentType.None);
                }
                LogWrite.AddEntry("FATAL ERROR-" + exx.GetType().ToString() + "-Class: BRALABEX.Model.SystemFileChecker:" + exx.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");

                HPPTUXMLLogging.AddErrorLog(LogXMLElementName.SystemFileCheck, LogType.FatalError, exx.Message.ToString(), HCSettings.getResourceTranslation("C1_ErrorMessage"), LogXMLInternalCode.C1, UniversalTestStartTime);

                returnData = false;
            }
            return returnData;
        }

        //worker function
        private static async Task Worker_DoWork(IProgress<int> bw)
        {

            // DISM is awaited before sfc, so sfc never starts until DISM has exited. Start learns
            // the outcome only through bw.Report.
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker START<<<<<<<<<<<<<<<<<<<");

            try
            {
                // Any existing sfc process, whoever started it, blocks the whole run, DISM
                // included, and the outcome becomes -1.
                if (SfcRunning() == false)
                {

                    // ExecuteDISM catches its own launch errors, so a DISM failure or a missing
                    // connection still lets sfc run.
                    await ExecuteDISM(bw);
                    // The 64-bit check only selects which system folder the sfc path is built
                    // from.
                    if (BRALABEXSettings.Is64BitOperatingSystem())
                    {
                        await ExecuteCommandDirectly(bw, @"sfc.exe", "/SCANNOW");
                    }
                    else
                    {
                        await ExecuteCommandDirectly(bw, @"sfc.exe", "/SCANNOW", false);
                    }
                }
                else
                {
                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.SystemFileChecker: Another sfc.exe is running");
                    LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");

                    HPPTUXMLLogging.AddErrorLog(LogXMLElementName.SystemFileCheck, LogType.FatalError, HCSettings.getResourceTranslation("C0_ErrorMessage"), HCSettings.getResourceTranslation("C0_ErrorMessage"), LogXMLInternalCode.C0, UniversalTestStartTime);

                    bw.Report(-1);
                }
            }
            catch
            {
                // Reached when SfcRunning or the direct sfc launch throws, and the scan is retried
                // through cmd.exe. On a 64-bit system the method returns right after that; on a
                // 32-bit system it goes on to log "Operation not completed" with code C0 after cmd
                // has run.
                try
                {
                    if (BRALABEXSettings.Is64BitOperatingSystem())
                    {
                        await ExecuteCommandFromCMD(bw, @"SFC /SCANNOW");
                        return;
                    }
                    else
                    {
                        await ExecuteCommandFromCMD(bw, @"SFC /SCANNOW", false);
                    }

                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.SystemFileChecker: Operation not completed");

                    HPPTUXMLLogging.AddErrorLog(LogXMLElementName.SystemFileCheck, LogType.FatalError, HCSettings.getResourceTranslation("C0_ErrorMessage"), HCSettings.getResourceTranslation("C0_ErrorMessage"), LogXMLInternalCode.C0, UniversalTestStartTime);
                }
                catch (Exception ext)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("exception in System File Checker Worker_DoWork(): " + Environment.NewLine + ext.ToString(), DebugLog.IndentType.None);
                    }
                    LogWrite.AddEntry("FATAL ERROR-" + ext.GetType().ToString() + "-Class: BRALABEX.Model.SystemFileChecker:" + ext.Message.ToString());
                    LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");

                    HPPTUXMLLogging.AddErrorLog(LogXMLElementName.SystemFileCheck, LogType.FatalError, ext.Message.ToString(), HCSettings.getResourceTranslation("C1_ErrorMessage"), LogXMLInternalCode.C1, UniversalTestStartTime);

                    // This -1 overrides the 1 reported before the launch attempt, which turns the
                    // step into a fail.
                    bw.Report(-1);
                }
            }
        }

        //Execute command Apply to SFC and DISM applications
        private static async Task ExecuteCommandDirectly(IProgress<int> bw, string command, string arguments, bool is64bits = true)
        {
            // Builds the full path from the bare command name: the native 64-bit system folder when
            // is64bits is true (Sysnative from a 32-bit process), otherwise the System folder.
            // Errors from Process.Start, such as a missing
            // file, propagate through the awaited task to the caller's catch.
            string sfcPath = "";

            if (is64bits)
            {
                sfcPath = Environment.Is64BitProcess
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), command)
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative", command);
            }
            else
            {
                sfcPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), command);
            }

            // WaitForExit blocks a thread-pool thread rather than the caller, so awaiting this
            // task resumes only once the child has exited. The exit code is then reported: 1 when
            // it is 0, otherwise -1.
            await Task.Run(() => //Using async for Waiting the process finisehd
            {
                using (Process process = new Process())
                {
                ProcessStartInfo processStartInfo = new ProcessStartInfo(sfcPath);
                processStartInfo.Arguments = arguments;
                // UseShellExecute must be false for CreateNoWindow to take effect.
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;




                process.StartInfo = processStartInfo;
                process.Start();

                processID = process.Id;
                process.WaitForExit();
                bw.Report(process.ExitCode == 0 ? 1 : -1);
                }
            });
        }


        //Execute command from Windows Command prompt 

        private static async Task ExecuteCommandFromCMD(IProgress<int> bw, string arguments, bool is64bits = true)
        {
            // Launches much like ExecuteCommandDirectly, but the whole command line goes to
            // cmd.exe, whose /C switch runs it and then exits; is64bits picks the native 64-bit
            // system folder the same way.
            string cmdPath = "";

            if (is64bits)
            {
                cmdPath = Environment.Is64BitProcess
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe")
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative", "cmd.exe");
            }
            else
            {
                cmdPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe");
            }


            await Task.Run(() =>
            {
                Process process = new Process();
                ProcessStartInfo processStartInfo = new ProcessStartInfo(cmdPath);
                processStartInfo.Arguments = "/C " + arguments + "\"";
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.Verb = "runas";
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = processStartInfo;
                process.Start();
                processID = process.Id;
                process.WaitForExit();
                bw.Report(process.ExitCode == 0 ? 1 : -1);
                process.Dispose();
            });

        }

        /// <summary>
        /// Runs DISM /Online /Cleanup-image /Restorehealth only when CommonUtils reports an
        /// internet connection; otherwise it logs the skip. If the direct launch throws, the
        /// command is retried through cmd.exe, and a second failure is only logged, so launch
        /// errors never leave this method and it never reports -1.
        /// </summary>
        private static async Task ExecuteDISM(IProgress<int> bw)
        {
            LogWrite.AddEntry("////Execute DISM Start/////");

            if (CommonUtils.IsConnectedToInternet())
            {
                try
                {
                    if (BRALABEXSettings.Is64BitOperatingSystem())
                    {
                        await ExecuteCommandDirectly(bw, @"DISM.exe", "/Online /Cleanup-image /Restorehealth");

                    }
                    else
                    {
                        await ExecuteCommandDirectly(bw, @"DISM.exe", "/Online /Cleanup-image /Restorehealth", false);
                    }
                    LogWrite.AddEntry("////Execute DISM End/////");

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("DISM.exe executed", DebugLog.IndentType.None);
                    }

                }
                catch
                {
                    try
                    {
                        if (BRALABEXSettings.Is64BitOperatingSystem())
                        {
                            await ExecuteCommandFromCMD(bw, @"DISM /Online /Cleanup-image /Restorehealth");
                        }
                        else
                        {
                            await ExecuteCommandFromCMD(bw, @"DISM /Online /Cleanup-image /Restorehealth", false);
                        }
                        LogWrite.AddEntry("////Execute DISM End/////");

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("DISM.exe executed", DebugLog.IndentType.None);
                        }

                    }
                    catch (Exception ex5)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("exception in System File Checker ExecuteDISM(): " + Environment.NewLine + ex5.Message.ToString(), DebugLog.IndentType.None);
                        }
                        LogWrite.AddEntry(" ERROR-" + ex5.GetType().ToString() + "-Class: BRALABEX.Model.SystemFileChecker:" + ex5.Message.ToString());
                        LogWrite.AddEntry("////Execute DISM End/////");
                    }
                }
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("No internet connection DISM ignored ExecuteDISM(): ", DebugLog.IndentType.None);
                }
                LogWrite.AddEntry("////No internet connection DISM ignored/////");
                LogWrite.AddEntry("////Execute DISM End/////");
            }
        }

        /// <summary>
        /// Logs the end marker and tracks result, the same pair Start performs after the work task;
        /// it has the signature of a BackgroundWorker RunWorkerCompleted handler.
        /// </summary>
        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWrite.AddEntry(">>>>>>>>>>>>>>>>System File checker END<<<<<<<<<<<<<<<<<<<<<");

            CommonUtils.ReportingAgent.AddTracking(result, InternalReportAttribute.p3, string.Empty);
        }

        /// <summary>
        /// Stores the reported percentage as the outcome, the same mapping the Progress&lt;int&gt;
        /// lambda in Start applies.
        /// </summary>
        private static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            result = e.ProgressPercentage;
        }

        //Verify if whatever action is finished
        private static int WaitMethod(BackgroundWorker bw)
        {
            //0 Busy, 1 idle
            if (bw.IsBusy)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        //Create function to verify if the  sfc application is already running
        private static bool SfcRunning()
        {
            // GetProcessesByName takes the name without .exe and matches every sfc process on the
            // local machine. The loop stops at the first match, so the result is true whenever the
            // array is non-empty.
            bool processrunning = false;
            Process[] sfcProcess = Process.GetProcessesByName("sfc");
            foreach (Process proc in sfcProcess)
            {
                processrunning = true;
                break;
            }
            return processrunning;
        }

        /// <summary>
        /// Ends every process named sfc, not only those this class started. Process.Kill throws if
        /// a process has already exited or cannot be accessed; nothing here catches that, so the
        /// caller sees the exception and the later processes in the array are not killed.
        /// </summary>
        public static void KillSfc()
        {
            Process[] sfcProcess = Process.GetProcessesByName("sfc");
            foreach (Process proc in sfcProcess)
            {
                proc.Kill();
            }
        }



        #endregion
    }
}
