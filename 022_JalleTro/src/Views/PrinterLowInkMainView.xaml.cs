/*
 * Shows the low-ink reminder window and fills its content area with an HTML offer, which is
 * rendered in a separate WebBrowserWindow placed over MainContentControl. SetProductOffer starts
 * the load through InitWebBrowserWindow. When the browser DOM is ready, Wbo_DomLoaded starts a
 * one-second DispatcherTimer whose ticks poll the page until the "mastiffOffer" element has text
 * or MastiffTimeOut ticks pass. The tick then reads size and error inputs from the page and calls
 * OnWebBrowserCompleted, which updates the view model, shows the window and sizes the content to
 * the offer. The fields wbo, dispatcherTimer, ticksNumber, inProgress and offerWidth hold the
 * state that these steps share.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using JalleTro.Models;
using JalleTro.Resources.UserControls;
using JalleTro.Utils;
using static JalleTro.Utils.Common;
using JalleTro.ViewModel;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Collections.Generic;

namespace JalleTro.Views
{
    /// <summary>
    /// Interaction logic for PrinterLowInkMainView.xaml
    /// </summary>
    public partial class PrinterLowInkMainView : Window
    {
        /// <summary>
        /// Indicates whether the Reminder window is closing due to
        /// user's action.
        /// </summary>
        public bool UserClosingFromUI = false;

        /// <summary>
        /// Separate window that hosts the offer's WebBrowser. InitWebBrowserWindow creates it when
        /// needed, and the field is set back to null whenever that window is closed or released.
        /// </summary>
        private WebBrowserWindow wbo = null;
        private ReminderStatusVM _dataContext { get; set; }
        /// <summary>
        /// Polling timer. InitWebBrowserWindow creates it and Wbo_DomLoaded starts it. It is
        /// stopped and set to null when a tick finishes or when the tick count passes
        /// MastiffTimeOut.
        /// </summary>
        private DispatcherTimer dispatcherTimer = null;
        /// <summary>
        /// Counts the one-second ticks since the current load began; InitWebBrowserWindow resets it
        /// to 0.
        /// </summary>
        private int ticksNumber = 0;
        /// <summary>
        /// Offer width in DIPs, read from the page's offerWidth input plus 15.
        /// OnWebBrowserCompleted uses the 500 default when the page supplies no usable width.
        /// </summary>
        private double offerWidth = 500;
        /// <summary>
        /// Set when a tick starts the completion steps, so that later ticks return early;
        /// InitWebBrowserWindow resets it for each new load.
        /// </summary>
        private bool inProgress = false;
        /// <summary>
        /// False from SetProductOffer until OnWebBrowserCompleted gets past its WindowsEnding
        /// check.
        /// </summary>
        public bool WebBrowserCompleted = true;

        public PrinterLowInkMainView()
        {
            InitializeComponent();
            // The same ReminderStatusVM instance serves as the binding source and as the object
            // the offer code later updates through _dataContext.
            this.DataContext = _dataContext = new ReminderStatusVM();
            this.txtPrinterLowInkMainViewTitle.ShowXButton = true;
        }

        #region Event Handlers

        private void ExitButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Set before Close so that Window_Closing treats this as a user close and does not
            // follow the HandleClose(true) here with a HandleClose(false).
            UserClosingFromUI = true;
            Common.AppInstance.HandleClose(true);
            this.Close();
            Common.AppInstance.Shutdown();
            return;
        }

        /// <summary>
        /// For TxtNoThanksNotInterested TextBlock.
        /// When touch users click No Thanks, quit the app and never show again. IPGLP-3021
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtNoThanksNotInterested_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.AppInstance.HandleUserOptions(UserOptions.NoThanksDontRemindMe);
        }

        /// <summary>
        /// For TxtFeedBack TextBlock.
        /// Open FeedBack Window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtFeedBack_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            feedbackPopup.Visibility = Visibility.Visible;
            this.txtPrinterLowInkMainViewTitle.OverlayVisibility = Visibility.Visible;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing can fire for a window that never loaded; in that case nothing is reported or
            // released.
            if (!this.IsLoaded)
                return;
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ReminderStatus_Closing: UserClosingFromUI= " + this.UserClosingFromUI.ToString(), DebugLog.IndentType.None);
            }
            // A close that comes neither from the exit button nor from Windows ending is reported
            // as HandleClose(false). The exit button has already reported HandleClose(true).
            if (!Common.AppInstance.WindowsEnding && !this.UserClosingFromUI)
            {
                Common.AppInstance.HandleClose(false);
            }

            // The browser window is a separate window, so it has to be closed together with the
            // reminder.
            if (this.wbo != null)
            {
                this.wbo.Close();
            }
            this.wbo = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Pressing the left button on any of these elements lets the user drag the window
            // through Move_Main.
            List<System.Windows.FrameworkElement> list = new List<System.Windows.FrameworkElement>
            {
                txtProductName,
                txtLowInkTitle,
                grdInkLevel,
                MainContentControl
            };
            foreach (System.Windows.FrameworkElement feItem in list)
            {
                feItem.MouseLeftButtonDown += Move_Main;
            }

            foreach (System.Windows.FrameworkElement feItem in this.txtPrinterLowInkMainViewTitle.MoveableElements)
            {
                // If subscribing one title element fails, the error is ignored so the remaining
                // elements still get the handler.
                try
                {
                    feItem.MouseLeftButtonDown += Move_Main;
                }
                catch (Exception)
                {
                }
            }
            this.txtPrinterLowInkMainViewTitle.ExitButton.MouseLeftButtonUp += ExitButton_MouseLeftButtonUp;
            // Key releases anywhere in the window are passed to the title control's handler.
            this.KeyUp += txtPrinterLowInkMainViewTitle.WindowControl_KeyUp;
        }

        private void Move_Main(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // down, and that case is swallowed here.
                this.DragMove();
            }
            catch
            {
                ;
            }
        }

        #endregion

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // PresentationSource is null until the window has an HWND; in that case the window is
            // not repositioned.
            var source = System.Windows.PresentationSource.FromVisual(this);
            if (source != null)
            {
                // Only if AutoPositionWindow not set to false 
                if (Convert.ToBoolean(Common.PrinterLowInkRegKey.GetValue("AutoPositionWindow", "True")))
                {
                    System.Windows.Forms.Screen scr1 = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                    // Positions the window flush with the bottom-right of the working area of the
                    // screen it is on. The working-area edges are in device pixels, so they are scaled
                    // by TransformFromDevice. For example, 1920 px at 150% DPI (M11 = 0.667)
                    // becomes 1280 DIPs. Only M11 is applied, so the vertical scale is assumed to
                    // equal the horizontal one.
                    Left = scr1.WorkingArea.Right * source.CompositionTarget.TransformFromDevice.M11 - ActualWidth;
                    // The extra 6 DIPs push the window slightly below the working-area edge. The
                    // bottom working-area edge is scaled with M11, the horizontal factor.
                    Top = scr1.WorkingArea.Bottom * source.CompositionTarget.TransformFromDevice.M11 - ActualHeight + 6;
                }
            }
        }

        public void SetProductOffer()
        {
            // Marks the load as pending and switches the view model to the online offer before the
            // page exists. OnWebBrowserCompleted later confirms the result or reports failure.
            WebBrowserCompleted = false;
            _dataContext.ShowOnlineOffer = true;

            // If setup fails synchronously, failure is reported at once. Otherwise the result
            // arrives later from the timer tick.
            if (!InitWebBrowserWindow())
                OnWebBrowserCompleted(false);
        }

        /// <summary>
        /// Returns true once the page text has been handed to the browser. It returns false when
        /// there is no network, the registry key cannot be created, the HTML is empty or any step
        /// throws. The empty-HTML path and the exception paths also release the browser window.
        /// </summary>
        private bool InitWebBrowserWindow()
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Start InitWebBrowserWindow", DebugLog.IndentType.None);
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;
            try
            {
                // Writes under HKCU, which needs no elevation. Any
                // exception lands in the outer catch and reports failure.
                using (var bwkey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION"))
                {
                    if (bwkey == null)
                        return false;
                    // Sets a browser emulation value for the two named executables in the
                    // FEATURE_BROWSER_EMULATION key before the WebBrowser loads the page.
                    bwkey.SetValue("WCTestSimulator.exe", 11000, RegistryValueKind.DWord);
                    bwkey.SetValue("JalleTro.exe", 11000, RegistryValueKind.DWord);
                }
                try
                {

                    // A browser window kept from an earlier call is reused, so DomLoaded is
                    // subscribed only when the window is created.
                    if (this.wbo == null)
                    {
                        this.wbo = new WebBrowserWindow(this.MainContentControl);
                        wbo.DomLoaded += Wbo_DomLoaded;
                    }
                    string htmlText = new HtmlText().GetHtmlText(); // load the html
                    if (string.IsNullOrEmpty(htmlText))
                    {
                        // Any already created WebBrowserWindow is closed and released here.
                        ReleaseWebBrowserWindow();
                        return false;
                    }
                    // VMBuilder fills in the HtmlText page with values for the current product and
                    // rewrites htmlText through ref.
                    VMBuilder.UpdateHtmlText(Common.AppInstance.CurrentProduct, ref htmlText); // replace vm values in html

                    // The timer is only created here. Wbo_DomLoaded sets its interval and starts
                    // it once the document is ready.
                    if (this.dispatcherTimer == null)
                    {
                        this.dispatcherTimer = new DispatcherTimer();
                    }
                    // Resetting these values before DocumentText is assigned starts a fresh poll
                    // for this page.
                    this.ticksNumber = 0;
                    this.inProgress = false;
                    // Assigning DocumentText starts the load. Completion arrives through
                    // WebBrowserWindow's DocumentCompleted handler and its DomLoaded event.
                    this.wbo.WebBrowser.DocumentText = htmlText;

                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("End InitWebBrowserWindow: " + htmlText, DebugLog.IndentType.None);

                }
                catch (Exception exp)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("InitWebBrowserWindow: " + exp.ToString(), DebugLog.IndentType.None);
                    ReleaseWebBrowserWindow();
                    return false;
                }
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("InitWebBrowserWindow: " + exp.ToString(), DebugLog.IndentType.None);
                ReleaseWebBrowserWindow();
                return false;
            }
            return true;
        }

        private void ReleaseWebBrowserWindow()
        {
            // The field is cleared before Close so that any code reached during closing already
            // sees no browser window. Unsubscribing keeps the released window from starting the
            // timer.
            var w = this.wbo;
            this.wbo = null;
            if (w != null)
            {
                w.DomLoaded -= Wbo_DomLoaded;
                w.Close();
            }
        }

        private void Wbo_DomLoaded(object sender, EventArgs e)
        {
            // If the timer has already been released, a late DomLoaded starts nothing.
            if (this.dispatcherTimer != null)
            {
                this.dispatcherTimer.Tick += dispatcherTimer_Tick;
                // Polls once per second, so MastiffTimeOut is effectively a count of seconds.
                this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                this.dispatcherTimer.Start();
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            ticksNumber++;
            // Once the count exceeds MastiffTimeOut, the timer is stopped and dropped without
            // calling OnWebBrowserCompleted.
            if (ticksNumber > LocalConstants.MastiffTimeOut)
            {
                if (this.dispatcherTimer != null)
                    this.dispatcherTimer.Stop();
                this.dispatcherTimer = null;
                return;
            }

            bool bTimeout = false;
            try
            {
                HtmlDocument document = wbo.WebBrowser.Document;
                var mastiffElem = document?.GetElementById("mastiffOffer");
                // The offer counts as present only when mastiffOffer exists and its text is not
                // blank. Until then each tick returns and waits. At tick MastiffTimeOut (for
                // example tick 30 when the limit is 30), the page is treated as timed out and the
                // steps below still run with bTimeout set.
                if (mastiffElem?.InnerText == null || mastiffElem?.InnerText?.Trim() == string.Empty)
                {
                    if (ticksNumber >= LocalConstants.MastiffTimeOut)
                        bTimeout = true;
                    else
                        return;
                }
                // Keeps the completion steps below from running again while inProgress remains
                // set.
                if (this.inProgress)
                    return;
                this.inProgress = true;
                // On timeout, the error starts as "No mastiff content", and the inputs below may
                // replace it.
                string mastiffError = bTimeout ? "No mastiff content" : "";
                if (!bTimeout)
                {
                    // The CTA element's markup is handed to CTAButton.Instance, and its click is
                    // routed to offerCTAButton_Click.
                    var ctaButton = document.GetElementById("btn_OfferCTA");
                    if (ctaButton != null)
                    {
                        CTAButton.Instance.SetOutHtml(ctaButton.OuterHtml);
                        ctaButton.Click += offerCTAButton_Click;
                    }
                }
                // Inputs identified by id carry the offer size and error details. An id that
                // matches no case is ignored.
                var inputs = document.GetElementsByTagName("input");
                foreach (HtmlElement input in inputs)
                {
                    var name = input.GetAttribute("id");
                    var value = input.GetAttribute("value");
                    switch (name)
                    {
                        case "offerHeight":
                            try
                            {
                                if (bTimeout)
                                    break;
                                // A NumberFormatInfo with "." as decimal separator parses values
                                // such as "312.5" the same way under any culture. Empty, "null" or
                                // unparsable values leave the sizes unchanged.
                                NumberFormatInfo nfi = new NumberFormatInfo();
                                nfi.NumberDecimalSeparator = ".";
                                if (string.IsNullOrEmpty(value) || value == "null")
                                    break;
                                // 12 DIPs are added to the page height for both the browser window
                                // and MainContentControl; for example, 240 becomes 252.
                                double height = Convert.ToDouble(value, nfi);
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    wbo.Height = height + 12;
                                    this.MainContentControl.Height = height + 12;
                                });
                            }
                            catch
                            {
                            }
                            break;
                        case "offerWidth":
                            try
                            {
                                if (bTimeout)
                                    break;
                                NumberFormatInfo nfi = new NumberFormatInfo();
                                nfi.NumberDecimalSeparator = ".";
                                if (string.IsNullOrEmpty(value) || value == "null")
                                    break;
                                // 15 is added to the page width, so "480" gives an offerWidth of
                                // 495. OnWebBrowserCompleted later divides this by the DPI scale.
                                offerWidth = Convert.ToDouble(value, nfi) + 15;
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    wbo.Width = offerWidth;
                                    this.MainContentControl.Width = offerWidth;
                                });
                            }
                            catch
                            {
                            }
                            break;
                        case "errorCode":
                            try
                            {
                                // Any non-empty errorCode replaces mastiffError, even when the
                                // offer loaded.
                                if (string.IsNullOrEmpty(value))
                                    break;
                                mastiffError = value;
                            }
                            catch
                            {
                            }
                            break;
                        case "errorMessage":
                            try
                            {
                                // errorMessage is used only while mastiffError still holds the
                                // timeout text, so a non-empty errorCode listed earlier takes
                                // precedence. The order of the inputs decides which value wins.
                                if (string.IsNullOrEmpty(value) || mastiffError != "No mastiff content")
                                    break;
                                mastiffError = value;
                            }
                            catch
                            {
                            }
                            break;
                    }
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("mastiffError:" + mastiffError, DebugLog.IndentType.None);
                }
                // Errors are recorded in metrics only on timeout. A loaded offer does not report
                // its errorCode here.
                if (bTimeout)
                    Common.AppInstance.MetricsObj.AddMastiffError(mastiffError);

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Success means the offer text appeared before the timeout.
                    OnWebBrowserCompleted(!bTimeout);
                });
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("dispatcherTimer_Tick: " + exp.ToString(), DebugLog.IndentType.None);
                // Any exception while reading the page counts as a failed load.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    OnWebBrowserCompleted(false);
                });
            }
            // Whatever the outcome, the timer is stopped after the first tick that reaches this
            // point, so each load is reported once.
            if (this.dispatcherTimer != null)
                this.dispatcherTimer.Stop();
            this.dispatcherTimer = null;
        }

        /// <summary>
        /// Receives the load result from the timer tick, from SetProductOffer when setup fails, and
        /// from WebBrowserWindow when the document setup fails. It does nothing once Windows is
        /// ending.
        /// </summary>
        public void OnWebBrowserCompleted(bool success)
        {
            if (Common.AppInstance.WindowsEnding)
                return;
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("OnWebBrowserCompleted: " + success.ToString(), DebugLog.IndentType.None);
            bool bMastiff = success;

            // MastiffReady also decides whether FeedbackPopup_IsVisibleChanged shows the browser
            // window again.
            Common.AppInstance.MastiffReady = success;
            // On success, the view model switches to the online offer only and the title's silver
            // box is collapsed. On failure these settings stay as they were.
            if (success)
            {
                _dataContext.ShowOnlineOffer = true;
                _dataContext.ShowOfflineOffer = false;
                _dataContext.UpgradeOrExtend = string.Empty;
                this.txtPrinterLowInkMainViewTitle.ShowSilverBox = System.Windows.Visibility.Collapsed;
            }

            this.WebBrowserCompleted = true;
            // The scale stays at 1 unless the offer loaded and a browser window exists, because
            // only that path sizes the content.
            Scale scale = new Scale(1, 1);
            if (bMastiff && this.wbo != null)
            {
                scale = this.GetScale();
            }
            if (bMastiff && this.wbo != null)
            {
                // A hidden reminder is made visible as a topmost window that is kept out of the
                // taskbar.
                if (this.Visibility != Visibility.Visible)
                {
                    this.Visibility = Visibility.Visible;
                    this.ShowInTaskbar = false;
                    this.Topmost = true;
                }
                // offerWidth is divided by the horizontal DPI scale and padded by 15. At 144 DPI
                // (scale 1.5), an offerWidth of 495 gives 345.
                double w = offerWidth / scale.ScaleX + 15;
                this.MainContentControl.Width = w;
                this.Show();
            }
            if (bMastiff && this.wbo != null)
            {
                if (this.wbo.Visibility != Visibility.Visible)
                {
                    this.wbo.Visibility = Visibility.Visible;
                    this.wbo.Show();
                }
                try
                {
                    // The offer element's rectangle height is divided by the vertical scale and
                    // padded by 20, so 300 at scale 1.5 gives 220. If the document or element is
                    // missing, the height set by the tick is kept.
                    var rect = this.wbo.WebBrowser.Document.GetElementById("mastiffOffer").OffsetRectangle;
                    this.MainContentControl.Height = rect.Height / scale.ScaleY + 20;
                }
                catch { }
                // Realigns the browser window with MainContentControl after the size changes
                // above.
                this.wbo.OnSizeLocationChanged();
            }
        }

        private Scale GetScale()
        {
            // Reads the DPI of the screen's device context; dividing by 96 gives the scale, so 120
            // DPI gives 1.25.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return new Scale(g.DpiX / 96, g.DpiY / 96);
            }
        }

        private void offerCTAButton_Click(object sender, HtmlElementEventArgs e)
        {
            // The URL is launched before the user option is recorded.
            Common.AppInstance.LaunchURL();
            Common.AppInstance.HandleUserOptions(UserOptions.LaunchUrl);
        }

        private void FeedbackPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The browser is a separate window placed over MainContentControl. It is hidden while
            // the feedback popup is visible and shown again afterwards only if an offer loaded.
            if (feedbackPopup.IsVisible)
                wbo?.Hide();
            else if (Common.AppInstance.MastiffReady)
                wbo?.Show();
        }
    }
}
