/*
 * Waits for the Windows Installer execution mutex to be released before and after installs, and
 * reacts when the wait times out. Both check methods reset a shared cancel flag, poll through
 * WaitForMSIMutexAvailability and then branch on scan mode. Weekly mode ends the process with exit
 * code 1618, and on the fourth attempt it first saves an MSIReboot setting. Other modes show a
 * locked-installer alert unless CancelCheck was called. PostCheckMSIMutex also records the lock on
 * the update, reports it and saves it before that branch.
 */
using IXVEVO.SupportFramework.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using LogUtil = IXVEVO.SSF.Common.DebugLog;

namespace MitaLia.Utils
{
    internal class MsiUtils
    {
        /// <summary>
        /// Timeouts are in whole minutes and intervals in milliseconds: Weekly mode polls every 30
        /// seconds for up to 10 minutes, and other modes poll every 5 seconds for up to 1 minute.
        /// </summary>
        private const int _manualTimeout = 1;
        private const int _autoTimeout = 10;
        private const int _manualInterval = 1000 * 5;
        private const int _autoInterval = 1000 * 30;
        /// <summary>
        /// Shared by both check methods and CancelCheck; each check resets it to false before
        /// waiting.
        /// </summary>
        private static bool _isCancelled;

        internal static bool PreCheckMSIMutex(List<Update> updates)
        {
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("Start PreCheckMSIMutex.");
            }
            if (LogUtil.IsDebug)
            {
                // With debug logging on, this waits while a test registry value MSICheckIndex is
                // "1", checking once per second; if the key is missing it does not wait.
                using (var dordalioRegistry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\MellaDor\DORDALIOTest", true))
                {
                    while (dordalioRegistry != null && dordalioRegistry.GetValue("MSICheckIndex", "").ToString() == "1")
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            _isCancelled = false;
            if (!WaitForMSIMutexAvailability())
            {
                if (SharedCommon.ScanMode == Enums.ScanType.Weekly)
                {
                    // The MSIReboot setting is saved only when TaskPostponeCount is exactly 3,
                    // before the process exits.
                    if (SharedCommon.TaskPostponeCount == 3)
                    {
                        if (LogUtil.IsDebug)
                        {
                            LogUtil.LogDebugMessage("Set MSIReboot=true");
                        }
                        Properties.Settings.Default.MSIReboot = true;
                        Properties.Settings.Default.Save();
                    }
                    if (LogUtil.IsDebug)
                    {
                        LogUtil.LogDebugMessage("Exit 1618.");
                    }
                    System.Environment.Exit(1618);
                }
                else if (!_isCancelled)
                {
                    SharedCommon.UpdateUI(() =>
                    {
                        ((MainWindow)Application.Current.MainWindow).ccAlertOverlay.Content = new AlertBox(Localization.TranslationManager.Instance.GetString("Couldnot_Complete_Updates"), Localization.TranslationManager.Instance.GetString("Windows_Installer_Locked"));
                    });
                    return false;
                }
            }
            foreach (Update update in updates)
            {
                // Reached when the mutex became free or the wait was cancelled; the pending MSI
                // mark is then cleared on each update in the list.
                update.IsMSIPending = false;
            }
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("End PreCheckMSIMutex.");
            }
            return true;
        }


        internal static bool PostCheckMSIMutex(Update update)
        {
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("Start PostCheckMSIMutex.");
            }
            if (LogUtil.IsDebug)
            {
                using (var dordalioRegistry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\MellaDor\DORDALIOTest", true))
                {
                    // Same debug-only test hook as in PreCheckMSIMutex, here waiting while
                    // MSICheckIndex is "2".
                    while (dordalioRegistry != null && dordalioRegistry.GetValue("MSICheckIndex", "").ToString() == "2")
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            _isCancelled = false;
            if (!WaitForMSIMutexAvailability())
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("Set install result 20.");
                }
                // On timeout the single update is marked with MsiLockError, reported, flagged
                // IsMSIPending and saved, so the lock is recorded before any exit or alert.
                update.Result = IssueResult.MsiLockError;
                ReportUtil.SendUpdateIISLog(update, true);
                ReportUtil.SendUpdateInstallIISLog(update, false);

                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage(string.Format("SharedCommon.TaskPostponeCount = {0}", SharedCommon.TaskPostponeCount));
                }
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage(string.Format("Set isPending=true for update {0}", update.Symptom));
                }
                update.IsMSIPending = true;
                FileUtil.SaveToFile(new List<Update>() { update }, false, update.SerialNumber, false);
                FileUtil.SaveUpdateResult();
                if (SharedCommon.ScanMode == Enums.ScanType.Weekly)
                {
                    if (SharedCommon.TaskPostponeCount == 3)
                    {
                        if (LogUtil.IsDebug)
                        {
                            LogUtil.LogDebugMessage("Set MSIReboot=true");
                        }
                        Properties.Settings.Default.MSIReboot = true;
                        Properties.Settings.Default.Save();
                    }
                    if (LogUtil.IsDebug)
                    {
                        LogUtil.LogDebugMessage("Exit 1618.");
                    }
                    System.Environment.Exit(1618);
                }
                else if (!_isCancelled)
                {
                    SharedCommon.UpdateUI(() =>
                    {
                        ((MainWindow)Application.Current.MainWindow).ccAlertOverlay.Content = new AlertBox(Localization.TranslationManager.Instance.GetString("Couldnot_Complete_Updates"), Localization.TranslationManager.Instance.GetString("Windows_Installer_Locked"));
                    });
                    return false;
                }
            }
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("End PostCheckMSIMutex.");
            }
            return true;
        }

        internal static bool WaitForMSIMutexAvailability()
        {
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("Start WaitForMSIMutexAvailability.");
            }
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            int int_Timer;
            int int_Seconds;
            do
            {
                // Returns true at once when no installer is running or the wait was cancelled,
                // checked again before each sleep.
                if (!IsMsiRunning() || _isCancelled)
                {
                    stopWatch.Stop();
                    return true;
                }
                Thread.Sleep(SharedCommon.ScanMode == Enums.ScanType.Weekly ? _autoInterval : _manualInterval);
                // Only the minutes part of the elapsed time is compared. Example in Manual mode:
                // after twelve 5-second sleeps it reads 1, which ends the loop.
                int_Timer = stopWatch.Elapsed.Minutes;
                int_Seconds = SharedCommon.ScanMode == Enums.ScanType.Weekly ? _autoTimeout : _manualTimeout;
            }
            while (int_Timer < int_Seconds);

            // timeout
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage(string.Format("Wait for MSI running status timeout: {0}", stopWatch.Elapsed.Minutes));
            }
            stopWatch.Stop();
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("End WaitForMSIMutexAvailability.");
            }
            // After the timeout a last check decides the result, so an installer that finished
            // during the final sleep still counts as available.
            return !IsMsiRunning();
        }

        internal static void CancelCheck()
        {
            _isCancelled = true;
        }

        private static bool IsMsiRunning()
        {
            bool msiIsRunning = false;
            try
            {
                // Check for the presence of the Global\_MSIExecute mutex
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("Start check MSI service status.");
                }
                // Opening the named mutex succeeds only while it exists, meaning an installer is
                // executing.
                using (Mutex MSIMutex = Mutex.OpenExisting(@"Global\_MSIExecute"))
                {
                    if (LogUtil.IsDebug)
                    {
                        LogUtil.LogDebugMessage("Found mutex, MSI is running.");
                    }
                    msiIsRunning = true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // The mutex exists but cannot be opened, which still counts as running.
                msiIsRunning = true;
            }
            catch (Exception)
            {
            }
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage(string.Format("msiIsRunning = {0}", msiIsRunning));
            }
            return msiIsRunning;
        }
    }
}
