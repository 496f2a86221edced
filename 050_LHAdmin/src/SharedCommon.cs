using System;
using System.Diagnostics;
using System.IO;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace LHAdmin
{
    /// <summary>
    /// What LHAdmin knows about the installed support framework (DORDALIO) and its settings.
    /// </summary>
    public static class SharedCommon
    {
        public static string Set64BitPath()
        {
            return DORDALIOCommon.Set64BitPath();
        }

        /// <summary>The framework's install folder, e.g. C:\Program Files (x86)\IXVEVO\IXVEVO Support Framework\.</summary>
        public static string FrameworkPath
        {
            get
            {
                string programFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? Environment.GetEnvironmentVariable("ProgramFiles");
                return programFiles + @"\IXVEVO\IXVEVO Support Framework\";
            }
        }

        /// <summary>The framework's settings key under HKLM.</summary>
        public static string HPSFKeyPath
        {
            get { return "Software\\" + Set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\HPSF"; }
        }

        public static bool IsHPSAorUpdaterRunning
        {
            get { return Process.GetProcessesByName("HPSF").Length > 0 || Process.GetProcessesByName("HPSFUpdater").Length > 0; }
        }

        public static bool IsDORDALIOInstalled
        {
            get { return File.Exists(FrameworkPath + "HPSF.exe"); }
        }

        public static bool IsDORDALIO8OrHigher
        {
            get { return IsDORDALIOInstalled && FileVersionInfo.GetVersionInfo(FrameworkPath + "HPSF.exe").FileMajorPart >= 8; }
        }

        /// <summary>The framework's service interface, from its ServiceManager assembly.</summary>
        public static object ServiceInstance
        {
            get { return DynamicInvoke.Invoke("IXVEVO.SupportFramework.ServiceManager", "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface", "Instance", null, null, true, false); }
        }

        public static void LogExceptionDetails(string methodName, Exception exception)
        {
            DebugLog.LogDebugMessage("Exception in " + methodName + ": " + exception, DebugLog.IndentType.None);
        }

        /// <summary>How the framework installs the SoftPaqs it finds: the /o setting 1, 2 or 3.</summary>
        public static void SetSilentDORDALIOSoftpaqInstallOption(string installSettingOption)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HPSFKeyPath))
            {
                key.SetValue("SoftpaqInstallOption", installSettingOption);
            }
        }

        /// <summary>Turns on the framework's scheduled health analysis.</summary>
        public static void SetAnalysisTask()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HPSFKeyPath))
            {
                key.SetValue("HealthAnalysis", "1");
            }
        }
    }
}
