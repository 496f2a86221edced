/*
 * Asks for a restart after updates and lists the pending updates. On load it reads them through
 * FileUtil.LoadPendingUpdates, wraps each in a display-only UpdateItemVM, drops repeated titles
 * and sorts by importance. It shows at most three until the See All toggle expands the list.
 * Restart Now starts the system shutdown command with -r and then ends this application; Later,
 * Escape and Alt+F4 only end it. Popup_Closing deletes the scheduled task named
 * SharedCommon.REBOOT_TASK_NAME when that task exists.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using IXVEVO.SupportFramework.Localization;
using MitaLia.Localization;
using LogUtil = IXVEVO.SSF.Common.DebugLog;

namespace MitaLia
{
    public partial class SPReboot : System.Windows.Window
    {
        /// <summary>
        /// Set by an Alt press and consumed by the next key event, which is how Alt+F4 is detected
        /// across two events.
        /// </summary>
        private bool AltKeyPressed = false;
        /// <summary>
        /// Holds every distinct pending update after loading. The visible list is either this whole
        /// list or its first three entries.
        /// </summary>
        private List<UpdateItemVM> _rebootVMList = new List<UpdateItemVM>();

        public SPReboot()
        {
            if (SharedCommon.IsBidirectionalLanguage)
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;

            this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
            InitializeComponent();
            this.Activate();
            this.Topmost = true;
            // accessibility focus trap in application GUI
            this.Focus();
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
            this.Loaded += Reboot_Loaded;

            this.btnLater.Content = Translations.Instance.GetTranslationFromKey("Pop_RestartLater");
            AutomationProperties.SetName(this.btnLater, this.btnLater.Content.ToString());
            this.btnRestart.Content = Translations.Instance.GetTranslationFromKey("POP_RestartNow");
            AutomationProperties.SetName(this.btnRestart, this.btnRestart.Content.ToString());
            string appTitle = TranslationManager.Instance.GetString("AppDisplayName");
            this.tbAppTitle.Text = appTitle;
            // These two texts are fixed English strings, unlike the translated captions around
            // them.
            tbRestartNeeded.Text = "Restart your computer";
            tbReboot.Text = "A restart is required to complete updates. Shutting down alone will not implement updates. Some HP Support Assistant features cannot be accessed until updates are completed.";
            tbSeeAll.Text = TranslationManager.Instance.GetString("ProfileView_SeeAll");
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.HwndSource hwndSource =
        System.Windows.Interop.HwndSource.FromHwnd(
        new System.Windows.Interop.WindowInteropHelper(this).Handle);
            if (hwndSource != null) hwndSource.AddHook(SharedCommon.WindowProc);
        }

        private void Reboot_Loaded(object sender, RoutedEventArgs e)
        {
            WindowForeground.BringToFront(this);
            System.Threading.Thread.Sleep(500);
            Topmost = false;

            List<Update> pendingUpdates = FileUtil.LoadPendingUpdates(String.Empty);
            foreach (Update item in pendingUpdates)
            {
                // Each view model is made display-only: selection, install and date display are
                // turned off, and the date is blanked.
                UpdateItemVM vm = new UpdateItemVM(item);
                vm.EnableSelect = false;
                vm.EnableInstall = false;
                vm.EnableDate = false;
                vm.Date = String.Empty;
                // An update is added only when no view model already in the list has a Title equal
                // to this update's Symptom.
                if (_rebootVMList.Find(o => o.Title == item.Symptom) == null)
                    _rebootVMList.Add(vm);
            }
            //sort by priority
            _rebootVMList.Sort(UpdateItemVM.SortByImportance);

            // With five updates, GetRange(0, 3) shows items 0 to 2 and makes the See All toggle
            // and blur overlay visible. With three or fewer, the whole list shows and both are
            // hidden.
            if (_rebootVMList.Count > 3)
            {
                epSeeAll.Visibility = Visibility.Visible;
                bdBlur.Visibility = Visibility.Visible;
                icUpdate.ItemsSource = _rebootVMList.GetRange(0, 3);
            }
            else
            {
                epSeeAll.Visibility = Visibility.Collapsed;
                bdBlur.Visibility = Visibility.Collapsed;
                icUpdate.ItemsSource = _rebootVMList;
            }
        }

        private void btnRestartLater_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Running shutdown with -r asks Windows to restart. Process.Start returns without waiting,
        /// so CloseWindow ends this application while the restart proceeds.
        /// </summary>
        private void btnRestartNow_Click(object sender, RoutedEventArgs e)
        {
            Process process = new Process();
            process.StartInfo.Arguments = "-r";
            process.StartInfo.FileName = "shutdown";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            CloseWindow();
        }

        private void Popup_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Enter maps to Restart Now, so pressing Return triggers a reboot, while Escape and Alt+F4
        /// close without restarting.
        /// </summary>
        private void Popup_KeyDown(object sender, KeyEventArgs e)
        {
            if (AltKeyPressed)//Alt+F4 close app
            {
                AltKeyPressed = false;
                if (e.SystemKey == Key.F4)
                    CloseWindow();
            }

            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                AltKeyPressed = true;

            // Close by Esc key
            if (e.Key == Key.Escape)
                CloseWindow();

            if (e.Key == Key.Return)
            {
                btnRestartNow_Click(this, null);
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Popup_SizeChanged(null, null);
        }

        private void Popup_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Application.Shutdown ends the whole process, not only this window. The null check skips
        /// it when no Application object exists.
        /// </summary>
        private void CloseWindow()
        {
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// The reboot task is deleted only after an existence check, and the two debug messages
        /// bracket that step in the log.
        /// </summary>
        private void Popup_Closing(object sender, CancelEventArgs e)
        {
            LogUtil.LogDebugMessage("Delete task", LogUtil.IndentType.None);
            if (ScheduledTaskUtil.DoesDORDALIOTaskExist(SharedCommon.REBOOT_TASK_NAME))
                ScheduledTaskUtil.DeleteTask(SharedCommon.REBOOT_TASK_NAME);
            LogUtil.LogDebugMessage("Shutdown", LogUtil.IndentType.None);
        }

        /// <summary>
        /// DragMove throws if the left button is not pressed at the moment of the call; the empty
        /// catch keeps a header click from crashing the window.
        /// </summary>
        private void Border_header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// The collapsed branch's GetRange(0, 3) needs at least three items. The toggle is only
        /// made visible by Reboot_Loaded when more than three exist, and the list is not changed
        /// afterwards.
        /// </summary>
        private void epSeeAll_Click(object sender, RoutedEventArgs e)
        {
            if (epSeeAll.IsChecked == true)
            {
                bdBlur.Visibility = Visibility.Collapsed;
                icUpdate.ItemsSource = _rebootVMList;
            }
            else
            {
                bdBlur.Visibility = Visibility.Visible;
                icUpdate.ItemsSource = _rebootVMList.GetRange(0, 3);
            }
        }
    }
}
