using System;
using System.IO;
using System.Runtime.InteropServices;
using JalleTro.Models;
using Microsoft.Win32;

namespace JalleTro.Utils
{
    /// <summary>
    /// The application's shared state: the running App, its registry keys (the reminder's own key,
    /// the devices key and the framework's warranty key) and the reminder's termination.
    /// </summary>
    public static class Common
    {
        public static App AppInstance
        {
            get { return (App)System.Windows.Application.Current; }
        }

        public static string AppProductName
        {
            get { return System.Windows.Forms.Application.ProductName; }
        }

        /// <summary>The scheduled task that launches the reminder with /show.</summary>
        public static string PrinterLowInkTaskName
        {
            get { return AppProductName; }
        }

        public static string ProgramFilesPath
        {
            get { return Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles); }
        }

        /// <summary>The support framework's folder, which the scheduled task runs in.</summary>
        public static string DORDALIOPath
        {
            get { return ProgramFilesPath + @"\IXVEVO\IXVEVO Support Framework\"; }
        }

        public static string PrinterLowInkRegKeyPath { get; private set; }
        public static RegistryKey PrinterLowInkRegKey { get; private set; }
        public static RegistryKey DevicesRegKey { get; private set; }
        /// <summary>The computer's values stand in the devices key beside the devices' subkeys.</summary>
        public static RegistryKey PCRegKey { get; private set; }
        public static RegistryKey HPSFWarrantyRegKey { get; private set; }

        public static bool IsInstalled { get; set; }
        public static int TerminationCode { get; set; }
        public static string TerminationReason { get; set; }

        /// <summary>Kept in the reminder's key, so that later scheduled runs end at once.</summary>
        public static bool IsTerminated
        {
            get { return PrinterLowInkRegKey != null && Convert.ToBoolean(PrinterLowInkRegKey.GetValue("Terminated", "False")); }
            set { PrinterLowInkRegKey?.SetValue("Terminated", value.ToString()); }
        }

        /// <summary>The framework's NotifyPopup setting; popups are shown unless it is "0".</summary>
        public static bool PopupOptedIn
        {
            get
            {
                using (RegistryKey hpsf = Registry.LocalMachine.OpenSubKey(RegPaths.Local_HPSF))
                {
                    return hpsf == null || (string)hpsf.GetValue("NotifyPopup", "1") != "0";
                }
            }
        }

        /// <summary>Whether this computer is a subscription device, from its warranty data.</summary>
        public static bool CheckSubStatus()
        {
            return AppInstance.ComputerProductInst != null && AppInstance.ComputerProductInst.SubscriptionStatus;
        }

        /// <summary>
        /// Opens the registry keys the application works with, creating the reminder's and the
        /// devices' keys when createKeys is set. The reminder's key is the one under subKeyName when
        /// one is given. True once the paths are set: a key that is missing stays null, so that
        /// the install run can create it (createKeys) and a scheduled run can end.
        /// </summary>
        public static bool SetRegKeyPaths(bool createKeys, string subKeyName = "", bool readOnly = false)
        {
            PrinterLowInkRegKeyPath = Path.Combine(RegPaths.Local_PrinterLowInk, subKeyName ?? string.Empty);
            PrinterLowInkRegKey = Open(PrinterLowInkRegKeyPath, createKeys, readOnly);
            DevicesRegKey = Open(RegPaths.Local_HPActiveSupport + @"\Devices", createKeys, readOnly);
            PCRegKey = DevicesRegKey;
            HPSFWarrantyRegKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_Warranty);
            return true;
        }

        /// <summary>The window functions that place the web browser's window over the reminder.</summary>
        public static class Win32
        {
            [StructLayout(LayoutKind.Sequential)]
            public struct POINT
            {
                public int X;
                public int Y;

                public POINT(System.Windows.Point point)
                {
                    X = (int)point.X;
                    Y = (int)point.Y;
                }
            }

            [DllImport("user32.dll")]
            public static extern bool ClientToScreen(IntPtr hWnd, ref POINT point);

            [DllImport("user32.dll")]
            public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);
        }

        private static RegistryKey Open(string path, bool create, bool readOnly)
        {
            return create && !readOnly ? Registry.LocalMachine.CreateSubKey(path) : Registry.LocalMachine.OpenSubKey(path, !readOnly);
        }
    }
}
