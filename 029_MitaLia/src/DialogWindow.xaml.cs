/*
 * Shows one error message, built from a translated format string with the window title filled in,
 * and a single OK button. The constructor sets direction, topmost state and texts.
 * SourceInitialized hooks SharedCommon.WindowProc, and Loaded brings the window forward before
 * clearing topmost. OK, Enter, Escape and Alt+F4 all call Application.Shutdown, so dismissing the
 * dialog ends the application.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using IXVEVO.SupportFramework.Localization;
using MitaLia.Localization;

namespace MitaLia
{
    public partial class DialogWindow : System.Windows.Window
    {
        /// <summary>
        /// Remembers an Alt press for exactly one following key event so that Alt+F4 can be
        /// recognised.
        /// </summary>
        private bool AltKeyPressed = false;
        public DialogWindow()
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
            this.Loaded += Window_Loaded;

            // The caption comes from the translation table, and the automation name mirrors it for
            // screen readers.
            this.btnOK.Content = Translations.Instance.GetTranslationFromKey("GLB_Acknowledgment");
            AutomationProperties.SetName(this.btnOK, this.btnOK.Content.ToString());

            string appTitle = TranslationManager.Instance.GetString("GLB_Software_Drivers");
            this.tbAppTitle.Text = appTitle;
            // The translated text acts as a format pattern whose {0} placeholder receives
            // appTitle. A translation without a placeholder simply ignores the extra argument.
            tbMessage.Text = string.Format(Translations.Instance.GetTranslationFromKey("POP_Error_MoreInstance"), appTitle);
        }

        /// <summary>
        /// A native handle exists only from SourceInitialized on, so the shared window procedure is
        /// hooked here rather than in the constructor.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.HwndSource hwndSource =
        System.Windows.Interop.HwndSource.FromHwnd(
        new System.Windows.Interop.WindowInteropHelper(this).Handle);
            if (hwndSource != null) hwndSource.AddHook(SharedCommon.WindowProc);
        }

        /// <summary>
        /// Topmost is kept for the 500 ms pause after BringToFront and then turned off so the
        /// dialog no longer stays above every window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowForeground.BringToFront(this);
            System.Threading.Thread.Sleep(500);
            Topmost = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }
        /// <summary>
        /// Enter, Escape and Alt+F4 all lead to CloseWindow, since the dialog has only one outcome.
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
                btnOK_Click(this, null);
            }
        }
        /// <summary>
        /// Shutdown ends the application, not just this window. The null check skips it when no
        /// Application object exists.
        /// </summary>
        private void CloseWindow()
        {            
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Shutdown();            
        }
        private void Border_header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }
    }
}
