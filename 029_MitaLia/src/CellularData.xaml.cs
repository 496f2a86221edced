/*
 * Asks whether mobile broadband (WWAN) connections may be used and stores the answer as AllowWWAN
 * under SharedCommon.HPSFKeyPath in HKEY_LOCAL_MACHINE. The constructor sets layout direction,
 * topmost state and caption text. SourceInitialized hooks the shared window procedure once a
 * native handle exists, and Loaded brings the window forward before clearing topmost. Allow and
 * Deny, by button, Enter or Escape, save the choice and then end the whole application.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using MitaLia.Localization;

namespace MitaLia
{
    public partial class CellularData : System.Windows.Window
    {
        /// <summary>
        /// Set when an Alt key press is seen so the next key event can be tested for F4. It is
        /// cleared on the very next key event, whatever that key is.
        /// </summary>
        private bool AltKeyPressed = false;
        public CellularData()
        {
            if (SharedCommon.IsBidirectionalLanguage)
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;

            this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
            InitializeComponent();
            this.Activate();
            // Topmost is cleared again in Window_Loaded after the window has been brought forward,
            // so it appears above other windows without staying pinned there.
            this.Topmost = true;
            // accessibility focus trap in application GUI
            this.Focus();
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
            this.Loaded += Window_Loaded;

            string appTitle = TranslationManager.Instance.GetString("AppDisplayName");
            this.tbAppTitle.Text = appTitle;
            // The compare ignores case, so "zh-cn" also selects the Chinese text; every other
            // locale gets the English text below.
            if(string.Compare(SharedCommon.Locale, "zh-CN", true) == 0)
            {
                this.tbTitle.Text = "您正在使用移动数据流量 (WWAN) 连接";
                this.tbSubTitle.Text = "为了使惠普管家（HP Support Assistant）能够正常运行，您需要允许使用这种类型的连接。您可以随时在应用程序设置部分将其关闭。";
                this.btnAllow.Content = "允许";
                this.btnDeny.Content = "拒绝";
            }
            else
            {
                this.tbTitle.Text = "You are using a mobile broadband (WWAN) connection";
                this.tbSubTitle.Text = "For HP Support Assistant to perform its normal functions it needs your permission to allow using this type of connection. You can turn this off anytime in your settings section.";
                this.btnAllow.Content = "Allow";
                this.btnDeny.Content = "Deny";

            }
            // Automation names copy the final button captions so screen readers announce the text
            // that is displayed.
            AutomationProperties.SetName(this.btnAllow, this.btnAllow.Content.ToString());
            AutomationProperties.SetName(this.btnDeny, this.btnDeny.Content.ToString());
        }


        /// <summary>
        /// An HwndSource exists only once the native window has been created, which is why the hook
        /// is added here and not in the constructor. The null check skips hooking if no source is
        /// found.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.HwndSource hwndSource =
        System.Windows.Interop.HwndSource.FromHwnd(
        new System.Windows.Interop.WindowInteropHelper(this).Handle);
            if (hwndSource != null) hwndSource.AddHook(SharedCommon.WindowProc);
        }

        /// <summary>
        /// Topmost stays on for the 500 ms pause after BringToFront, then is turned off so other
        /// windows can cover this one again.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowForeground.BringToFront(this);
            System.Threading.Thread.Sleep(500);
            Topmost = false;
        }  

        private void Popup_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Alt+F4 arrives as two key events: the first records the Alt, the second checks SystemKey
        /// for F4. Alt+F4 ends the application without saving a choice. Escape and Enter go through
        /// the Deny and Allow handlers and so write the registry value first.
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
            {
                btnDeny_Click(this, null);
            }

            if (e.Key == Key.Return)
            {
                btnAllow_Click(this, null);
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
        /// Shutdown ends the whole application rather than only this window; the null check covers
        /// the case where no Application object exists.
        /// </summary>
        private void CloseWindow()
        {
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Shutdown();            
        }

        /// <summary>
        /// DragMove throws when the left mouse button is not down at the moment of the call. The
        /// empty catch swallows that, so a header click cannot crash the window.
        /// </summary>
        private void Border_header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void btnDeny_Click(object sender, RoutedEventArgs e)
        {
            SaveValue(false);
            CloseWindow();
        }

        private void btnAllow_Click(object sender, RoutedEventArgs e)
        {
            SaveValue(true);
            CloseWindow();
        }

        /// <summary>
        /// The flag is stored as the string "True" or "False" produced by bool.ToString(), not as a
        /// number. If the key does not exist, OpenSubKey returns null and nothing is written.
        /// </summary>
        private void SaveValue(bool value)
        {
            using (RegistryKey dordalioKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SharedCommon.HPSFKeyPath, true))
            {
                if (dordalioKey != null)
                {
                    dordalioKey.SetValue("AllowWWAN", value.ToString());
                }
            }
        }
    }
}
