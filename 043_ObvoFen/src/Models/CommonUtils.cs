/*
 * Central static helper that holds shared state for the UI: the current page instances, the main
 * view model, the cancellation sources and the current printer device. It creates pages on request
 * and routes calls into external framework assemblies through DynamicInvoke, moving the working
 * directory while each call runs. Other code must assign fields such as MainVMInstance,
 * ReportingAgent and PrinterOfflineCheckObj before calling the helpers that read them.
 * onBeforeExitTasks cancels pending work, records tracking values, sends the report and stamps the
 * registry, in that order. The remaining helpers launch custom-protocol URIs, choose a printer
 * image with a web fallback, open support contact and set process-wide TLS options.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Localization;
using IXVEVO.SupportFramework.UI.Controls;
using ObvoFen.ViewModels;
using ObvoFen.Views.Controls;
using ObvoFen.Views.Overlays;
using ObvoFen.Views.UserControls;
using Microsoft.Win32;

namespace ObvoFen.Models
{
    /// <summary>
    /// All members are static, so every field here is process-wide and shared by all windows and
    /// threads. Each page field holds only the most recent instance made by its matching Get
    /// method.
    /// </summary>
    static class CommonUtils
    {
        //Constants and Variables--------------------------------------------------------------------
        internal static string AppName = "ObvoFen";
        /// <summary>
        /// Four-part assembly version string, read once when the type initializes.
        /// </summary>
        internal static string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        internal const string UrlProtocol = "obvofen";
        /// <summary>
        /// Directory of the running assembly, taken as everything before the last backslash of its
        /// full path; for example, X:\Dir\App.exe gives X:\Dir. A path with no backslash makes
        /// Substring throw, and type initialization then fails.
        /// </summary>
        internal static string AppPath = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));
        /// <summary>
        /// Must be assigned before SendReportData or TrackPrinterData run; while it is null, those
        /// methods throw inside their try blocks and only log.
        /// </summary>
        internal static DataReporting ReportingAgent = null;
        /// <summary>
        /// Read by TrackPrinterData; while it is null, every last-detected value is reported as
        /// NotDetected.
        /// </summary>
        internal static PrinterOfflineDiag PrinterOfflineCheckObj = null;
        internal static ObvoFen.Views.Controls.MatchSerialNumberPage MatchSerialNumberPage = null;
        internal static ObvoFen.Views.Controls.DiscoveringPrintersPage DiscoveringPrintersPage = null;
        internal static ObvoFen.Views.Controls.DiagnosticRunning DiagnosticRunningPage = null;
        internal static ObvoFen.Views.Controls.PrinterOfflineInfo PrinterOfflineInfoPage = null;
        internal static SelectPrinterPage SelectPrinterPage = null;
        internal static DiscoverPrinterError DiscoverPrinterErrorPage = null;
        internal static InstallingPrinterPage InstallingPrinterPage = null;
        internal static InstallPrinterFailed InstallPrinterFailed = null;
        /// <summary>
        /// GetMatchSerialNumberPage dereferences this outside any try, so it must be set before
        /// that page is requested.
        /// </summary>
        internal static MainWindowVM MainVMInstance = null;
        /// <summary>
        /// Created by the static constructor and cancelled by onBeforeExitTasks. CancellationToken
        /// is a copy of this source's token taken at that time, so replacing the source without
        /// refreshing the token leaves holders of the old token unaffected.
        /// </summary>
        internal static CancellationTokenSource CancellationTokenSource = null;
        internal static CancellationToken CancellationToken;
        /// <summary>
        /// Not created here; until other code assigns it, the matching token field keeps its
        /// default value, which is never cancelled.
        /// </summary>
        internal static CancellationTokenSource BackgroundWindowsUpdateStatusCancellationTokenSource = null;
        internal static CancellationToken BackgroundWindowsUpdateStatusCancellationToken;
        internal static PrinterDeviceHandler PrinterDeviceHandler = null;
        internal static ObvoFen.Views.Overlays.WindowsFormsHostOverlay WindowsFormsHostOverlay = null;
        /// <summary>
        /// Device whose serial number and image fields the contact and image helpers read;
        /// GetPrinterImage may replace it after a web lookup.
        /// </summary>
        internal static PrinterDevice CurrentPrinterDevice { get; set; }

        /// <summary>
        /// Cache for CurrentLocale. A null result from the framework call is not stored as a
        /// success, so each read retries the lookup until it returns a value.
        /// </summary>
        private static string _currentLocale = null;
        internal static string CurrentLocale
        {
            get
            {
                if (_currentLocale == null)
                    _currentLocale = InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "UILanguage");

                return _currentLocale;
            }
        }

        /// <summary>
        /// Allow-lists checked by LaunchCustomProtocol. The first tuple's Item1 must be in
        /// commandWhiteList and its Item2 in subCommandWhiteList, and every later tuple's Item1
        /// must be in parameterWhiteList. List.Contains makes each match exact and case-sensitive.
        /// </summary>
        private static List<string> commandWhiteList = new List<string>() { "HPSupportAssistant" };
        private static List<string> subCommandWhiteList = new List<string>() { "Updates", "Analyze", "GetAssist", "diags" };
        private static List<string> parameterWhiteList = new List<string>() { "Device", "LaunchPoint" };
        /// <summary>
        /// Separators used to compose the launch URI; protocolSeparator joins to "://".
        /// </summary>
        private static string protocolSeparator = ':'.ToString() + '/'.ToString() + '/'.ToString();
        private static string parameterSeparator = '?'.ToString();
        private static string keyValueParSeparator = '&'.ToString();
        private static string keyValueParEquals = '='.ToString();

        //Methods------------------------------------------------------------------------------------
        static CommonUtils()
        {
            // Only the main source is made here, so its token can be used as soon as any member of
            // the class is first touched.
            CancellationTokenSource = new CancellationTokenSource();
            CancellationToken = CancellationTokenSource.Token;
        }
        /// <summary>
        /// Win32 call that ContactHPSupport uses to bring another process's main window to the
        /// foreground; it is called with true as the second argument.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        //Get user control

        internal static MatchSerialNumberPage GetMatchSerialNumberPage()
        {
            // Set before the page is built. It throws if MainVMInstance has not been assigned, and
            // nothing here catches that exception.
            MainVMInstance.FeedbackContext = 1;

            // Each Get method builds a fresh control and overwrites the stored field, so earlier
            // instances can no longer be reached through this class.
            MatchSerialNumberPage = new MatchSerialNumberPage();
            return MatchSerialNumberPage;
        }

        internal static DiscoverPrinterError GetDiscoverPrinterErrorPage()
        {
            DiscoverPrinterErrorPage = new DiscoverPrinterError();
            return DiscoverPrinterErrorPage;
        }

        internal static SelectPrinterPage GetSelectPrinterPage()
        {
            SelectPrinterPage = new SelectPrinterPage();
            return SelectPrinterPage;
        }

        internal static DiscoveringPrintersPage GetDiscoveringPrintersPage()
        {
            DiscoveringPrintersPage = new DiscoveringPrintersPage();
            return DiscoveringPrintersPage;
        }

        internal static InstallingPrinterPage GetInstallingPrinterPage()
        {
            InstallingPrinterPage = new InstallingPrinterPage();
            return InstallingPrinterPage;
        }

        internal static InstallPrinterFailed GetInstallPrinterFailed()
        {
            InstallPrinterFailed = new InstallPrinterFailed();
            return InstallPrinterFailed;
        }

        internal static Views.Controls.DiagnosticRunning GetDiagnosticRunningPage()
        {
            DiagnosticRunningPage = new Views.Controls.DiagnosticRunning();
            return DiagnosticRunningPage;
        }

        internal static Views.Controls.PrinterOfflineInfo GetPrinterOfflineInfoPage()
        {
            PrinterOfflineInfoPage = new Views.Controls.PrinterOfflineInfo();
            return PrinterOfflineInfoPage;
        }

        internal static string GetTranslationFor(string translationKey)
        {
            // Looks the key up in the shared Translations singleton; what comes back for an
            // unknown key depends on that class.
            return Translations.Instance.GetTranslationFromKey(translationKey);
        }

        /// <summary>
        /// Element 0 carries the command and the sub command; elements 1 onward are parameter name
        /// and value pairs. Only the names are checked, and values are copied into the URI as
        /// given. An empty array throws on element 0, which the catch logs, so nothing starts.
        /// </summary>
        internal static void LaunchCustomProtocol(Tuple<string, string>[] customProtocolParameters)
        {
            try
            {
                // One disallowed command or sub command rejects the whole request; nothing is
                // dropped and retried.
                if (!commandWhiteList.Contains(customProtocolParameters[0].Item1) ||
                    !subCommandWhiteList.Contains(customProtocolParameters[0].Item2))
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Invalid custom protocol command or sub command.", DebugLog.IndentType.None);

                    return;
                }

                // A single unknown parameter name aborts the launch, even when the other names are
                // valid.
                for (int i = 1; i < customProtocolParameters.Length; i++)
                {
                    if (!parameterWhiteList.Contains(customProtocolParameters[i].Item1))
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("Invalid custom protocol parameter.", DebugLog.IndentType.None);

                        return;
                    }
                }

                // Build the launching uri string.
                // Example: HPSupportAssistant://Updates?Device={0}&LaunchPoint=25
                string launchingUri = customProtocolParameters[0].Item1 + protocolSeparator +
                                      customProtocolParameters[0].Item2 + parameterSeparator;

                // Trace: an allowed command with sub command Analyze, plus ("Device","X1") and
                // ("LaunchPoint","7"), gives the command followed by
                // ://Analyze?Device=X1&LaunchPoint=7. With only the first tuple, the URI ends with
                // a bare question mark.
                for (int i = 1; i < customProtocolParameters.Length; i++)
                {
                    launchingUri = launchingUri + customProtocolParameters[i].Item1 + keyValueParEquals + customProtocolParameters[i].Item2;
                    // The ampersand goes only between pairs, never after the last one.
                    if (i + 1 < customProtocolParameters.Length)
                        launchingUri = launchingUri + keyValueParSeparator;
                }

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage(String.Format("Running LaunchCustomProtocol({0});", launchingUri), DebugLog.IndentType.None);

                // Any failure to start the composed URI is caught below and only logged, so
                // callers get no signal that the launch did not happen.
                Process.Start(launchingUri);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in LaunchCustomProtocol(): " + Ex.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Lets a nested control pass wheel scrolling to its closest enclosing ScrollViewerLight,
        /// so the inner control does not swallow the wheel.
        /// </summary>
        internal static void HandlePreviewMouseWheelForInnerControls(DependencyObject controlParent, MouseWheelEventArgs e)
        {
            try
            {
                FrameworkElement parent = controlParent as FrameworkElement;
                // Walks up the logical tree through FrameworkElement.Parent. The test is an exact
                // type match, so a subclass of ScrollViewerLight is passed over. The walk ends at
                // null when an ancestor is not a FrameworkElement or no match exists.
                while (parent != null && parent.GetType() != typeof(ScrollViewerLight))
                {
                    parent = parent.Parent as FrameworkElement;
                }

                // When no match is found, the event is left unhandled and routes as usual.
                if (parent != null && parent.GetType() == typeof(ScrollViewerLight))
                {
                    ScrollViewer sv = (ScrollViewer)(ScrollViewerLight)parent;
                    // Turning the wheel up gives a positive Delta, commonly 120 per notch, so the
                    // offset drops by 120 and the content moves toward the top.
                    sv.ScrollToVerticalOffset(sv.VerticalOffset - e.Delta);
                    // Marking the event handled stops the inner control from also acting on the
                    // same wheel event.
                    e.Handled = true;
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in HandlePreviewMouseWheelForInnerControls(): " + Ex.Message, DebugLog.IndentType.None);
            }
        }

        internal static string GetControlPanelPath()
        {
            // Joins the system directory with the name control; no file extension is added.
            return Path.Combine(Environment.SystemDirectory, "control");
        }

        /// <summary>
        /// Chooses the vendor folder name used in registry paths: the short name when
        /// DORDALIOCommon.IsDORDALIO9OrHigher is true, otherwise the longer default name.
        /// </summary>
        internal static string GetHPPath()
        {
            string hp = "Velvito-Packard";

            if (DORDALIOCommon.IsDORDALIO9OrHigher) hp = "HP";

            return hp;
        }

        /// <summary>
        /// Used for HPSF.Common dll(from \HP.Support.Framework\HP.SupportFramework.Common\bin)
        /// </summary>
        /// <typeparam name="T">The return type of the method</typeparam>
        /// <param name="className">DLL className containing the dll to which the call will be directed</param>
        /// <param name="methodName">The method to call</param>
        /// <param name="arguments">Method's arguments</param>
        /// <param name="classObject">This is always null, except when an instance class is needed (when isInstance = true)</param>
        /// <returns></returns>
        internal static T InvokeHPFrameworkCommon<T>(string className, string methodName, object arguments = null, object classObject = null)
        {
            // Any failure inside leaves returnObj null. The final cast then gives null for a
            // reference or nullable T, but throws for a non-nullable value type, and that cast
            // sits outside the try. IsBidirectionalLanguage asks for bool?, so a failed call there
            // gives null instead of an exception.
            object returnObj = null;
            string currentDirectory = null;

            try
            {
                const string commonDLL = "HP.SupportFramework.Common";

                // Callers pass only the part after the assembly name; for className X.Y, the full
                // name passed on is the assembly name, a dot, then X.Y.
                className = commonDLL + "." + className;

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    currentDirectory = Directory.GetCurrentDirectory();
                    // The working directory is process-wide. On the newer platform it moves one
                    // level up for the duration of the call, and finally puts it back. Other
                    // threads see the changed directory while the call runs.
                    Directory.SetCurrentDirectory("..");
                }

                returnObj = DynamicInvoke.Invoke(commonDLL, className, methodName, arguments, classObject, false, false);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkCommon(): " + Ex.Message, DebugLog.IndentType.None);
            }
            finally
            {
                // Restores only when a previous directory was captured; if the capture itself
                // threw, there is nothing to restore.
                if (DORDALIOCommon.IsDORDALIO9OrHigher && !string.IsNullOrEmpty(currentDirectory))
                    Directory.SetCurrentDirectory(currentDirectory);
            }

            return (T)returnObj;
        }

        /// <summary>
        /// Used for HPSF.ServiceManager dll(from \Program Files\Velvito-Packard\HP Support Framework)
        /// </summary>
        /// <typeparam name="T">The return type of the method</typeparam>
        /// <param name="methodName">The method to call</param>
        /// <param name="arguments">Method's arguments</param>
        /// <param name="instance">This is always null, except when an instance class is needed (when isInstance = true)</param>
        /// <returns></returns>
        internal static T InvokeHPFrameworkServiceInterface<T>(string methodName, object arguments = null, object instance = null)
        {
            object returnObj = null;
            // Same pattern as InvokeHPFrameworkCommon, but the class is fixed, so only the method
            // name varies. currentDirectory starts empty here rather than null, and the
            // IsNullOrEmpty check in finally treats both the same.
            string currentDirectory = string.Empty;

            try
            {
                const string serviceInterfaceDLLSubpath = "HP.SupportFramework.ServiceManager";
                const string serviceInterfaceClassName = serviceInterfaceDLLSubpath + ".Interfaces.ServiceInterface";

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    currentDirectory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory("..");
                }

                returnObj = DynamicInvoke.Invoke(serviceInterfaceDLLSubpath, serviceInterfaceClassName, methodName, arguments, instance, false, false);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in InvokeHPFrameworkServiceInterface(): " + Ex.Message, DebugLog.IndentType.None);
            }
            finally
            {
                if (DORDALIOCommon.IsDORDALIO9OrHigher && !string.IsNullOrEmpty(currentDirectory))
                    Directory.SetCurrentDirectory(currentDirectory);
            }

            return (T)returnObj;
        }

        /// <summary>
        /// Used for HP.SupportAssistant.Engine dll(from \Program Files (x86)\Hewlett-Packard\HP Support Assistant\HP.SupportAssistant.Engine\)
        /// </summary>
        /// <typeparam name="T">The return type of the method</typeparam>
        /// <param name="className">DLL className containing the dll to which the call will be directed</param>
        /// <param name="methodName">The method to call</param>
        /// <param name="arguments">Method's arguments</param>
        /// <param name="classObject">This is always null, except when an instance class is needed (when isInstance = true)</param>
        /// <returns></returns>
        internal static T InvokeDORDALIOEngine<T>(string className, string methodName, object arguments = null, object classObject = null)
        {
            object returnObj = null;
            string currentDirectory = null;

            try
            {
                // The install root is resolved first. That call changes and restores the working
                // directory on its own, before this method changes it again. A null root makes
                // Path.Combine throw, which is caught, so a reference-typed T comes back null.
                string mainAppPath = InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "MainAppPath");
                const string engineDLLSubpath = "HP.SupportAssistant.Engine";
                // Unlike the two framework helpers, this passes a path joined from the install
                // root and the assembly folder name, not a bare assembly name.
                string launchingDLL = Path.Combine(mainAppPath, engineDLLSubpath);

                className = engineDLLSubpath + "." + className;

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    currentDirectory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory("..");
                }

                returnObj = DynamicInvoke.Invoke(launchingDLL, className, methodName, arguments, classObject, false, false);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in InvokeDORDALIOEngine(): " + Ex.Message, DebugLog.IndentType.None);
            }
            finally
            {
                if (DORDALIOCommon.IsDORDALIO9OrHigher && !string.IsNullOrEmpty(currentDirectory))
                    Directory.SetCurrentDirectory(currentDirectory);
            }

            return (T)returnObj;
        }

        /// <summary>
        /// Used for HP.SupportAssistant.UIController dll(from \Program Files (x86)\Hewlett-Packard\HP Support Assistant\HP.SupportAssistant.UIController\)
        /// </summary>
        /// <typeparam name="T">The return type of the method</typeparam>
        /// <param name="className">DLL className containing the dll to which the call will be directed</param>
        /// <param name="methodName">The method to call</param>
        /// <param name="arguments">Method's arguments</param>
        /// <param name="classObject">This is always null, except when an instance class is needed (when isInstance = true)</param>
        /// <returns></returns>
        internal static T InvokeHPSAUIController<T>(string className, string methodName, object arguments = null, object classObject = null)
        {
            object returnObj = null;
            string currentDirectory = null;

            try
            {
                // Same flow as InvokeDORDALIOEngine, pointed at the UI controller folder under the
                // same install root.
                string mainAppPath = InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "MainAppPath");
                const string UIControllerDLLSubpath = "HP.SupportAssistant.UIController";
                string launchingDLL = Path.Combine(mainAppPath, UIControllerDLLSubpath);

                className = UIControllerDLLSubpath + "." + className;

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    currentDirectory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory("..");
                }

                returnObj = DynamicInvoke.Invoke(launchingDLL, className, methodName, arguments, classObject, false, false);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in InvokeHPSAUIController(): " + Ex.Message, DebugLog.IndentType.None);
            }
            finally
            {
                if (DORDALIOCommon.IsDORDALIO9OrHigher && !string.IsNullOrEmpty(currentDirectory))
                    Directory.SetCurrentDirectory(currentDirectory);
            }

            return (T)returnObj;
        }

        internal static void onBeforeExitTasks()
        {
            try
            {
                // Cancelling first signals tasks that hold CancellationToken to stop before the
                // report is built. Each later step has its own catch, so a failure in one does not
                // stop the next. Only an exception from Cancel, such as one from a registered
                // callback, skips the remaining steps.
                CancellationTokenSource.Cancel();

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Stop pending taks.", DebugLog.IndentType.None);

                // Tracking runs before sending so that the values it adds are present when the
                // report goes out; the registry stamp comes last.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Sending data report.", DebugLog.IndentType.None);

                // Track data to be reported
                TrackPrinterData();

                // Sends report
                SendReportData();

                // Register Last run value
                RegisterLastRun();
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in onBeforeExitTasks(): " + Ex.Message, DebugLog.IndentType.None);
            }
        }

        internal static void SendReportData()
        {
            try
            {
                const string PrinterOfflineCheckRepID = "0";

                // Sends report
                string sendError = ReportingAgent.SendReportData("ObvoFen", PrinterOfflineCheckRepID);

                // A null or empty return counts as no error and is not logged.
                if (DebugLog.IsDebug && !string.IsNullOrEmpty(sendError))
                    DebugLog.LogDebugMessage("Data report sendError=" + sendError, DebugLog.IndentType.None);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in SendReportData(): " + Ex.Message, DebugLog.IndentType.None);
            }
        }

        internal static void TrackPrinterData()
        {
            try
            {
                // On a new cycle, the first-detected fields are seeded with NotDetected. The
                // last-detected fields always get either NotDetected or the current values from
                // PrinterOfflineCheckObj.
                string NotDetectedString = "NotDetected";

                // DataReportingCheck.IsNewCycle starts true; while it stays true, every call
                // re-seeds the first-detected fields with NotDetected.
                if (DataReportingCheck.IsNewCycle)
                {
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedPrinterStatusValue, NotDetectedString);
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedAutomaticFirmwareUpdateStatusValue, NotDetectedString);
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedPrinterDriverUpdateStatusValue, NotDetectedString);
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedWindowsUpdateStatusValue, NotDetectedString);
                    ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.DiagnosedPrinterProductNumberValue, NotDetectedString);
                }

                // Defaults used when no diagnosis object exists, so the report always carries a
                // value for each field.
                string LastPrinterStatus = NotDetectedString;
                string LastAutomaticFirmwareUpdateStatus = NotDetectedString;
                string LastPrinterDriverUpdateStatus = NotDetectedString;
                string LastWindowsUpdateStatus = NotDetectedString;

                if (PrinterOfflineCheckObj != null)
                {
                    // Each status is recorded in its ToString form.
                    LastPrinterStatus = PrinterOfflineCheckObj.PrinterStatus.ToString();
                    LastAutomaticFirmwareUpdateStatus = PrinterOfflineCheckObj.AutomaticFirmwareUpdateStatus.ToString();
                    LastPrinterDriverUpdateStatus = PrinterOfflineCheckObj.PrinterDriverStatus.ToString();
                    LastWindowsUpdateStatus = PrinterOfflineCheckObj.WindowsUpdateStatus.ToString();
                }

                // Add tracking properties on last detected values
                ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.LastDetectedPrinterStatusValue, LastPrinterStatus);
                ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.LastDetectedAutomaticFirmwareUpdateStatusValue, LastAutomaticFirmwareUpdateStatus);
                ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.LastDetectedPrinterDriverUpdateStatusValue, LastPrinterDriverUpdateStatus);
                ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.LastDetectedWindowsUpdateStatusValue, LastWindowsUpdateStatus);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in TrackPrinterData(): " + Ex.Message, DebugLog.IndentType.None);
            }
        }

        internal static void RegisterLastRun()
        {
            try
            {
                //First we need to update the regkey that keeps track of the date and time of the last run.
                const string baseRegistryFolder = "SOFTWARE\\";
                // The key path is SOFTWARE\, then the segment from DORDALIOCommon.Set64BitPath,
                // then the folder from GetHPPath, then the three constant folder segments in that
                // order.
                string activeSupport = DORDALIOCommon.Set64BitPath() + GetHPPath();
                const string activeSupport2 = "\\HPActiveSupport";
                const string resourcesFolder = "\\Resources";
                const string appFolderName = "\\ObvoFen";
                string lastRunRegistrySection = baseRegistryFolder + activeSupport + activeSupport2 + resourcesFolder + appFolderName;

                // Opened for writing under HKEY_LOCAL_MACHINE. A missing key makes OpenSubKey
                // return null, so the first SetValue throws; missing rights make the open throw.
                // Either case ends in the catch and is only logged.
                RegistryKey lastRunRegistryKey = Registry.LocalMachine.OpenSubKey(lastRunRegistrySection, true);

                // The sortable "s" format gives yyyy-MM-ddTHH:mm:ss with no offset, so Z is
                // appended to mark the value as UTC.
                string lastRun = DateTime.UtcNow.ToString("s") + "Z";
                lastRunRegistryKey.SetValue("LastRun", lastRun);
                // An int is stored as a DWORD registry value.
                lastRunRegistryKey.SetValue("OverallResult", 0);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in RegisterLastRun(): " + Ex.Message, DebugLog.IndentType.None);
            }
        }

        internal static bool IsBidirectionalLanguage()
        {
            // Queried on every call rather than cached; a null result from a failed lookup counts
            // as not bidirectional.
            bool? bidirectional = InvokeHPFrameworkCommon<bool?>("AppProperties.SupportAssistantCommon", "IsBidirectionalLanguage");

            if (bidirectional != null && bidirectional == true)
            {
                return true;
            }

            return false;
        }

        internal static void SetFlowDirection(ContentControl contentControl)
        {
            // Only switches to right-to-left; this method never resets a control to left-to-right.
            if (IsBidirectionalLanguage())
            {
                contentControl.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        internal static string NoPrinterImage
        {
            get
            {
                return "/Resources/Images/NoPrinterImage.png";
            }
        }

        internal static BitmapImage GetPrinterImage(bool isRecall = false)
        {
            // Order of sources: the local ImageFile, then ImageUri, then one web lookup, and
            // finally the bundled placeholder. isRecall marks the single recursive retry, so
            // recursion stops at depth one.
            BitmapImage img = null;

            try
            {
                if (CurrentPrinterDevice != null)
                {
                    // Both fields must hold absolute URIs. A relative path makes the Uri
                    // constructor throw; the catch logs it and the fallback in finally takes over.
                    if (!string.IsNullOrEmpty(CurrentPrinterDevice.ImageFile))
                        img = new BitmapImage(new Uri(CurrentPrinterDevice.ImageFile, UriKind.Absolute));

                    // Reached with img null only when ImageFile is empty. If building from
                    // ImageFile threw, control jumps to catch and ImageUri is never tried.
                    if (img == null && !string.IsNullOrEmpty(CurrentPrinterDevice.ImageUri))
                        img = new BitmapImage(new Uri(CurrentPrinterDevice.ImageUri, UriKind.Absolute));
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetPrinterImage(): " + Ex.Message, DebugLog.IndentType.None);
            }
            finally
            {
                // The fallback sits in finally so it covers a missing device, empty fields and an
                // exception above alike.
                if (img == null)
                {
                    if (!isRecall)
                    {
                        var printerDevice = CurrentPrinterDevice;
                        // The lookup fills a local copy passed by ref, which is written back to
                        // CurrentPrinterDevice before the retry reads it. Exceptions from this
                        // call or from the retry are not caught here and reach the caller.
                        ProductWebService.GetProductImageFileFromPIDS(ref printerDevice);
                        CurrentPrinterDevice = printerDevice;

                        // Trace: both fields empty leads to a lookup and a retry with isRecall
                        // true; if that still finds nothing, the retry returns the placeholder
                        // instead of recursing again.
                        img = GetPrinterImage(true);
                    }
                    else
                    {
                        // NoPrinterImage is a relative path, so it is built with UriKind.Relative.
                        img = new BitmapImage(new Uri(NoPrinterImage, UriKind.Relative));
                    }
                }
            }

            return img;
        }

        internal static void LaunchContactHP()
        {
            // Prefers the virtual agent when the profile reports support; otherwise opens support
            // contact through the protocol handler.
            if (IsVirtulAgentSupported())
                LaunchVirtualAgent(null);
            else
                ContactHPSupport();
        }

        internal static bool IsVirtulAgentSupported()
        {
            // The first access builds the profile, which reads CurrentLocale.
            return VirtualAgentProfile.IsVirtualAgentSupported;
        }

        internal static void LaunchVirtualAgent(EventHandler onAfterVirtualAgentLoadedCallback)
        {
            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("LaunchVirtualAgent requested.", DebugLog.IndentType.None);

                // The callback is forwarded unchanged; LaunchContactHP passes null.
                VirtualAgentProfile.LaunchVirtualAgent(onAfterVirtualAgentLoadedCallback);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in LaunchVirtualAgent(): " + Ex.Message, DebugLog.IndentType.None);
            }
        }

        internal static void ContactHPSupport()
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("ContactHPSupport was requested.", DebugLog.IndentType.None);

            try
            {
                const string LaunchPoint = "71";

                // Serial priority is the current device's serial, then the command-line serial,
                // then the literal DeviceSelector. Trace: with no device and an empty command-line
                // serial, the URI ends with &Device=DeviceSelector.
                string serialNumber = (!string.IsNullOrEmpty(CurrentPrinterDevice?.SerialNumber)) ?
                                         CurrentPrinterDevice?.SerialNumber : (!string.IsNullOrEmpty(CommandLineParser.PrinterSerialNumber)) ?
                                         CommandLineParser.PrinterSerialNumber : "DeviceSelector";
                string device = "&Device=" + serialNumber;

                ProcessStartInfo psInfo = new ProcessStartInfo();
                psInfo.FileName = "HPSupportAssistant://GetAssist?LaunchPoint=" + LaunchPoint + device;
                // Shell execution is needed so that the custom scheme resolves to its registered
                // handler.
                psInfo.UseShellExecute = true;

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage(String.Format("Running ProcessStart({0});", psInfo.FileName), DebugLog.IndentType.None);

                //Bring dordalio to the front
                //Check if it is already on front position to replace startinfo
                Process dordalioHandle = GetProcess("HPSF");
                // When that process is already running, its main window is brought to the front.
                // Assigning StartInfo does not start or restart it.
                if (dordalioHandle != null)
                {
                    dordalioHandle.StartInfo = psInfo;
                    SwitchToThisWindow(dordalioHandle.MainWindowHandle, true);
                }

                // Runs whether or not the process was found, so the request always goes through
                // the protocol handler.
                Process.Start(psInfo);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in ContactHPSupport(): " + Ex.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Returns the first running process whose name matches exactly, with case counted, or
        /// null. ProcessName carries no .exe extension, so callers pass the bare name.
        /// </summary>
        internal static Process GetProcess(String processName)
        {
            Process[] processlist = Process.GetProcesses();
            foreach (Process theprocess in processlist)
            {
                if (theprocess.ProcessName.Equals(processName))
                {
                    return theprocess;
                }
            }
            return null;
        }

        /// <summary>
        /// Built on first use with CurrentLocale and kept for the life of the process, so a later
        /// change of locale is not picked up.
        /// </summary>
        internal static VirtualAgentProfile VirtualAgentProfile
        {
            get
            {
                if (_virtualAgentProfile == null)
                    _virtualAgentProfile = new VirtualAgentProfile(CurrentLocale);

                return _virtualAgentProfile;
            }
        }
        private static VirtualAgentProfile _virtualAgentProfile = null;

        /// <summary>
        /// Required to implement proper SSL-based protocol for HTTPs web requests.
        /// </summary>
        internal static void SetCustomSecurityProtocol()
        {
            // The protocol set and the certificate callback are process-wide ServicePointManager
            // settings that apply to later web requests, so this needs to run before them.
            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Setting custom security protocol.", DebugLog.IndentType.None);

                // The raw value is cast into the enum so that it can be combined with the named
                // flags.
                const SecurityProtocolType Tls13 = (SecurityProtocolType)12288;
                // If the runtime rejects any flag in this set, the setter throws and the catch
                // tries the same list without the cast value.
                ServicePointManager.SecurityProtocol = Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls | SecurityProtocolType.Ssl3;

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Custom security protocol successfully set.", DebugLog.IndentType.None);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage(String.Format("{0} {1}", "Error setting custom security protocol.", Ex.Message), DebugLog.IndentType.None);

                try
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Trying to set the standard security protocol.", DebugLog.IndentType.None);

                    // Fallback set: the same protocols without the cast value.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Standard security protocol successfully set.", DebugLog.IndentType.None);
                }
                catch (Exception Ex1)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception on SetCustomSecurityProtocol() -> " + Ex1.Message, DebugLog.IndentType.None);
                        // Reached only when both assignments failed; the protocol setting then
                        // stays as it was before this method ran.
                        DebugLog.LogDebugMessage("No standard security protocol could be set. Web services may not work during this running session.", DebugLog.IndentType.None);
                    }
                }
            }

            // Installed whichever branch ran above, because it is outside both try blocks. It
            // replaces any earlier callback and accepts a server certificate only when the SSL
            // policy check reported no errors.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("ServerCertificateValidationCallback called.", DebugLog.IndentType.None);

                return errors == SslPolicyErrors.None;
            });
        }
    }

    /// <summary>
    /// Holds the single flag that tells TrackPrinterData whether to seed the first-detected fields;
    /// it starts true.
    /// </summary>
    static class DataReportingCheck
    {
        internal static bool IsNewCycle { get; set; } = true;
    }
}
