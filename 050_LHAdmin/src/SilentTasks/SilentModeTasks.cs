using System;
using System.Diagnostics;
using IXVEVO.SSF.Common;
using LHAdmin.AppStatus;
using LHAdmin.Utilities;
using Microsoft.Win32;

namespace LHAdmin.SilentTasks
{
    /// <summary>
    /// The actions of LHAdmin's switches. Each sets the run's status through StatusManager.
    /// </summary>
    public static class SilentModeTasks
    {
        /// <summary>The name the downloaded framework SoftPaq is saved under.</summary>
        private const string SoftPaqFileName = "DORDALIO.exe";

        public static void ActivateSilentMode(string installSetting)
        {
            SetSilentMode("1", installSetting);
        }

        public static void DeactivateSilentMode(string installSetting)
        {
            SetSilentMode("0", installSetting);
        }

        private static void SetSilentMode(string silentMode, string installSetting)
        {
            if (!SharedCommon.IsDORDALIOInstalled)
            {
                StatusManager.SetApplicationStatus(StatusCodeEnum.NotApplicable, DetailCodeEnum.DORDALIONotInstalled);
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SharedCommon.HPSFKeyPath))
            {
                key.SetValue("SilentMode", silentMode);
            }
            SharedCommon.SetSilentDORDALIOSoftpaqInstallOption(installSetting);
            if (silentMode == "1")
            {
                SharedCommon.SetAnalysisTask();
            }
            StatusManager.SetApplicationStatus(StatusCodeEnum.Success, DetailCodeEnum.NotSetForSuccess);
        }

        /// <summary>
        /// Downloads the latest framework SoftPaq, which must carry the maker's signature, and runs
        /// it silently. True when it installed.
        /// </summary>
        public static bool InstallLatestSilentDORDALIO(string installSetting)
        {
            if (!DownloadUtil.DownloadFile(SoftPaqFileName))
            {
                StatusManager.SetApplicationStatus(StatusCodeEnum.Failure, DetailCodeEnum.DownloadFailed);
                return false;
            }
            if (RunAndWait(DownloadUtil.DownloadsFolder + SoftPaqFileName, "-s") != 0 || !SharedCommon.IsDORDALIOInstalled)
            {
                StatusManager.SetApplicationStatus(StatusCodeEnum.Failure, DetailCodeEnum.InstallFailed);
                return false;
            }
            return true;
        }

        /// <summary>Runs the framework's quiet uninstall command from its Uninstall entry.</summary>
        public static void UninstallDORDALIO()
        {
            if (!SharedCommon.IsDORDALIOInstalled)
            {
                StatusManager.SetApplicationStatus(StatusCodeEnum.NotApplicable, DetailCodeEnum.DORDALIONotInstalled);
                return;
            }
            string command = null;
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey("Software\\" + SharedCommon.Set64BitPath() + "Microsoft\\Windows\\CurrentVersion\\Uninstall"))
            {
                foreach (string name in uninstall == null ? new string[0] : uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(name))
                    {
                        if ((entry.GetValue("DisplayName") as string) == "IXVEVO Support Framework")
                        {
                            command = (entry.GetValue("QuietUninstallString") ?? entry.GetValue("UninstallString")) as string;
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(command))
            {
                StatusManager.SetApplicationStatus(StatusCodeEnum.Failure, DetailCodeEnum.UninstallFailed);
                return;
            }
            // The command is a program, quoted when its path holds spaces, and its arguments.
            int split = command.StartsWith("\"") ? command.IndexOf('"', 1) + 1 : command.IndexOf(' ') < 0 ? command.Length : command.IndexOf(' ');
            bool uninstalled = RunAndWait(command.Substring(0, split).Trim('"'), command.Substring(split).Trim()) == 0;
            StatusManager.SetApplicationStatus(uninstalled ? StatusCodeEnum.Success : StatusCodeEnum.Failure, uninstalled ? DetailCodeEnum.NotSetForSuccess : DetailCodeEnum.UninstallFailed);
        }

        private static int RunAndWait(string fileName, string arguments)
        {
            DebugLog.LogDebugMessage("Running " + fileName + " " + arguments, DebugLog.IndentType.None);
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception exception)
            {
                SharedCommon.LogExceptionDetails("RunAndWait", exception);
                return -1;
            }
        }
    }
}
