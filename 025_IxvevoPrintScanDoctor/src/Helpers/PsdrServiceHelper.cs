/*
 * Holds process-wide status for the tool's service and reports library and OS version details. The
 * static constructor reads the Windows device family version once, allows diagnostics only on
 * major version 10, and logs the OS string. That string is cached for CanRunDiagnostics to report.
 * The service status checks query UacUtil and store the answer in one shared field. The timer
 * helpers report elapsed whole seconds. IsPsdrUpgradeRequired compares the running service version
 * with a built-in constant.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Diagnostics;
using Windows.System.Profile;
using static Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class PsdrServiceHelper
    {
        private static readonly object lockObj = new object();
        /// <summary>
        /// The static constructor sets this to RunningInElevatedMode, and both service status
        /// checks overwrite it with their latest result.
        /// </summary>
        private static PsdrServiceStatus psdrServiceStatus = PsdrServiceStatus.Unknown;
        private static readonly bool canLaunchElevatedDesktopExtension = false;
        private static readonly bool canRunDiagnostics = false;
        private static long uacHandlingTime = 0;
        private static UacResponse uacResponse = UacResponse.NotAnswered;
        private static string osVersionString = "";

        private const string libraryVersion = "5.3.164";
        private const string latestPsdrNTServiceVersion = "5.3.164";

        /// <summary>
        /// If reading or parsing the OS version throws, canRunDiagnostics stays false and
        /// RunCommandHelper rejects every command.
        /// </summary>
        static PsdrServiceHelper()
        {
            try
            {
                if (GetOSMajorVersion() == 10)
                {
                    canRunDiagnostics = true;
                }
            }
            catch (Exception e)
            {
                LogException(e);
                LogInfo("Non Windows 10 version!!!");
            }

            psdrServiceStatus = PsdrServiceStatus.RunningInElevatedMode;
            DumpSystemDetails();
        }

        internal static bool CanRunDiagnostics()
        {
            LogInfo(string.Format("CanRunDiagnostics={0}", canRunDiagnostics));
            LogInfo("PSDr Version=" + latestPsdrNTServiceVersion + ", RPCClient Version=4.0.0");
            LogInfo("OS Version " + osVersionString);

            return canRunDiagnostics;
        }

        private static void LaunchPsdrService()
        {
        }

        internal static bool IsPsdrServiceRunning()
        {
            bool psdrServiceRunning = false;
            // The stored status is replaced on each call, and a throw from UacUtil is not caught
            // here, unlike in the monitor check below.
            psdrServiceStatus = UacUtil.GetPsdrServiceStatus();
            if (PsdrServiceStatus.RunningInElevatedMode == psdrServiceStatus)
            {
                psdrServiceRunning = true;
            }
            return psdrServiceRunning;
        }

        internal static bool IsPsdrMonitorServiceRunning()
        {
            bool psdrMonitorServiceRunning = false;
            try
            {
                psdrServiceStatus = UacUtil.GetPsdrMonitorServiceStatus();
                if (PsdrServiceStatus.RunningInElevatedMode == psdrServiceStatus)
                {
                    psdrMonitorServiceRunning = true;
                }
            }
            catch (Exception e)
            {
                LogException(e);

            }
            return psdrMonitorServiceRunning;
        }

        internal static string GetVersion()
        {
            return libraryVersion;
        }

        /// <summary>
        /// Returns "" when UacUtil throws.
        /// </summary>
        internal static string GetNTServiceVersion()
        {
            string version = "";
            try
            {
                version = UacUtil.GetPsdrNTServiceVersion();
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return version;
        }

        internal static UacResponse GetUACResponse()
        {
            return uacResponse;
        }

        internal static Stopwatch StartTimer()
        {
            uacHandlingTime = 0;
            return Stopwatch.StartNew();
        }

        internal static string StopTimerAndGetTimeElapsed(Stopwatch watch)
        {
            watch.Stop();
            // Integer division truncates to whole seconds, so 2500 ms reports "2" and 999 ms
            // reports "0".
            string timeElapesedString = GetTimeElapsedString(watch.ElapsedMilliseconds / 1000);
            uacHandlingTime = 0;

            return timeElapesedString;
        }

        internal static bool IsPsdrUpgradeRequired()
        {
            bool psdrUpdateAvailable = false;

            try
            {
                // An empty or malformed service version makes the Version constructor throw, and
                // the catch then returns false. Service "5.3.100" against the constant "5.3.164"
                // compares as older and returns true.
                System.Version currentNTServiceVersion = new System.Version(GetNTServiceVersion());
                System.Version latestNTServiceVersion = new System.Version(latestPsdrNTServiceVersion);

                if (latestNTServiceVersion.CompareTo(currentNTServiceVersion) > 0)
                {
                    LogInfo(string.Format("PsdrServie is update is available (Running Version = {0}, latest Version = {1}).", currentNTServiceVersion, latestNTServiceVersion));
                    psdrUpdateAvailable = true;
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return psdrUpdateAvailable;
        }

        /// <summary>
        /// DeviceFamilyVersion is a decimal string of a 64-bit value that packs four 16-bit fields,
        /// major in the top bits. Version 10.0.19041.1 is stored as
        /// (10&lt;&lt;48)|(0&lt;&lt;32)|(19041&lt;&lt;16)|1, which gives major 10.
        /// </summary>
        private static ulong GetOSMajorVersion()
        {
            ulong sv = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
            ulong v1 = (sv & 0xFFFF000000000000L) >> 48;
            return v1;
        }

        private static ulong GetOSMinorVersion()
        {
            ulong sv = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
            ulong v2 = (sv & 0x0000FFFF00000000L) >> 32;
            return v2;
        }

        private static ulong GetOSBuildNumber()
        {
            ulong sv = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
            ulong v3 = (sv & 0x00000000FFFF0000L) >> 16;
            return v3;
        }

        private static ulong GetOSRevision()
        {
            ulong sv = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
            ulong v3 = sv & 0x000000000000FFFFL;
            return v3;
        }

        /// <summary>
        /// The four getters parse the version string separately, and any parse failure skips
        /// setting osVersionString, leaving it "".
        /// </summary>
        private static void DumpSystemDetails()
        {
            LogEntry();
            try
            {
                ulong major = GetOSMajorVersion();
                ulong minor = GetOSMinorVersion();
                ulong build = GetOSBuildNumber();
                ulong revision = GetOSRevision();

                osVersionString = string.Format("{0}.{1}.{2}.{3} ({4})", major, minor, build, revision, GetProcessorArchitecture());
                LogInfo("=======> Detected OS version " + osVersionString);
            }
            catch (Exception e)
            {
                LogException(e);
            }
            LogExit();
        }

        internal static string GetTimeElapsedString(long operationHandlingTime)
        {
            return operationHandlingTime.ToString();
        }

        /// <summary>
        /// Always returns true, so every caller's check that depends on it passes.
        /// </summary>
        internal static bool EnsurePsdrServiceIsRunningInElevatedMode()
        {
            return true;
        }

        private static string GetProcessorArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? "X64" : "X86";
        }
    }
}
