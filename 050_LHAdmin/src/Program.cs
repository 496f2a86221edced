/*
 * Entry point of a command-line tool that checks its switches, makes sure only one copy runs
 * machine-wide, and then runs one silent-mode, install, uninstall or option-setting task. Main
 * starts the debug log, joins the arguments into one string for logging and status reporting, then
 * takes a global named mutex. Only the process that creates the mutex goes on to validate
 * arguments and act. Every outcome, including bad arguments or another running instance, is
 * recorded through StatusManager rather than through an exit code. Exceptions are logged and
 * reported through a logging library loaded by reflection, after which a service interface may be
 * closed.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using LHAdmin.AppStatus;
using LHAdmin.SilentTasks;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using Microsoft.Win32;
using System.Text;
using System.Windows.Forms;

namespace LHAdmin
{
    class Program
    {
        /// <summary>
        /// Kept in a static field so the mutex handle stays referenced for the whole run, and other
        /// instances can find it by name while it is held.
        /// </summary>
        private static Mutex singleInstanceMutex;

        static void Main(string[] args)
        {
            // Flags are filled by the argument loop below and read only after validation has
            // passed.
            bool badParameters = false;
            bool activateSilent = false;
            bool deactivateSilent = false;
            bool installDORDALIO = false;
            bool uninstallDORDALIO = false;
            // Set only when an -o= switch is the sole argument, meaning just the install option is
            // to be stored.
            bool setDORDALIOInstallAnalysisInstallOptions = false;

            // Holds "1", "2" or "3" once an -o= switch parses; stays empty otherwise and is
            // defaulted to "1" before dispatch.
            string installSetting = string.Empty;
            string parameters = string.Empty;

            try
            {
                try
                {
                    // Must run first because every later step, including argument checks and
                    // exception handling, writes through DebugLog.
                    DebugLog.Init("Software\\" + SharedCommon.Set64BitPath() + "Velvito-Calmelix\\DORDALIOTest\\" + Application.ProductName, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + Application.CompanyName + @"\" + Application.ProductName + @"\logs", Application.ProductName, false);
                    if (args.Length > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        // Joins the arguments with single spaces and appends the last one
                        // separately so no trailing space is left, e.g. {"/a", "/o=2"} becomes "/a
                        // /o=2".
                        for (int i = 0; i < args.Length - 1; i++)
                        {
                            sb.Append(args[i] + " ");
                        }
                        sb.Append(args[args.Length - 1]);
                        parameters = sb.ToString();
                    }

                    if (string.IsNullOrEmpty(parameters))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("The Command Parameter is Empty", DebugLog.IndentType.None);
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("The Command Parameter is: " + parameters, DebugLog.IndentType.None);
                        }
                    }

                    bool lhAdminMutexCreated = false;
                    // Grants the world SID modify and synchronize rights, so processes under other
                    // accounts can open the Global mutex; these rights apply only when this
                    // process creates it.
                    MutexSecurity mutexSecurity = new MutexSecurity();
                    mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Modify|MutexRights.Synchronize, AccessControlType.Allow));
                    try
                    {
                        // If the mutex already exists, the flag stays false and this run only
                        // reports that another instance is active. OpenExisting throws when no
                        // mutex has that name, which sends control to the catch that creates it.
                        singleInstanceMutex = Mutex.OpenExisting("Global\\" + Assembly.GetExecutingAssembly().GetName().Name, MutexRights.FullControl);
                        lhAdminMutexCreated = false;
                    }
                    catch (Exception)
                    {
                        // Requests initial ownership; createdNew is false if another process
                        // created the same name between the two calls, so that run is also treated
                        // as a duplicate.
                        singleInstanceMutex = new Mutex(true, "Global\\" + Assembly.GetExecutingAssembly().GetName().Name, out lhAdminMutexCreated, mutexSecurity);
                    }

                    if (lhAdminMutexCreated)
                    {
                        if (args.Length > 0)
                        {
                            for (int i = 0; i < args.Length; i++)
                            {
                                // Switches are compared in lower case and accept either a "/" or a
                                // "-" prefix; any unrecognised argument marks the whole call as
                                // bad.
                                if (args[i].ToLower() == "/a" || args[i].ToLower() == "-a")
                                {
                                    activateSilent = true;
                                }
                                else if (args[i].ToLower() == "/d" || args[i].ToLower() == "-d")
                                {
                                    deactivateSilent = true;
                                }
                                else if (args[i].ToLower() == "/i" || args[i].ToLower() == "-i")
                                {
                                    installDORDALIO = true;
                                }
                                else if (args[i].ToLower() == "/u" || args[i].ToLower() == "-u")
                                {
                                    uninstallDORDALIO = true;
                                }
                                else if (args[i].ToLower().StartsWith("-o=") || args[i].ToLower().StartsWith("/o="))
                                {
                                    // Length 4 allows exactly one character after "=", e.g. "/o=2"
                                    // gives "2", while "/o=12" or "/o=" are rejected.
                                    if (args[i].Length == 4)
                                    {
                                        string tempInstallSetting = args[i].Substring(3);
                                        if (tempInstallSetting == "1" || tempInstallSetting == "2" || tempInstallSetting == "3")
                                        {
                                            installSetting = tempInstallSetting;
                                            // A lone -o= switch means only the option is stored.
                                            // When paired with an action switch, it only supplies
                                            // that action's setting.
                                            if (args.Length == 1)
                                            {
                                                setDORDALIOInstallAnalysisInstallOptions = true;
                                            }
                                        }
                                        else
                                        {
                                            badParameters = true;
                                        }
                                    }
                                    else
                                    {
                                        badParameters = true;
                                    }
                                }
                                else
                                {
                                    badParameters = true;
                                }
                            }

                            // With two arguments, one must be -a, -d or -i and an -o= value must
                            // be present, so "/i /o=3" passes while "/u /o=1" and "/a /d" fail.
                            // More than two arguments always fail.
                            if (!badParameters)
                            {
                                if (args.Length > 2)
                                {
                                    badParameters = true;
                                }
                                else if (args.Length == 2)
                                {
                                    if (!activateSilent && !deactivateSilent && !installDORDALIO)
                                    {
                                        badParameters = true;
                                    }
                                    else if (string.IsNullOrEmpty(installSetting))
                                    {
                                        badParameters = true;
                                    }
                                }
                            }

                            // The raw parameter string is recorded before the validity verdict, so
                            // the status shows what was passed even for a rejected call.
                            StatusManager.SetActionParameters(parameters);

                            if (badParameters)
                            {
                                DebugLog.LogDebugMessage("parameter invalid: " + parameters.ToString(), DebugLog.IndentType.None);
                                StatusManager.SetApplicationStatus(StatusCodeEnum.InvalidParameter, DetailCodeEnum.ParameterNotSupported);
                                return;
                            }
                        }
                        else
                        {
                            StatusManager.SetActionParameters(string.Empty);
                            StatusManager.SetApplicationStatus(StatusCodeEnum.InvalidParameter, DetailCodeEnum.NoParameters);
                            DebugLog.LogDebugMessage("calling LHAdmin.exe without any parameters", DebugLog.IndentType.None);
                            // Returning here, or on bad parameters above, also skips the
                            // service-close step that follows the inner catch.
                            return;
                        }

                        // While this check is true, no task runs and only the NotApplicable status
                        // is written.
                        if (SharedCommon.IsHPSAorUpdaterRunning)
                        {
                            StatusManager.SetApplicationStatus(StatusCodeEnum.NotApplicable, DetailCodeEnum.HPSFOrUpdaterRunning);
                            DebugLog.LogDebugMessage("HPSF or HPSFUpdater is currently running, exiting", DebugLog.IndentType.None);
                        }
                        else
                        {
                            // An action given without -o=, e.g. a lone "/a", uses setting "1".
                            if (string.IsNullOrEmpty(installSetting))
                            {
                                installSetting = "1";
                            }

                            // Validation leaves at most one action flag set, so only one branch of
                            // this chain can run.
                            if (activateSilent)
                            {
                                SilentModeTasks.ActivateSilentMode(installSetting);
                            }
                            else if (deactivateSilent)
                            {
                                SilentModeTasks.DeactivateSilentMode(installSetting);
                            }
                            else if (installDORDALIO)
                            {
                                // Silent mode is activated only when the install step reports
                                // success.
                                if (SilentModeTasks.InstallLatestSilentDORDALIO(installSetting))
                                {
                                    SilentModeTasks.ActivateSilentMode(installSetting);
                                }
                            }
                            else if (uninstallDORDALIO)
                            {
                                SilentModeTasks.UninstallDORDALIO();
                            }
                            else if (setDORDALIOInstallAnalysisInstallOptions)
                            {
                                setDORDALIOInstallAnalysisProperties(installSetting);
                            }
                        }
                    }
                    else
                    {
                        // Reached when the mutex already existed, so this run records the
                        // parameters and the already-running status and does nothing else.
                        DebugLog.LogDebugMessage("LHAdmin is already running", DebugLog.IndentType.None);
                        StatusManager.SetActionParameters(parameters);
                        StatusManager.SetApplicationStatus(StatusCodeEnum.NotApplicable, DetailCodeEnum.LHAdminAlreadyRunning);
                    }
                }
                catch (Exception exception)
                {
                    // After local logging, the exception is reported by reflection. Two enum
                    // values are resolved by name, an exception object is built from them plus the
                    // caught exception, and ReportExceptionData is called on that instance.
                    SharedCommon.LogExceptionDetails("Main", exception);
                    object obj0 = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Logging.dll", "IXVEVO.SupportFramework.Logging.HPSFException+SeverityLevel", null, "Severe", null, true, false);
                    object obj1 = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Logging.dll", "IXVEVO.SupportFramework.Logging.HPSFException+ExceptionType", null, "Error", null, true, false);

                    object obj2 = DynamicInvoke.Invoke("IXVEVO.SupportFramework.Logging.dll", "IXVEVO.SupportFramework.Logging.HPSFException", "IXVEVO.SupportFramework.Logging.HPSFException", new object[] { obj0, obj1, exception }, null, true, false);
                    DynamicInvoke.Invoke("IXVEVO.SupportFramework.Logging.dll", "IXVEVO.SupportFramework.Logging.HPSFException", "ReportExceptionData", null, obj2, true, false);
                }

                //If DORDALIO installed, call Platform API to close ServiceProcess
                if (SharedCommon.IsDORDALIO8OrHigher)
                {
                    // Any failure while closing the service instance is ignored so Main still ends
                    // quietly.
                    try
                    {
                        DynamicInvoke.Invoke("IXVEVO.SupportFramework.ServiceManager", "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface", "Close", null, SharedCommon.ServiceInstance, true, false);
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports NotApplicable when the product is absent. Otherwise it stores the install
        /// option, then sets the analysis task, and only then writes Success. An exception is
        /// logged but leaves the status unchanged.
        /// </summary>
        private static void setDORDALIOInstallAnalysisProperties(string installSettingOption)
        {
            try
            {
                if (!SharedCommon.IsDORDALIOInstalled)
                {
                    StatusManager.SetApplicationStatus(StatusCodeEnum.NotApplicable, DetailCodeEnum.DORDALIONotInstalled);
                }
                else
                {
                    DebugLog.LogDebugMessage("Setting the install option for DORDALIO", DebugLog.IndentType.None);
                    SharedCommon.SetSilentDORDALIOSoftpaqInstallOption(installSettingOption);

                    DebugLog.LogDebugMessage("Setting the DORDALIO health analysis task properties", DebugLog.IndentType.None);
                    SharedCommon.SetAnalysisTask();
                    StatusManager.SetApplicationStatus(StatusCodeEnum.Success, DetailCodeEnum.NotSetForSuccess);

                }
            }
            catch (Exception exception)
            {
                SharedCommon.LogExceptionDetails("setDORDALIOInstallAnalysisProperties", exception);
            }
        }
    }
}
