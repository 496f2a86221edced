using System;
using System.Security.Principal;
using System.Windows;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace MitaLia
{
    /// <summary>
    /// The run's state: what the command line gave (locale, device, scan mode, install level,
    /// window place), the settings kept in the framework's MitaLia key, and the registry paths.
    /// </summary>
    public static class SharedCommon
    {
        public const string REBOOT_TASK_NAME = "MitaLia Reboot";

        public static string HPActiveSupportKeyPath => @"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + @"IXVEVO\HPActiveSupport";
        public static string HPSFKeyPath => HPActiveSupportKeyPath + @"\HPSF";
        public static string DeviceKeyPath => HPActiveSupportKeyPath + @"\Devices";
        public static string SysmPropKeyPath => HPActiveSupportKeyPath + @"\SysmProp";
        public static string MitaLiaKeyPath => HPSFKeyPath + @"\MitaLia";

        public static Enums.ScanType ScanMode = Enums.ScanType.WindowsUpdate;
        public static Enums.AutoScanStep AutoStep;

        /// <summary>Seven 0/1 characters: the first is the user's opt-in, the others the kinds of update to install.</summary>
        public static string InstallLevel;
        public static int ScanDayofWeekSetting;
        public static int ScanTimeSetting;
        public static string Locale = "en-US";
        public static string SerialNumberToScan;
        public static DateTime? NextCheck;
        public static string Client;
        public static string SessionID;
        public static string OptinString;
        public static string ShowPopup;
        public static string SignIn;
        public static int WindowWidth;
        public static int WindowHeight;
        public static int WindowX = -1;
        public static int WindowY = -1;
        public static int WarrantyStatus = -1;
        public static int TaskPostponeCount;

        public static bool IsAppCancelled;
        public static bool Shutdown;
        public static bool IsUpgrade;
        public static bool IsRebootMode;
        public static bool DailyScanHappened;
        public static bool IsInstalling;
        public static string DeviceImageLocalPath;

        public static bool IsBidirectionalLanguage
        {
            get { return Locale != null && (Locale.StartsWith("ar", StringComparison.OrdinalIgnoreCase) || Locale.StartsWith("he", StringComparison.OrdinalIgnoreCase)); }
        }

        private static object Setting(string name, object defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MitaLiaKeyPath))
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
        }

        private static void SetSetting(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MitaLiaKeyPath))
                key.SetValue(name, value);
        }

        public static string InstallLevelInReg
        {
            get { return Setting("InstallLevel", string.Empty).ToString(); }
            set { SetSetting("InstallLevel", value ?? string.Empty); }
        }

        /// <summary>The scheduled scan's day of the week (0 for every day).</summary>
        public static int FrequencyInReg
        {
            get { return Convert.ToInt32(Setting("Frequency", 0)); }
            set { SetSetting("Frequency", value); }
        }

        /// <summary>The scheduled scan's time of day, as the settings' list index.</summary>
        public static int RuntimeInReg
        {
            get { return Convert.ToInt32(Setting("Runtime", 0)); }
            set { SetSetting("Runtime", value); }
        }

        /// <summary>The last check of the device being scanned (UTC), from its saved updates.</summary>
        public static DateTime? CurrentDeviceLastCheck
        {
            get { return FileUtil.GetLastCheck(SerialNumberToScan); }
        }

        /// <summary>The device's product type (the Devices key's ProductType value).</summary>
        public static string ProductType
        {
            get { return DeviceUtil.GetDeviceKeyValue("ProductType", SerialNumberToScan); }
        }

        /// <summary>The SID of the user whose session runs the program.</summary>
        public static string CurrentUserSID
        {
            get
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                    return identity.User == null ? string.Empty : identity.User.Value;
            }
        }

        /// <summary>"hc" in high contrast, else "light".</summary>
        public static string GetTheme()
        {
            return SystemParameters.HighContrast ? "hc" : "light";
        }

        /// <summary>Runs the action on the window's thread.</summary>
        public static void UpdateUI(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MAXIMIZE = 0xF030;

        /// <summary>The windows' message hook: the windows have no maximize command.</summary>
        public static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_MAXIMIZE)
                handled = true;
            return IntPtr.Zero;
        }
    }
}
