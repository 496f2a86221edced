/*
 * A settings window that hosts a Settings control. It is used to confirm update frequency, run
 * time and install level before the main window opens. The constructor first saves the
 * registry-backed frequency and run-time values, then sets SharedCommon.InstallLevel to one of two
 * fixed strings and sets up the hosted control. Any SettingChanged from that control marks the
 * dialog as changed, and cancelling then writes the saved values back. Saving copies the install
 * level and the cbDay and cbTime selection indexes into SharedCommon. It then hides this window
 * and shows a new MainWindow as the application's main window.
 */
using IXVEVO.SUDFClient;
using MitaLia.Localization;
using IXVEVO.SupportFramework.Localization;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using House.Windows;
using House.Windows.Media;
using System.Windows.Forms;
using LogUtil = IXVEVO.SSF.Common.DebugLog;

namespace MitaLia
{
    /// <summary>
    /// Interaction logic for UpdateOptions.xaml
    /// </summary>
    public partial class UpdateOptions : Window
    {
        /// <summary>
        /// Created after InitializeComponent, with this window passed in.
        /// </summary>
        private WindowResizer _windowResizer; 
        private string _currentOpt;
        private string _currentInstall;
        /// <summary>
        /// Frequency read from SharedCommon.FrequencyInReg at construction; written back on cancel
        /// if a change was reported.
        /// </summary>
        private int _currentFrequency;
        /// <summary>
        /// Holds the SharedCommon.RuntimeInReg value read at construction, despite its name.
        /// </summary>
        private int _currentDay;
        /// <summary>
        /// Set to true by any SettingChanged event; nothing in this class sets it back to false.
        /// </summary>
        private bool _saved;
        /// <summary>
        /// The hosted control placed in uc; its cbDay and cbTime selections are read when saving.
        /// </summary>
        Settings settings;

        public UpdateOptions()
        {
            _saved = false;
            // Runs before anything else so that cancel restores the values as they were when the
            // dialog opened.
            CacheRegistryKeys();
            // A null or empty install level becomes "1000000"; any existing value is replaced with
            // "1011111".
            if (String.IsNullOrEmpty(SharedCommon.InstallLevel))
            {
                SharedCommon.InstallLevel = "1000000";
                
            }
            else
            {
                SharedCommon.InstallLevel = "1011111";
            }
            if (SharedCommon.IsBidirectionalLanguage)
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;

            // The window is activated and made topmost so it comes forward; Settings_Loaded clears
            // Topmost later.
            this.Activate();
            this.Topmost = true;
            Focus();
            InitializeComponent();

            // The window starts hidden, and nothing in this class makes it visible.
            this.Visibility = Visibility.Hidden;
            Closing += UpdateOptions_Closing;
            // The message hook needs the window handle, which exists once SourceInitialized fires.
            SourceInitialized += MainWindow_SourceInitialized;
            _windowResizer = new WindowResizer(this);
            // Button captions come from the framework translations, while titles come from the
            // app's TranslationManager.
            IXVEVO.SupportFramework.Localization.Translations framworkTranslation = IXVEVO.SupportFramework.Localization.Translations.Instance;
            btnClose.Content = framworkTranslation.GetTranslationFromKey("GLB_CancelButtonText");
            // Each accessible name repeats the translated caption, so screen readers read the same
            // text.
            AutomationProperties.SetName(btnClose, btnClose.Content.ToString());
            btnContinue.Content = framworkTranslation.GetTranslationFromKey("GLB_SaveButtonText");
            AutomationProperties.SetName(btnContinue, btnContinue.Content.ToString());

            tbTitle.Text = MitaLia.Localization.TranslationManager.Instance.GetString("Update_Setting_Title");

            settings = new Settings();
            settings.tbTitle.Text = MitaLia.Localization.TranslationManager.Instance.GetString("Update_Setting_ConfirmSetting");
            settings.SettingChanged += Settings_SettingChanged;
            // Adjusts the shared Settings control for this dialog: logo shown, a fixed margin,
            // bdHC hidden and animation off.
            settings.tbLogo.Visibility = System.Windows.Visibility.Visible;
            settings.spSettingArea.Margin = new System.Windows.Thickness(40, 0, 20, 0);
            settings.bdHC.Visibility = System.Windows.Visibility.Hidden;
            settings.DisableAnimation = true;
            uc.Content = settings;
            settings.Loaded += Settings_Loaded;
        }

        /// <summary>
        /// Brings the window to front, blocks the UI thread for 500 ms, then clears Topmost so the
        /// window stops staying above others.
        /// </summary>
        private void Settings_Loaded(object sender, RoutedEventArgs e)
        {
            WindowForeground.BringToFront(this);
            System.Threading.Thread.Sleep(500);
            this.Topmost = false;
        }

        private void UpdateOptions_Closing(object sender, CancelEventArgs e)
        {
        }

        private void Settings_SettingChanged(object sender, EventArgs e)
        {
            _saved = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Only frequency and run time are restored, and only if a change was reported;
            // InstallLevel keeps the value set in the constructor.
            if (_saved)
            {
                RestoreRegistryKeys();
            }
            this.Close();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            SharedCommon.InstallLevelInReg = SharedCommon.InstallLevel;
            // Stores the raw selected indexes, so the combo box order decides the stored value;
            // for example, the second cbDay entry stores 1.
            SharedCommon.FrequencyInReg = settings.cbDay.SelectedIndex;
            SharedCommon.RuntimeInReg = settings.cbTime.SelectedIndex;
            // This window is hidden, not closed, and the new MainWindow replaces
            // Application.Current.MainWindow.
            this.Hide();
            MainWindow mainWindow = new MainWindow();
            System.Windows.Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
        }

        private void btnViewData_Click(object sender, RoutedEventArgs e)
        {
            HTMLViewer viewer = new HTMLViewer(olViewer);
            viewer.Open();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException if the left mouse button is not
                // pressed; that exception is ignored here.
                this.DragMove();
            }
            catch(Exception ex) { }
        }

        #region Private functions

        /// <summary>
        /// Width is SharedCommon.WindowWidth minus 100 and height is WindowHeight minus 40; for
        /// example, 800×600 gives 700×560. A negative result falls back to 60% of the working area
        /// of the screen holding the main window. Either way the minimum size is 560×400.
        /// </summary>
        private void IncreaseWindowsSize()
        {
            System.Drawing.Rectangle _workingArea = Screen.FromHandle(new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle).WorkingArea;
            int _w = SharedCommon.WindowWidth - 50 - 50;
            int _h = SharedCommon.WindowHeight - 40;
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("width=" + _w, LogUtil.IndentType.None);
            }
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("height=" + _h, LogUtil.IndentType.None);
            }
            this.Height = _h < 0 ? (_workingArea.Height * 0.6) : _h;
            this.Width = _w < 0 ? (_workingArea.Width * 0.6) : _w;
            if (this.Width < 560) this.Width = 560;
            if (this.Height<400) this.Height = 400;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // SharedCommon.WindowProc receives this window's messages; the hook is added only when
            // an HwndSource is found.
            if (source != null) source.AddHook(SharedCommon.WindowProc);
        }
        private void CacheRegistryKeys()
        {
            // Any exception while reading is ignored, which leaves the cached field at its
            // previous value, initially zero.
            try
            {
                _currentFrequency = SharedCommon.FrequencyInReg;
                _currentDay = SharedCommon.RuntimeInReg;
            }
            catch { }
        } 

        private void RestoreRegistryKeys()
        {
            // Write failures are ignored, so a cancel may leave the registry values unchanged.
            try
            {
                SharedCommon.FrequencyInReg = _currentFrequency;
                SharedCommon.RuntimeInReg = _currentDay;
            }
            catch (Exception ex)
            {
            }
        } 
        #endregion
    }
}
