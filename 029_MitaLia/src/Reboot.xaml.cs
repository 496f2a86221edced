/*
 * Shows a localized prompt asking the user to restart now or later. The constructor applies
 * right-to-left flow for bidirectional languages, makes the window topmost and focused, and fills
 * its labels from two translation sources; Loaded then brings it forward and drops topmost after a
 * pause. Restart now runs the system shutdown command with -r. Both buttons, Escape and Alt
 * followed by F4 end the whole application through CloseWindow, and the closing handler removes
 * the reboot scheduled task if it exists.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Net.NetworkInformation;
using System.Timers;
using MitaLia.Localization;
using LogUtil = IXVEVO.SSF.Common.DebugLog;

namespace MitaLia
{
    /// <summary>
    /// Interaction logic for Reboot.xaml
    /// </summary>
    public partial class Reboot : Window
    {      
        /// <summary>
        /// Set by an Alt keydown and consumed by the very next keydown, so only Alt followed
        /// directly by F4 closes the window through this handler.
        /// </summary>
        private bool AltKeyPressed = false;
        public Reboot()
        {
            if (SharedCommon.IsBidirectionalLanguage)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            this.WindowStyle = WindowStyle.SingleBorderWindow;

            InitializeComponent();

            this.Activate();
            this.Topmost = true;  // important
            this.Focus();         // important

            // The hook is attached in SourceInitialized because the native window handle does not
            // exist before then.
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
            this.Loaded += new RoutedEventHandler(Reboot_Loaded);

            IXVEVO.SupportFramework.Localization.Translations translations = IXVEVO.SupportFramework.Localization.Translations.Instance;

            this.btnLater.Content = translations.GetTranslationFromKey("Pop_RestartLater");
            // Accessible names are copied from the translated labels so that screen readers
            // announce the same text.
            AutomationProperties.SetName(btnLater, btnLater.Content.ToString());
            this.btnRestart.Content = translations.GetTranslationFromKey("POP_RestartNow");
            AutomationProperties.SetName(btnRestart, btnRestart.Content.ToString());

            string productName = TranslationManager.Instance.GetString("GLB_Software_Drivers");
            tbAppTitle.Text = productName;
            tbReboot.Text = TranslationManager.Instance.GetString("Update_Reboot_Reminder");
            tbRestartNeeded.Text = TranslationManager.Instance.GetString("Update_Reboot_Computer");
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.HwndSource hwndSource = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            if (hwndSource != null)
            {
                // Routes this window's native messages through the shared SharedCommon.WindowProc
                // hook.
                hwndSource.AddHook(MitaLia.SharedCommon.WindowProc);
            }
        }

        private void Reboot_Loaded(object sender, RoutedEventArgs e)
        {
            // show the window in the foreground
            WindowForeground.BringToFront(this);
            // Blocks the UI thread for half a second while the window is still topmost, then
            // clears Topmost so other windows can cover it again.
            System.Threading.Thread.Sleep(500);
            this.Topmost = false;
        }

        private void btnRestartLater_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindow();
        }

        private void btnRestartNow_Click(object sender, RoutedEventArgs e)
        {
            // Starts the system shutdown tool hidden with -r to restart, then ends the application
            // without waiting for that process.
            Process prc = new Process();
            prc.StartInfo.Arguments = @"-r";
            prc.StartInfo.FileName = @"shutdown";
            prc.StartInfo.CreateNoWindow = true;
            prc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            prc.Start();
            this.CloseWindow();
        }

        private void Popup_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Popup_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.AltKeyPressed)
            {
                this.AltKeyPressed = false;

                if (e.SystemKey == Key.F4)
                {
                    this.CloseWindow();
                }
            }

            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                this.AltKeyPressed = true;
            }

            if (e.Key == Key.Escape)
            {
                this.CloseWindow();
            }

            if (e.Key == Key.Return)
            {
                // Enter acts as the restart button, so pressing Return restarts the machine at
                // once; the null event args are never read by that handler.
                this.btnRestartNow_Click(this, null);
            }

        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Forwards to the size-change handler with null arguments, which that handler does not
            // read.
            this.Popup_SizeChanged(null, null);
        }

        private void Popup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
  
        }

        /// <summary>
        /// Shuts down the whole application rather than closing just this window, and does nothing
        /// when there is no current Application.
        /// </summary>
        private void CloseWindow()
        {
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Shutdown();
        }

        private void Popup_Closing(object sender, CancelEventArgs e)
        {
            // Deletes the scheduled task named by REBOOT_TASK_NAME only after confirming that it
            // exists.
            LogUtil.LogDebugMessage("Delete task", LogUtil.IndentType.None);

            // check task existence
            if (ScheduledTaskUtil.DoesDORDALIOTaskExist((MitaLia.SharedCommon.REBOOT_TASK_NAME)))
            {
                // delete task
                ScheduledTaskUtil.DeleteTask(MitaLia.SharedCommon.REBOOT_TASK_NAME);
            }

            LogUtil.LogDebugMessage("Shutdown", LogUtil.IndentType.None);
        }

        private void Border_header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer pressed; that exception is
            // ignored, so a quick click on the header does nothing.
            try
            {
                DragMove();
            }
            catch
            {
            }
        }
    }
}
