/*
 * Hosts the main update window and decides at startup whether to scan first or load straight from
 * saved data. The constructor loads saved updates and, only in Manual mode, compares the last
 * check date, unresolved entries and the upgrade flag to choose between starting a scan, a
 * no-internet load or a plain load. A scan ends in UcScanUpdates_ScanFinished, which calls Load.
 * Load builds the UpdatesMain view on a BackgroundWorker and shows it in
 * Worker_RunWorkerCompleted. That completion step also saves settings and can raise an
 * install-status overlay. The scan mode in SharedCommon decides throughout whether the window is
 * shown, hidden or shut down.
 */
namespace MitaLia
{
    using IXVEVO.SupportFramework.Localization;
    using LogUtil = IXVEVO.SSF.Common.DebugLog;
    using IXVEVO.SupportFramework.SharedCommon;
    using MitaLia.Properties;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net.NetworkInformation;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Saved updates for SharedCommon.SerialNumberToScan, loaded in the constructor and passed
        /// to each scan and to the no-internet size refresh.
        /// </summary>
        List<Update> _updates = new List<Update>();
        private BackgroundWorker _loadWorker;
        /// <summary>
        /// Built during Load's background work and null until the first load completes, so the
        /// Activated and StateChanged handlers check it before use.
        /// </summary>
        private UpdatesMain _updateMain;
        private ScanUpdates _scanUpdate;
        /// <summary>
        /// Set by Load before the worker starts, so Worker_DoWork reads the result for the current
        /// load.
        /// </summary>
        private Enums.DaiyScanResult _daiyScanResult;
        private WindowResizer _windowResizer;
        private static bool _classHandlersRegistered;

        public MainWindow()
        {
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("MainWindow", LogUtil.IndentType.None);
            }
            _windowResizer = new WindowResizer(this);

            {
                InitializeComponent();
                SourceInitialized += MainWindow_SourceInitialized;
                Activate();
                Topmost = true;
                this.Focus();
                // Background-type scan modes keep the window out of the taskbar and minimized;
                // MainWindow_Loaded then hides it.
                if (SharedCommon.ScanMode == Enums.ScanType.Weekly || SharedCommon.ScanMode == Enums.ScanType.Background || SharedCommon.ScanMode == Enums.ScanType.BackgroundAll || SharedCommon.ScanMode == Enums.ScanType.PendingValidate || SharedCommon.ScanMode == Enums.ScanType.DailyBackground)
                {
                    ShowInTaskbar = false;
                    WindowState = WindowState.Minimized;
                }

                // Set the flow direction for LTR and RTL languages
                if (SharedCommon.IsBidirectionalLanguage)
                {
                    this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                }

                // Reading the instance only forces Translations to be created before any strings
                // are looked up.
                _ = Translations.Instance;
                this.Title = Localization.TranslationManager.Instance.GetString("AppDisplayName") + " - " + Localization.TranslationManager.Instance.GetString("GLB_Software_Drivers");
                tbTitle.Text = Localization.TranslationManager.Instance.GetString("GLB_Software_Drivers");
                btnRefresh.Text = Localization.TranslationManager.Instance.GetString("GLB_Refresh");
                AutomationProperties.SetName(this.btnRefresh, btnRefresh.Text);

                this.Loaded += MainWindow_Loaded;
                var detectUtil = new DetectUtil();
                // Completed updates are checked before loading from file, so the list read below
                // already reflects that check.
                detectUtil.ValidateCompletedUpdates();

                _updates = FileUtil.LoadFromFile(new List<string> { SharedCommon.SerialNumberToScan });


                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("Last Daily Scan Date= " + Settings.Default.LastDailyRun, LogUtil.IndentType.None);
                }

                MoveToCenter();

                _scanUpdate = new ScanUpdates();
                _scanUpdate.ScanFinished += UcScanUpdates_ScanFinished;
                // True when an unresolved, not postponed entry whose CanBeDetected is "0" has no
                // UrlResultUI, meaning there is something to show without a link to use.
                bool containsEmptyDownloadURL = (_updates.FindAll((o => o.Result == IssueResult.Unresolved && o.PostponeStatus == PostPoneChoice.NotPostponed && o.CanBeDetected == "0" && string.IsNullOrEmpty(o.UrlResultUI))) ?? new List<Update>()).Count > 0;
                DateTime lashScanDate = SharedCommon.CurrentDeviceLastCheck == null ? DateTime.MinValue : SharedCommon.CurrentDeviceLastCheck.Value.ToLocalTime();
                // Only Manual mode can trigger a scan here. Example: last check yesterday and
                // InstallLevel "1…" gives true; last check today with InstallLevel "0…", no empty
                // URL and IsUpgrade false gives false. A null CurrentDeviceLastCheck becomes
                // DateTime.MinValue, so it never matches today.
                bool needUpate = (SharedCommon.ScanMode == Enums.ScanType.Manual) ? (lashScanDate.Date != DateTime.Now.Date && SharedCommon.InstallLevel[0] != '0') || containsEmptyDownloadURL || SharedCommon.IsUpgrade : false;
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("lashScanDate= " + lashScanDate, LogUtil.IndentType.None);
                }
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("Now= " + DateTime.Now, LogUtil.IndentType.None);
                }
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("containsEmptyDownloadURL= " + containsEmptyDownloadURL, LogUtil.IndentType.None);
                }
                bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
                // With a scan needed and a network, the scan path runs and Load is reached later
                // through ScanFinished. With no network, Load runs at once with NoInternet, even
                // in modes that never need a scan.
                if (needUpate && isNetworkAvailable)
                {
                    SharedCommon.IsUpgrade = false;
                    // DailyScanHappened is set only when the scan is not driven by empty download
                    // URLs; Worker_RunWorkerCompleted reads it to decide whether to show the
                    // install-status overlay.
                    if (!containsEmptyDownloadURL)
                    {
                        SharedCommon.DailyScanHappened = true;
                    }
                    // Both arguments are null because the handler ignores them and only starts the
                    // scan.
                    btnRefresh_Click(null, null);
                }
                else if (!isNetworkAvailable)
                {
                    Load(Enums.DaiyScanResult.NoInternet);
                }
                else
                {
                    Load(Enums.DaiyScanResult.NoNeed);
                }
            }
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("MainWindow End", LogUtil.IndentType.None);
            }
            // These handlers are attached after startup work, so they do not fire during
            // construction.
            Deactivated += MainWindow_Deactivated;
            Activated += MainWindow_Activated;
            StateChanged += MainWindow_StateChanged;

        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                // Whenever the window returns to Normal, InstallLevel is reloaded from
                // InstallLevelInReg and the last/next dates are refreshed if the view exists.
                SharedCommon.InstallLevel = SharedCommon.InstallLevelInReg;
                if (_updateMain != null)
                {
                    _updateMain.SetLastNextDate();
                }
            }
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            tbTitle.Opacity = 1;
            if (_updateMain != null)
            {
                // The reload happens here only once UpdatesMain exists; the StateChanged handler
                // reloads InstallLevel even without it.
                SharedCommon.InstallLevel = SharedCommon.InstallLevelInReg;
                _updateMain.SetLastNextDate();
            }
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            tbTitle.Opacity = 0.7;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // remove window icon
            IconHelper.RemoveIcon(this);
            // The native handle exists only from SourceInitialized on, which is why the hook is
            // added here rather than in the constructor.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource hs = HwndSource.FromHwnd(handle);
            if (hs != null)
            {
                hs.AddHook(new HwndSourceHook(SharedCommon.WindowProc));
            }
        }

        /// <summary>
        /// Can run more than once: after startup and again after each finished scan. Each call
        /// clears the setting and detail panes, shows the loading indicator and starts a new
        /// worker.
        /// </summary>
        public void Load(Enums.DaiyScanResult daiyScanResult)
        {
            _daiyScanResult = daiyScanResult;
            ccLoading.Visibility = Visibility.Visible;
            ccSetting.Content = null;
            ccUpdateDetail.Content = null;

            _loadWorker = new BackgroundWorker();
            _loadWorker.DoWork += Worker_DoWork;
            _loadWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _loadWorker.RunWorkerAsync();

            if (daiyScanResult == Enums.DaiyScanResult.NoInternet)
            {
                // The NoInternet alert is placed while the worker still runs, so it appears over
                // the loading indicator.
                ccAlertOverlay.Content = new NoInternet();
            }
        }

        private void TextBlockFocus(object sender, RoutedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // Registered as a class handler, so each loaded TextBlock's automation name becomes
            // its current text.
            AutomationProperties.SetName(tb, tb.Text);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Same background-mode list as in the constructor; those modes hide the window once
            // loaded instead of bringing it forward.
            if (SharedCommon.ScanMode == Enums.ScanType.Weekly || SharedCommon.ScanMode == Enums.ScanType.Background || SharedCommon.ScanMode == Enums.ScanType.BackgroundAll || SharedCommon.ScanMode == Enums.ScanType.PendingValidate || SharedCommon.ScanMode == Enums.ScanType.DailyBackground)
            {
                this.Hide();
            }
            else
            {
                WindowForeground.BringToFront(this);
            }

            // The constructor made the window Topmost; it stays on top for half a second after
            // loading and is then released.
            System.Threading.Thread.Sleep(500);
            Topmost = false;
        }

        public void MoveToCenter()
        {
            System.Drawing.Rectangle rectangle = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle).WorkingArea;
            // The stored width is reduced by 60, matching the 60 added to Left below for
            // left-to-right layouts. Example: WindowWidth 0 gives −60, so the width falls back to
            // 60% of the working area, such as 1152 on a 1920-wide screen.
            int width = SharedCommon.WindowWidth - 60;
            int height = SharedCommon.WindowHeight;
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("width=" + width, LogUtil.IndentType.None);
            }
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("height=" + height, LogUtil.IndentType.None);
            }

            this.Height = height < 0 ? rectangle.Height * 0.60 : height;
            this.Width = width < 0 ? rectangle.Width * 0.60 : width;
            // Whatever the source, the size is never below 560 by 400.
            if (this.Width < 560) this.Width = 560;
            if (this.Height < 400) this.Height = 400;

            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("width=" + this.Width, LogUtil.IndentType.None);
            }
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("height=" + this.Height, LogUtil.IndentType.None);
            }
            this.Left = SharedCommon.WindowX + (SharedCommon.IsBidirectionalLanguage ? 0:60);
            this.Top = SharedCommon.WindowY;
            // A negative stored Top means no usable position, so the window is centered on screen
            // instead.
            if (this.Top < 0)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (SharedCommon.ScanMode == Enums.ScanType.DailyBackground)
            {
                // Stores the time of this daily background run, one second ahead of now.
                Settings.Default.LastDailyRun = DateTime.Now.AddSeconds(1);
            }
            Settings.Default.LastRun = DateTime.Now;
            // Relies on Worker_DoWork having assigned _updateMain before this handler runs.
            ccMain.Content = _updateMain;
            ccLoading.Visibility = Visibility.Collapsed;
            if (SharedCommon.DailyScanHappened)
            {
                SharedCommon.DailyScanHappened = false;
                // After a daily scan the file is reread without history, and entries marked "1" or
                // "2" in CanBeDetected that are not yet notified are collected.
                List<Update> loadUpdates = FileUtil.LoadFromFileWithoutHistory(new List<string> { SharedCommon.SerialNumberToScan });
                List<Update> installedList = loadUpdates.FindAll((o => o.CanBeDetected == "1" && !o.IsNotified)) ?? new List<Update>();
                List<Update> invalidList = loadUpdates.FindAll((o => o.CanBeDetected == "2" && !o.IsNotified)) ?? new List<Update>();
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("installedList= " + installedList.Count, LogUtil.IndentType.None);
                }
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("invalidList= " + invalidList.Count, LogUtil.IndentType.None);
                }
                List<Update> installTemp = new List<Update>();
                List<Update> invalidTemp = new List<Update>();
                foreach (Update installedOne in installedList)
                {
                    // An entry is kept only if no entry with the same identity is marked "3" or
                    // "0". Identity is the SPName for drivers and the SoftwareID for everything
                    // else. Example: a driver marked "1" is dropped when another entry with its
                    // SPName is marked "0".
                    if (!loadUpdates.Exists(o => (o.ActionType == Enums.ActionType.Driver ? o.SPName == installedOne.SPName : o.SoftwareID == installedOne.SoftwareID) && (o.CanBeDetected == "3" || o.CanBeDetected == "0")))
                    {
                        installTemp.Add(installedOne);
                    }
                }
                foreach (Update invalidOne in invalidList)
                {
                    if (!loadUpdates.Exists(o => (o.ActionType == Enums.ActionType.Driver ? o.SPName == invalidOne.SPName : o.SoftwareID == invalidOne.SoftwareID) && (o.CanBeDetected == "3" || o.CanBeDetected == "0")))
                    {
                        installTemp.Add(invalidOne);
                    }
                }
                // The overlay appears only when at least one entry passed the filter.
                if (installTemp.Count > 0 || invalidTemp.Count > 0)
                {
                    installTemp.AddRange(invalidTemp);
                    ccTopOverlay.Content = new InstallStatusOverlay(installTemp);
                }
            }
            // Class handlers apply to every TextBlock and CheckBox in the application. Load can
            // run more than once, but they are registered only on the first run.
            if (!_classHandlersRegistered)
            {
                _classHandlersRegistered = true;
                EventManager.RegisterClassHandler(typeof(TextBlock), TextBlock.LoadedEvent, new RoutedEventHandler(TextBlockFocus));
                EventManager.RegisterClassHandler(typeof(CheckBox), CheckBox.KeyDownEvent, new RoutedEventHandler(EnterKeyEvent));
            }
            // Saves LastRun and, in DailyBackground mode, LastDailyRun in a single write.
            Settings.Default.Save();

            // To make the background scan has the same lifecycle with UI
            if (SharedCommon.ScanMode == Enums.ScanType.PendingValidate)
            {
                // In PendingValidate mode the application ends as soon as the load finishes.
                Application.Current.Shutdown();
            }
        }

        private void EnterKeyEvent(object sender, RoutedEventArgs e)
        {
            KeyEventArgs args = e as KeyEventArgs;
            // Return on a focused CheckBox flips its state and then raises Click, so Click
            // handlers see the new value, as with a mouse click.
            if (args != null && args.Key == Key.Return && sender is CheckBox)
            {
                CheckBox current = sender as CheckBox;
                ((CheckBox)sender).IsChecked = !(sender as CheckBox).IsChecked;
                current.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("Worker_DoWork", LogUtil.IndentType.None);
            }
            // Only a Manual load without internet tries to refresh the action sizes through
            // WebUtil, and the list is saved only when that call returns true.
            if (_daiyScanResult == Enums.DaiyScanResult.NoInternet && SharedCommon.ScanMode == Enums.ScanType.Manual)
            {
                if (WebUtil.SaveActionsSizeWithResultUseCDN(_updates))
                {
                    FileUtil.SaveToFile(_updates, false, SharedCommon.SerialNumberToScan, false);
                }
            }

            SharedCommon.DeviceImageLocalPath = WebUtil.GetDeviceImage();

            // UpdatesMain is built and filled inside SharedCommon.UpdateUI rather than directly on
            // the worker thread.
            SharedCommon.UpdateUI(() =>
            {
                _updateMain = new UpdatesMain();
                _updateMain.LoadData();
            });
        }

        private void UcScanUpdates_ScanFinished(object sender, EventArgs e)
        {
            // After a scan, Weekly mode moves AutoStep to Install and background modes move it to
            // Complete; every mode then reloads with Succeed.
            if (SharedCommon.ScanMode == Enums.ScanType.Weekly)
            {
                SharedCommon.AutoStep = Enums.AutoScanStep.Install;
            }

            if (SharedCommon.ScanMode == Enums.ScanType.Background ||
                SharedCommon.ScanMode == Enums.ScanType.BackgroundAll ||
                SharedCommon.ScanMode == Enums.ScanType.DailyBackground)
            {
                SharedCommon.AutoStep = Enums.AutoScanStep.Complete;
            }

            Load(Enums.DaiyScanResult.Succeed);
        }

        #region sys buttons

        private void gdHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click on the header toggles between maximized and normal.
            if (e.ClickCount == 2)
            {
                if (WindowState == WindowState.Normal)
                {
                    MaximizeWindow();
                }
                else
                {
                    RestoreWindow();
                }
            }
            // DragMove throws when the left button is no longer pressed, and the empty catch
            // ignores that.
            try
            {
                DragMove();
            }
            catch { }
        }

        private void RestoreWindow()
        {
            WindowState = WindowState.Normal;
        }

        private void MaximizeWindow()
        {
            WindowState = WindowState.Maximized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // While an install is running, closing shows a warning alert and the application keeps
            // running.
            if (SharedCommon.IsInstalling)
            {
                string message = Translations.Instance.GetTranslationFromKey("GLB_CloseWarning");
                ccAlertOverlay.Content = new AlertBox(message);
                return;
            }
            System.Windows.Application.Current.Shutdown();
        }

        private void btnMaxmize_Click(object sender, RoutedEventArgs e)
        {
            MaximizeWindow();
        }

        private void btnNormal_Click(object sender, RoutedEventArgs e)
        {
            RestoreWindow();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Resize(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _windowResizer.resizeWindow(sender);
        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            _windowResizer.displayResizeCursor(sender);
        }

        private void ResetCursor(object sender, MouseEventArgs e)
        {
            _windowResizer.resetCursor();
        }

        #endregion

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The scan control is shown in the overlay, and its ScanFinished event, attached in
            // the constructor, brings control back through Load.
            ccOverlay.Content = _scanUpdate;
            _scanUpdate.StartScan(_updates);
        }
    }
}
