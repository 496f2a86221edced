/*
 * Starts the WPF application. The static constructor prepares the working directory, the debug
 * log, shared assembly loading and custom protocol handling before any instance member runs, and
 * it may end the process early. Application_Startup logs the parsed command line and rejects a
 * session id that already appears in another running copy's command line. Outside silent mode, a
 * machine-wide named mutex makes a second interactive copy raise the first copy's window and shut
 * itself down. Each handler catches its own exceptions and reports them only when debug logging is
 * on.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using ObvoFen.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.IO;
using IXVEVO.SupportFramework.Localization;
using System.Windows.Threading;

namespace ObvoFen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Constructor
        /// <summary>
        /// Runs once, before the App type is first used, so every step here happens ahead of
        /// Application_Startup; an exception skips the remaining steps and is only logged, so
        /// startup continues with whatever was already done.
        /// </summary>
        static App()
        {
            try
            {
                // Cuts the executable's full path at its last backslash to get its folder; a path
                // with no backslash makes LastIndexOf return -1 and Substring throw, which the
                // catch below absorbs.
                string appDir = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf(@"\"));
                Directory.SetCurrentDirectory(appDir);

                // Logging is initialised first so that every later step in this constructor can
                // report through DebugLog.
                DebugLog.Init("Printer Offline Check", false);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"============Begin {Assembly.GetExecutingAssembly().GetName().Name} v{CommonUtils.AppVersion}============", DebugLog.IndentType.None);
                }

                //This fixes a bug with the DORDALIO 9.x Plugin Manager, which won't properly load assemblies that already exist in its app directory.
                List<string> assembliesToStop = new List<string>();
                // These shared framework assemblies are passed to CommonAssemblyLoader only under
                // DORDALIO 9 or higher. HP.OCF.Common.dll is passed in every case.
                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    assembliesToStop.AddRange(new string[] { "HP.SupportFramework.dll", "HP.SupportFramework.Common.dll", "HP.SupportFramework.Localization.dll", "HP.SupportFramework.UI.dll" });
                }
                assembliesToStop.Add("HP.OCF.Common.dll");

                CommonAssemblyLoader.Initialize(assembliesToStop);

                // Log Init is invoked while the current directory is the parent of the app folder,
                // and appDir is restored right after, so later relative paths resolve against the
                // app folder again.
                Directory.SetCurrentDirectory("..");

                DynamicInvoke.Invoke("HP.OCF.Common.dll", "HP.OCF.Common.Utils.Log", "Init");

                Directory.SetCurrentDirectory(appDir);

                // Constructing the manager is enough to get its parse result; a parse error or a
                // register or unregister request ends the process with exit code 0 before any
                // window or startup event.
                CustomProtocolManager protocolManager = new CustomProtocolManager();
                if (protocolManager.ParsingError || protocolManager.RegisteringActionRequested() || protocolManager.UnregisteringActionRequested())
                {
                    Environment.Exit(0);
                }

                // Reached only when the process was not ended by the protocol check above.
                PSDRAssemblyLoader.Load();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in App(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        #endregion

        #region Win32 methods imports
        /// <summary>
        /// Win32 calls used by ShowCurrentWindow to raise another running copy's main window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);
        #endregion

        #region Methods

        /// <summary>
        /// Held in a static field for the whole process lifetime so the named mutex stays
        /// referenced while this copy runs; it is set only outside silent mode.
        /// </summary>
        private static Mutex singleInstanceMutex;
        /// <summary>
        /// Runs after the static constructor. The session id test comes first, so a duplicate
        /// session shuts down even in silent mode; only non-silent launches take part in the
        /// single-instance mutex.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("----------Parameter List-----------------", DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Launch Point = " + CommandLineParser.LaunchPoint, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Session ID = " + CommandLineParser.SessionId, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Silent Mode = " + CommandLineParser.IsSilentMode, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("State Data Enabled = " + CommandLineParser.IsStateDataEnabled, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Verbose Mode = " + CommandLineParser.IsVerboseMode, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Context = " + CommandLineParser.Context, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Source = " + CommandLineParser.Source, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("Serial Number = " + CommandLineParser.PrinterSerialNumber, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("-----------------------------------------", DebugLog.IndentType.None);
                }

                CommonUtils.SetCustomSecurityProtocol();

                // An empty or missing session id skips the uniqueness test entirely.
                if ((!string.IsNullOrEmpty(CommandLineParser.SessionId)) && (IsSessionIdUnique(CommandLineParser.SessionId) == false))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ERROR. SessionId is already being used.", DebugLog.IndentType.None);
                    }

                    // Returning right after Shutdown means no mutex is opened or created for a
                    // rejected launch.
                    Application.Current.Shutdown(0);

                    return;
                }

                if (CommandLineParser.IsSilentMode == false)
                {
                    bool mutexGranted;
                    MutexSecurity mutexSec = new MutexSecurity();
                    // Grants the Everyone group modify and synchronize rights, so processes
                    // running under other accounts can also open the mutex created here.
                    MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                    MutexRights.Modify | MutexRights.Synchronize,
                                    AccessControlType.Allow);

                    mutexSec.AddAccessRule(rule);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Mutex Security is " + ((mutexSec != null) ? "not " : string.Empty) + "null.", DebugLog.IndentType.None);
                    }
                    try
                    {
                        // The Global\\ prefix places the name in the machine-wide namespace, so
                        // copies in different sessions see the same mutex; if it opens, another
                        // copy already created it, and this launch is treated as the second one.
                        singleInstanceMutex = Mutex.OpenExisting("Global\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, MutexRights.FullControl);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Mutex OpenExisting() executed.", DebugLog.IndentType.None);
                        }
                        mutexGranted = false;
                    }
                    catch
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Mutex.OpenExisting() thrown exception. Creating new Mutex.", DebugLog.IndentType.None);
                        }
                        // Reached when opening failed; creating the mutex with initial ownership
                        // sets mutexGranted true only if this call actually created it, so a copy
                        // that loses a simultaneous start still counts as the second one.
                        singleInstanceMutex = new Mutex(true, "Global\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, out mutexGranted, mutexSec);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("New Mutex was " + ((singleInstanceMutex == null) ? "not " : string.Empty) + "created.", DebugLog.IndentType.None);
                        }
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("MutexOK = " + mutexGranted, DebugLog.IndentType.None);
                    }
                    if (mutexGranted == false)
                    {
                        // The existing copy's window is raised before this copy shuts down.
                        ShowCurrentWindow();

                        Application.Current.Shutdown(0);

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Application is already running. Closing second instance and restoring the current window.", DebugLog.IndentType.None);
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("This is the first Application instance.", DebugLog.IndentType.None);
                        }
                    }
                }
                else
                {
                    // Silent launches skip the mutex, so several silent copies can run together;
                    // here only the Translations singleton is fetched.
                    Translations trans = Translations.Instance;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Application_Startup(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // Pre-exit work is delegated to CommonUtils; the end-of-session marker is logged
                // in finally so that it appears even when that work throws.
                CommonUtils.onBeforeExitTasks();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Application_Exit: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            finally
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("============End session============", DebugLog.IndentType.None);
                }
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                StringBuilder exMsg = new StringBuilder();
                // GetBaseException walks to the innermost exception, so the message names the root
                // cause rather than a wrapping exception.
                Exception exception = e.Exception.GetBaseException();
                var exceptionType = exception.GetType();
                exMsg.Append("Exception Details: ");
                exMsg.Append(exceptionType.FullName);
                exMsg.Append(": ");
                exMsg.Append(exception.Message);

                // Queried through the framework at runtime; both null and false suppress the
                // dialog, so only an explicit true shows the details.
                bool? IsTestMode = CommonUtils.InvokeHPFrameworkCommon<bool?>("AppProperties.SupportAssistantCommon", "IsTestMode", null, null);
                if (IsTestMode.HasValue)
                {
                    if (IsTestMode == true)
                    {
                        MessageBox.Show(exMsg.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Application_DispatcherUnhandledException :" + Environment.NewLine + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Compares the session id against the command lines of the other processes that share this
        /// process's name. WMI is used because Process does not expose another process's command
        /// line.
        /// </summary>
        private bool IsSessionIdUnique(string currentSessionId)
        {
            bool IsUnique = true;

            try
            {
                // Each process id is appended to this prefix to form a WMI query for that single
                // process.
                string query = "SELECT CommandLine FROM Win32_Process WHERE ProcessId = ";
                Process currentProcess = Process.GetCurrentProcess();
                Process[] processList = Process.GetProcessesByName(currentProcess.ProcessName);

                //Get Command lines for each running process
                foreach (Process process in processList)
                {
                    // Skips this process so that its own command line is not compared.
                    if (currentProcess.Id != process.Id)
                    {
                        StringBuilder commandLineSB = new StringBuilder();
                        string commandLine;

                        using (ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(query + process.Id.ToString()))
                        {
                            foreach (ManagementObject mo in objSearcher.Get())
                            {
                                // Values from every returned row are joined with spaces; a null
                                // CommandLine adds nothing, which leaves the string empty and
                                // skips the comparison below.
                                commandLineSB.Append(mo["CommandLine"]);
                                commandLineSB.Append(" ");
                            }
                        }
                        commandLine = commandLineSB.ToString();

                        // A plain substring test: the id only has to appear somewhere in the other
                        // command line, not as a separate argument.
                        if (string.IsNullOrEmpty(commandLine) == false && commandLine.Contains(currentSessionId))
                        {
                            IsUnique = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a WMI error, counts as not unique, so the startup check
                // shuts this launch down.
                IsUnique = false;

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in IsSessionIdUnique() => " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return IsUnique;
        }

        /// <summary>
        /// Acts on every other running process with this process's name, not just one; each gets
        /// foreground activation and then ShowWindow with command 9.
        /// </summary>
        private void ShowCurrentWindow()
        {
            try
            {
                Process currentProcess = Process.GetCurrentProcess();
                Process[] processList = Process.GetProcessesByName(currentProcess.ProcessName);

                foreach (Process process in processList)
                {
                    if (currentProcess.Id != process.Id)
                    {
                        SetForegroundWindow(process.MainWindowHandle);
                        ShowWindow(process.MainWindowHandle, 9);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ShowCurrentWindow(): " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        #endregion
    }
}
