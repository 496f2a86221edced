/*
 * Starts the app: it reads the command-line arguments into SharedCommon, decides which window
 * opens or which exit code ends the process, and sets the exit code again when it closes.
 * OnStartup first requires the Administrator role and a supported argument count, then upgrades
 * per-user settings. Next it parses the arguments and handles the pending-validate run, which
 * never shows a window. It then checks for other running instances, loads shared assemblies,
 * styles and language, and sets StartupUri. OnExit relies on the _FirstInstance and IsRebootMode
 * values that OnStartup leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using IXVEVO.SSF.Controllers.Pit;
using IXVEVO.SupportFramework.Common.Utilities;
using static MitaLia.Enums;
using LogUtil = IXVEVO.SSF.Common.DebugLog;

namespace MitaLia
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public partial class App : Application
    {
        /// <summary>
        /// Stays First when the app starts in reboot or wwan mode, because the instance check runs
        /// only in the other modes. OnExit reads it to decide whether to save update results.
        /// </summary>
        SingleInstanceStatus _FirstInstance = SingleInstanceStatus.First;
        protected override void OnStartup(StartupEventArgs e)
        {
            // The handler is registered before anything else, so that failures during argument
            // parsing are logged and end with -994.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            using (WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // A user outside the built-in Administrators role ends here, before any settings
                // or arguments are touched.
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    Environment.Exit(-991);
                }
            }

            // The accepted argument counts are 1, 2 and 5 to 8. More than eight exits here; zero,
            // three or four exit in the final else below.
            if (e.Args.Count() > 8)
            {
                Environment.Exit(-992);
            }

            // Runs before argument parsing, so SharedCommon.IsUpgrade and the migrated settings
            // are ready for the rest of startup.
            UpgradeConfig();

            bool rebootMode = false;
            bool wwanMode = false;

            // A single argument selects a mode, matched case-insensitively. An unrecognised word
            // leaves all four flags false and falls through to a normal run.
            if (e.Args.Count() == 1)
            {
                SharedCommon.IsAppCancelled = (string.Compare(e.Args[0], "cancel", true) == 0);
                SharedCommon.Shutdown = (string.Compare(e.Args[0], "shutdown", true) == 0);
                rebootMode = (string.Compare(e.Args[0], "reboot", true) == 0);
                wwanMode = (string.Compare(e.Args[0], "wwan", true) == 0);
            }
            else if (e.Args.Count() == 2)
            {
                rebootMode = (string.Compare(e.Args[0], "reboot", true) == 0);
                wwanMode = (string.Compare(e.Args[0], "wwan", true) == 0);
                SharedCommon.Locale = e.Args[1];
            }
            else if (e.Args.Count() >= 5)
            {
                SharedCommon.Locale = e.Args[0];
                SharedCommon.SerialNumberToScan = e.Args[1];
                // Args[3] is read as a date and, when it parses, stored in local time. A value
                // that does not parse leaves NextCheck untouched.
                DateTime t1 = new DateTime();
                DateTime.TryParse(e.Args[2], out t1);
                DateTime t;
                if (DateTime.TryParse(e.Args[3], out t))
                {
                    SharedCommon.NextCheck = t.ToLocalTime();
                }
                if (e.Args.Count() > 4)
                {
                    SharedCommon.Client = e.Args[4];
                }
                if (e.Args.Count() > 5)
                {
                    SharedCommon.SessionID = e.Args[5];
                }
                if (e.Args.Count() > 6)
                {
                    if (e.Args.Count() > 7)
                    {
                        // Args[7] is parsed before Args[6] so that the ScanMode check below sees
                        // the chosen mode. Any letter other than w, b, ba, p or d exits with -992.
                        switch (e.Args[7].ToLower())
                        {
                            case "w":
                                SharedCommon.ScanMode = ScanType.Weekly;
                                break;
                            case "b":
                                SharedCommon.ScanMode = ScanType.Background;
                                break;
                            case "ba":
                                SharedCommon.ScanMode = ScanType.BackgroundAll;
                                break;
                            case "p":
                                SharedCommon.ScanMode = ScanType.PendingValidate;
                                break;
                            case "d":
                                SharedCommon.ScanMode = ScanType.DailyBackground;
                                break;
                            default:
                                Environment.Exit(-992);
                                break;
                        }
                    }

                    // Args[6] holds semicolon-separated fields. Indexes 3 to 11 are read without a
                    // check, so fewer than twelve fields throw, and a non-numeric value in a
                    // numeric field makes int.Parse throw. Either way the unhandled-exception
                    // handler ends the process.
                    string[] dataParts = e.Args[6].Split(';');
                    if (SharedCommon.ScanMode == ScanType.WindowsUpdate || !string.IsNullOrEmpty(dataParts[0]))
                    {
                        // Only the length is tested here. Any seven-character value is taken as
                        // the install level and written back to the registry copy.
                        if (!string.IsNullOrEmpty(dataParts[0]) && dataParts[0].ToCharArray().Length == 7)
                        {
                            SharedCommon.InstallLevel = dataParts[0];
                            SharedCommon.InstallLevelInReg = SharedCommon.InstallLevel;
                        }
                        else
                        {
                            string installLevelInReg = SharedCommon.InstallLevelInReg;
                            // A registry value that is not seven 0/1 digits is treated as a
                            // single-digit level and mapped. For example, "2" becomes "1000000",
                            // "0" becomes "0000000", and "3", an empty value or anything else
                            // becomes "1011111". The result is written back, so the next run
                            // passes the regex.
                            if (string.IsNullOrEmpty(installLevelInReg)
                                || (!Regex.IsMatch(installLevelInReg, @"^((0|1){7})$")))
                            {
                                switch (installLevelInReg)
                                {
                                    case "0":
                                        SharedCommon.InstallLevel = "0000000";
                                        break;
                                    case "1":
                                        SharedCommon.InstallLevel = "1000000";
                                        break;
                                    case "2":
                                        SharedCommon.InstallLevel = "1000000";
                                        break;
                                    case "3":
                                        SharedCommon.InstallLevel = "1011111";
                                        break;
                                    default:
                                        SharedCommon.InstallLevel = "1011111";
                                        break;
                                }

                                SharedCommon.InstallLevelInReg = SharedCommon.InstallLevel;
                            }
                            else
                            {
                                SharedCommon.InstallLevel = SharedCommon.InstallLevelInReg;
                            }
                        }

                        // An empty day or time field keeps both the current setting and its
                        // registry copy unchanged.
                        if (!string.IsNullOrEmpty(dataParts[1]))
                        {
                            SharedCommon.ScanDayofWeekSetting = int.Parse(dataParts[1]);
                            SharedCommon.FrequencyInReg = SharedCommon.ScanDayofWeekSetting;
                        }

                        if (!string.IsNullOrEmpty(dataParts[2]))
                        {
                            SharedCommon.ScanTimeSetting = int.Parse(dataParts[2]);
                            SharedCommon.RuntimeInReg = SharedCommon.ScanTimeSetting;
                        }
                    }

                    SharedCommon.OptinString = dataParts[3];
                    SharedCommon.ShowPopup = dataParts[4];
                    // Empty fields fall back to defaults: 0 for width and height, and -1 for X, Y
                    // and warranty status.
                    SharedCommon.WindowWidth = string.IsNullOrEmpty(dataParts[5]) ? 0 : int.Parse(dataParts[5]);
                    SharedCommon.WindowHeight = string.IsNullOrEmpty(dataParts[6]) ? 0 : int.Parse(dataParts[6]);
                    SharedCommon.WindowX = string.IsNullOrEmpty(dataParts[7]) ? -1 : int.Parse(dataParts[7]);
                    SharedCommon.WindowY = string.IsNullOrEmpty(dataParts[8]) ? -1 : int.Parse(dataParts[8]);
                    SharedCommon.WarrantyStatus = string.IsNullOrEmpty(dataParts[9]) ? -1 : int.Parse(dataParts[9]);
                    SharedCommon.SignIn = dataParts[10];
                    SharedCommon.TaskPostponeCount = string.IsNullOrEmpty(dataParts[11]) ? 0 : int.Parse(dataParts[11]);
                }
            }
            else
            {
                Environment.Exit(-992);
            }

            // A pending-validate run logs to its own preload log and always ends inside this
            // block. It exits with 1602 while a reboot is still outstanding, and otherwise exits
            // with 0 after saving and validating.
            if (SharedCommon.ScanMode == ScanType.PendingValidate)
            {
                LogUtil.Init("MitaLia_preload");
                if (LogUtil.IsDebug)
                {
                    foreach (string arg in e.Args)
                    {
                        LogUtil.LogDebugMessage(arg);
                    }
                }

                bool needReboot = MitaLia.Properties.Settings.Default.MSIReboot;
                // A stored MSIReboot flag is cleared once the system has restarted, so a stale
                // flag does not block validation forever.
                if (needReboot && DetectUtil.IsSystemRestarted())
                {
                    needReboot = false;
                    MitaLia.Properties.Settings.Default.MSIReboot = false;
                    MitaLia.Properties.Settings.Default.Save();
                }
                
                if (needReboot || MitaLia.Utils.WUUtils.NeedReboot())
                {
                    Environment.Exit(1602);
                }

                MitaLia.DORDALIO8Converter.DORDALIO9Saver.SaveToFile();

                new DetectUtil().ValidateCompletedUpdates();
                FileUtil.SaveUpdateResult();
                Environment.Exit(0);
            }

            if (!rebootMode && !wwanMode)
            {
                // Only runs outside reboot and wwan modes, so those popups open even while another
                // instance runs.
                _FirstInstance = SingleInstanceUtil.IsFirstInstance(this);
                // Don't leave multiple instances running, but allow background scan to be started once after each weekly.
                bool earlyExit = SharedCommon.IsAppCancelled || SharedCommon.Shutdown
                    || ((SharedCommon.ScanMode == ScanType.Weekly || SharedCommon.ScanMode == ScanType.DailyBackground) && (_FirstInstance == SingleInstanceStatus.More || _FirstInstance == SingleInstanceStatus.DifferentUsersMore))
                    || ((SharedCommon.ScanMode == ScanType.WindowsUpdate) && _FirstInstance == SingleInstanceStatus.More);
                // Cancel and shutdown always end here. Weekly and daily-background scans stop when
                // another instance runs, under this or another user. Windows Update scans stop
                // only when another instance runs under the same user.
                if (earlyExit)
                {
                    if (LogUtil.IsDebug)
                    {
                        foreach (string arg in e.Args)
                        {
                            LogUtil.LogDebugMessage(arg);
                        }
                    }

                    Environment.Exit(-995);
                }
            }

            if (LogUtil.IsDebug)
            {
                foreach (string arg in e.Args)
                {
                    LogUtil.LogDebugMessage(arg);
                }
            }

            List<string> sharedAssemblies = new List<string>(new []{
                "IXVEVO.SupportFramework.Localization.dll",
                "IXVEVO.SupportFramework.Common.dll"
            });
            // The flag is set before CommonAssemblyLoader.Initialize reads the two shared assembly
            // names.
            DORDALIOCommon.IsDORDALIO9OrHigher = true;
            CommonAssemblyLoader.Initialize(sharedAssemblies);

            // Japanese gets its own font theme. A theme name containing "hc" selects the
            // high-contrast colours for either locale and takes precedence over the Japanese
            // colours.
            string theme = SharedCommon.GetTheme();
            if (string.Compare(SharedCommon.Locale, "ja-JP", true) == 0)
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Styles/FontThemeJP.xaml", UriKind.Relative) });
                if(theme.Contains("hc"))
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Styles/ColorHC.xaml", UriKind.Relative) });
                else
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Styles/ColorJP.xaml", UriKind.Relative) });
            }
            else
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Styles/FontTheme.xaml", UriKind.Relative) });
                if (theme.Contains("hc"))
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Styles/ColorHC.xaml", UriKind.Relative) });
                else
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Styles/Color.xaml", UriKind.Relative) });
            }

            ResourceDictionary _CommonResource = new ResourceDictionary();
            _CommonResource.Source = new Uri("DataTemplate.xaml", UriKind.Relative);
            // Merged last, so under WPF's rule that later merged dictionaries win, its keys
            // override the same keys in the font and colour dictionaries.
            Application.Current.Resources.MergedDictionaries.Add(_CommonResource);

            // Enables TLS 1.0, 1.1 and 1.2 for the System.Net connections the process makes after
            // this point.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            try
            {
                // The language is set through reflection on a static UILanguage property. A
                // missing type or property, or a failed set, is swallowed, and the UI keeps its
                // previous language.
                PropertyInfo _Info = Assembly.Load("IXVEVO.SupportFramework.Localization").GetType("IXVEVO.SupportFramework.Localization.Translations").GetProperty("UILanguage", BindingFlags.Static | BindingFlags.Public);
                if (_Info != null)
                {
                    _Info.SetValue(null, SharedCommon.Locale);
                }
            }
            catch { }
            if (rebootMode)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("Reboot command: Open reboot popup.");
                }

                // The comparison is case-sensitive, so "True" suppresses the popup. With a single
                // "reboot" argument ShowPopup is never set, so it is empty and the popup is shown.
                if (string.Compare(SharedCommon.ShowPopup, "true") == 0 || string.IsNullOrEmpty(SharedCommon.ShowPopup))
                {
                    // When a full-screen app is running, no popup appears. An existing reboot task
                    // is pushed back one hour, or a new one is created, and the process exits with
                    // 0.
                    if (!InstallHelper.CheckFullScreen())
                    {
                        SharedCommon.IsRebootMode = true;
                        if (string.Compare(SharedCommon.Locale, "en-US", true) == 0)
                        {
                            this.StartupUri = new System.Uri("SPReboot.xaml", System.UriKind.Relative);
                        }
                        else
                        {
                            this.StartupUri = new System.Uri("Reboot.xaml", System.UriKind.Relative);
                        }
                    }
                    else
                    {
                        if (ScheduledTaskUtil.DoesDORDALIOTaskExist(SharedCommon.REBOOT_TASK_NAME))
                        {
                            ScheduledTaskUtil.PostponeTask(SharedCommon.REBOOT_TASK_NAME, new TimeSpan(1, 0, 0));
                        }
                        else
                        {
                            ScheduledTaskUtil.CreateRebootTask(1);
                        }
                        Environment.Exit(0);
                    }
                }
                else
                {
                    Environment.Exit(0);
                }
            }
            else if (wwanMode)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("Reboot command: Open cellular popup.");
                }

                this.StartupUri = new System.Uri("CellularData.xaml", System.UriKind.Relative);
            }
            else if (_FirstInstance == SingleInstanceStatus.DifferentUsersMore && SharedCommon.ScanMode == ScanType.WindowsUpdate)
            {
                this.StartupUri = new System.Uri("DialogWindow.xaml", System.UriKind.Relative);
            }
            else
            {
                string curUserSID = SharedCommon.CurrentUserSID;
                // The pending list and the MSIReboot flag decide the reboot checks below. After a
                // restart the flag is cleared and completed updates are validated, so needReboot
                // is false from here on.
                List<Update> pendUpdates = FileUtil.LoadPendingUpdates(string.Empty);

                bool needReboot = MitaLia.Properties.Settings.Default.MSIReboot;
                if (needReboot || (pendUpdates.Count > 0))
                {
                    if (DetectUtil.IsSystemRestarted())
                    {
                        needReboot = false;
                        MitaLia.Properties.Settings.Default.MSIReboot = false;
                        MitaLia.Properties.Settings.Default.Save();
                        new DetectUtil().ValidateCompletedUpdates();
                    }
                }

                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage(string.Format("MSIRebootFlag: {0}", needReboot));
                }

                // Background modes never show the reboot popup. They exit with 1602 when a reboot
                // is needed, and otherwise open the main window with the default level "1011111"
                // if none was given.
                if (SharedCommon.ScanMode == ScanType.Background ||
                    SharedCommon.ScanMode == ScanType.BackgroundAll ||
                    SharedCommon.ScanMode == ScanType.DailyBackground)
                {
                    if (string.IsNullOrEmpty(SharedCommon.InstallLevel))
                    {
                        SharedCommon.InstallLevel = "1011111";
                    }

                    if (LogUtil.IsDebug)
                    {
                        LogUtil.LogDebugMessage(string.Format("windowsUpdateReboot: {0}", MitaLia.Utils.WUUtils.NeedReboot()));
                    }


                    if (needReboot || MitaLia.Utils.WUUtils.NeedReboot())
                    {
                        Environment.Exit(1602);
                    }

                    this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);

                }
                else
                {
                    List<Update> pendings = pendUpdates.FindAll(o => o.IsPending);
                    // hasPendingUpdates is true only while pending entries exist and the system
                    // has not restarted since.
                    bool hasPendingUpdates = SharedCommon.ScanMode != ScanType.PendingValidate && pendings != null && pendings.Count > 0 && !DetectUtil.IsSystemRestarted();

                    if (LogUtil.IsDebug)
                    {
                        LogUtil.LogDebugMessage(string.Format("hasPendingUpdates: {0}", hasPendingUpdates));
                    }

                    if (LogUtil.IsDebug)
                    {
                        LogUtil.LogDebugMessage(string.Format("windowsUpdateReboot: {0}", MitaLia.Utils.WUUtils.NeedReboot()));
                    }

                    if (hasPendingUpdates || needReboot || MitaLia.Utils.WUUtils.NeedReboot())
                    {
                        if (string.IsNullOrEmpty(SharedCommon.InstallLevel))
                        {
                            SharedCommon.InstallLevel = "1011111";
                        }

                        if (LogUtil.IsDebug)
                        {
                            LogUtil.LogDebugMessage("Reboot required");
                        }

                        // Set before the branches so that OnExit returns 1, or 1618 when MSIReboot
                        // is still set, if the app ends through a normal shutdown.
                        SharedCommon.IsRebootMode = true;

                        if (SharedCommon.ScanMode == ScanType.Weekly)
                        {
                            if (LogUtil.IsDebug)
                            {
                                LogUtil.LogDebugMessage("Weekly scan: end process.");
                            }

                            if (needReboot)
                            {
                                // 1618 due to Another install in progress, try again later
                                Environment.Exit(1618);
                            }
                            else if (hasPendingUpdates)
                            {
                                // Reached only when needReboot is false, which means the MSIReboot
                                // setting is false too. OnExit therefore sets exit code 1.
                                Application.Current.Shutdown();
                            }
                            else
                            {
                                //1602 due to Windows Update Install Requires Reboot, Reboot Now
                                Environment.Exit(1602);
                            }
                        }
                        else
                        {
                            if (LogUtil.IsDebug)
                            {
                                LogUtil.LogDebugMessage("Open reboot popup.");
                            }

                            this.StartupUri = new System.Uri("Reboot.xaml", System.UriKind.Relative);
                        }
                    }
                    else
                    {
                        bool isOptin = false;
                        bool initLevel = (string.IsNullOrEmpty(SharedCommon.InstallLevel));

                        if (!string.IsNullOrEmpty(SharedCommon.InstallLevel))
                        {
                            // Only the first character of the install level is read as the opt-in
                            // flag: '0' means not opted in.
                            isOptin = (SharedCommon.InstallLevel.ToCharArray()[0] == '0') ? false : true;
                        }

                        if (!isOptin && SharedCommon.ScanMode == ScanType.Weekly)
                        {
                            // A LastOptinShow that was never saved becomes DateTime.MinValue, so
                            // the options window always opens the first time. After that it opens
                            // every three months, or whenever no install level was given. For
                            // example, last shown on 1 March, it shows again on or after 1 June.
                            DateTime lastShow = MitaLia.Properties.Settings.Default.LastOptinShow ?? DateTime.MinValue;
                            if (DateTime.Now >= lastShow.AddMonths(3) || initLevel)
                            {
                                this.StartupUri = new System.Uri("UpdateOptions.xaml", System.UriKind.Relative);
                                MitaLia.Properties.Settings.Default.LastOptinShow = new DateTime?(DateTime.Now);
                                MitaLia.Properties.Settings.Default.Save();
                            }
                            else
                            {
                                Environment.Exit(0);
                            }
                        }
                        else
                        {
                            // An opted-in run, or any non-weekly run, opens the main window with
                            // level "1000000" when no level was passed.
                            if (string.IsNullOrEmpty(SharedCommon.InstallLevel))
                            {
                                SharedCommon.InstallLevel = "1000000";
                            }

                            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
                        }
                    }
                }
            }

            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("End OnStartup");
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Outside reboot mode, results are saved only by a first instance or by a
            // background-type scan. A cancelled run returns -1 and clears the cancel flag.
            if (!SharedCommon.IsRebootMode)
            {
                if (_FirstInstance == SingleInstanceStatus.First || SharedCommon.ScanMode == ScanType.Background || SharedCommon.ScanMode == ScanType.BackgroundAll || SharedCommon.ScanMode == ScanType.DailyBackground)
                {
                    FileUtil.SaveUpdateResult();
                }
                if (SharedCommon.IsAppCancelled)
                {
                    SharedCommon.IsAppCancelled = false;
                    e.ApplicationExitCode = -1;
                }
            }
            else
            {
                // Reboot mode returns 1, or 1618 when the MSIReboot setting is still set at exit.
                e.ApplicationExitCode = 1;

                if (MitaLia.Properties.Settings.Default.MSIReboot)
                {
                    e.ApplicationExitCode = 1618;
                }
            }

            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("==============MitaLia exit=================");
            }

            base.OnExit(e);
        }

        private void UpgradeConfig()
        {
            // An empty LastRun means this version's settings are new. If the previous version's
            // settings had LastRun, they are copied forward and IsUpgrade is set.
            if (MitaLia.Properties.Settings.Default.LastRun == null)
            {
                if (MitaLia.Properties.Settings.Default.GetPreviousVersion("LastRun") != null)
                {
                    SharedCommon.IsUpgrade = true;
                    MitaLia.Properties.Settings.Default.Upgrade();

                    string path = ConfigurationManager.OpenExeConfiguration
                        (ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                    string dir = Path.GetFullPath(Path.Combine(path, "..\\..\\"));

                    Version version = Assembly.GetExecutingAssembly().GetName().Version;

                    foreach (string item in Directory.EnumerateDirectories(dir))
                    {
                        try
                        {
                            // Folders with a lower version than the running assembly are deleted.
                            // A name that is not a version string, or a delete that fails, throws
                            // and is skipped.
                            if (new Version(Path.GetFileName(item)) < version)
                            {
                                Directory.Delete(item, true);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A non-Exception object becomes null here. The process then exits with -994 whether
            // or not logging ran.
            LogException(e.ExceptionObject as Exception);
            Environment.Exit(-994);
        }

        /// <summary>
        /// Writes to the log only in debug mode. It logs the message and stack trace, adds the
        /// HResult for SEH exceptions, then recurses into each inner exception down the chain.
        /// </summary>
        private void LogException(Exception e)
        {
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage(e.Message);
                LogUtil.LogDebugMessage(e.StackTrace);

                var ex = e as System.Runtime.InteropServices.SEHException;
                if (ex != null)
                {
                    LogUtil.LogDebugMessage(ex.HResult.ToString() + ex.ToString());
                }

                if (e.InnerException != null)
                {
                    LogException(e.InnerException);
                }
            }
        }
    }
}
