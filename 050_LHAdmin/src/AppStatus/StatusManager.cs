using System;
using System.Windows.Forms;
using IXVEVO.SSF.Common;
using Microsoft.Win32;

namespace LHAdmin.AppStatus
{
    public enum StatusCodeEnum
    {
        Success = 0,
        InvalidParameter = 1,
        NotApplicable = 2,
        Failure = 3
    }

    public enum DetailCodeEnum
    {
        NotSetForSuccess = 0,
        NoParameters = 1,
        ParameterNotSupported = 2,
        LHAdminAlreadyRunning = 3,
        HPSFOrUpdaterRunning = 4,
        DORDALIONotInstalled = 5,
        DownloadFailed = 6,
        InstallFailed = 7,
        UninstallFailed = 8
    }

    /// <summary>
    /// Keeps the outcome of the last run for the tool that started LHAdmin, in the values
    /// ActionParameters, StatusCode, DetailCode and StatusTime of
    /// HKLM\Software\[Wow6432Node\]Velvito-Calmelix\LHAdmin.
    /// </summary>
    public static class StatusManager
    {
        private static string StatusKeyPath
        {
            get { return "Software\\" + SharedCommon.Set64BitPath() + "Velvito-Calmelix\\" + Application.ProductName; }
        }

        public static void SetActionParameters(string parameters)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(StatusKeyPath))
            {
                key.SetValue("ActionParameters", parameters);
            }
        }

        public static void SetApplicationStatus(StatusCodeEnum statusCode, DetailCodeEnum detailCode)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(StatusKeyPath))
            {
                key.SetValue("StatusCode", (int)statusCode, RegistryValueKind.DWord);
                key.SetValue("DetailCode", (int)detailCode, RegistryValueKind.DWord);
                key.SetValue("StatusTime", DateTime.Now.ToString("s"));
            }
            DebugLog.LogDebugMessage("Status: " + statusCode + ", " + detailCode, DebugLog.IndentType.None);
        }
    }
}
