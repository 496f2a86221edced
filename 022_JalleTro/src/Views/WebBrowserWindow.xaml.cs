/*
 * Hosts a WinForms WebBrowser in its own window and keeps that window placed over a
 * FrameworkElement of the owning window, following the owner's moves and visibility and the
 * target's size. Once the loaded document is complete, it focuses the page, watches the page's
 * keys and raises DomLoaded. If that setup throws, it reports failure to the owner and closes
 * itself.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using static JalleTro.Utils.Common;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace JalleTro.Views
{
    /// <summary>
    /// Interaction logic for WebBrowserWindow.xaml
    /// </summary>
    public partial class WebBrowserWindow : Window
    {
        public WebBrowser WebBrowser => this.wbMain;
        /// <summary>
        /// Set only when the placement target's window is a PrinterLowInkMainView; it is used to
        /// report a failed document setup.
        /// </summary>
        private PrinterLowInkMainView _owner;
        private FrameworkElement _placementTarget;
        public event EventHandler DomLoaded;

        public WebBrowserWindow(FrameworkElement placementTarget)
        {
            {
                InitializeComponent();
                this._placementTarget = placementTarget;
                // The owner is taken from the placement target's window, and the handlers below
                // use it directly.
                var owner = Window.GetWindow(placementTarget);
                this._owner = owner as PrinterLowInkMainView;
                // These handlers are removed when this window closes.
                EventHandler locationChanged = (e, s) =>
                {
                    OnSizeLocationChanged();
                };
                owner.LocationChanged += locationChanged;
                SizeChangedEventHandler sizeChanged = (e, s) =>
                {
                    OnSizeLocationChanged();
                };
                this._placementTarget.SizeChanged += sizeChanged;
                // Script errors, the context menu, drag-and-drop and scroll bars are turned off
                // for the hosted page.
                wbMain.ScriptErrorsSuppressed = true;
                wbMain.Navigating += WbMain_Navigating;
                wbMain.DocumentCompleted += WbMain_DocumentCompleted;
                wbMain.IsWebBrowserContextMenuEnabled = false;
                wbMain.AllowWebBrowserDrop = false;
                wbMain.ScrollBarsEnabled = false;
                // WPF rejects an Owner that has not been shown yet, so for an invisible owner this
                // window stays unowned and hidden. visibleChanged sets the owner later.
                if (owner.IsVisible)
                    this.Owner = owner;
                else
                    this.Hide();
                DependencyPropertyChangedEventHandler visibleChanged = (e, s) =>
                {
                    try
                    {
                        if (owner.IsVisible)
                        {
                            this.Owner = owner;
                            this.OnSizeLocationChanged();
                        }
                        else
                            this.Hide();
                    }
                    catch
                    {
                    }
                };
                owner.IsVisibleChanged += visibleChanged;
                // Handlers on the owner and the target are removed when this window closes, so a
                // closed window stops following them.
                this.Closed += (e, s) =>
                {
                    owner.LocationChanged -= locationChanged;
                    this._placementTarget.SizeChanged -= sizeChanged;
                    owner.IsVisibleChanged -= visibleChanged;
                };
            }
        }

        private void WbMain_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Ignores DocumentCompleted calls made while the control's ReadyState is not yet
            // Complete.
            if (wbMain.ReadyState != WebBrowserReadyState.Complete)
                return;
            try
            {
                HtmlDocument document = wbMain.Document;
                wbMain.Focus();
                document.Body.Focus();
                // Key presses inside the page go to Body_KeyDown.
                document.Body.KeyDown += Body_KeyDown;
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage(exp.Message, DebugLog.IndentType.None);
                // A failure here reports an unsuccessful load to the owner and closes this window.
                this._owner.OnWebBrowserCompleted(false);
                Close();
                return;
            }
            // DomLoaded is raised with a null sender.
            this.DomLoaded?.Invoke(null, EventArgs.Empty);          
        }

        private void WbMain_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
        }

        #region Silent Screenshot

        /// <summary>
        /// Synchronize WbMain location and size with MainContentControl
        /// </summary>
        public void OnSizeLocationChanged()
        {
            try
            {
                // The target's origin in the owner's coordinates and its actual size, both in
                // DIPs, are converted to device pixels; at 150% DPI, (20, 40) becomes (30, 60).
                // The origin is then turned into a screen position from the owner's handle and
                // passed to MoveWindow.
                System.Windows.Point p = this._placementTarget.TranslatePoint(new System.Windows.Point(), this.Owner);
                System.Windows.Point s = new System.Windows.Point(this._placementTarget.ActualWidth, this._placementTarget.ActualHeight);
                var osource = (System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(this.Owner); 
                var ohwndTarget = osource.CompositionTarget;
                p = ohwndTarget.TransformToDevice.Transform(p);
                s = ohwndTarget.TransformToDevice.Transform(s);
  
                Win32.POINT point = new Win32.POINT(p);
                Win32.ClientToScreen(osource.Handle, ref point);
                Win32.POINT WH = new Win32.POINT(s);
                Win32.MoveWindow(((System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(this)).Handle, point.X, point.Y, WH.X, WH.Y, true);
            }
            catch (Exception)
            {
                // Any failure in these steps leaves the window where it is.
                return;
            }
        }

        private void Body_KeyDown(object sender, HtmlElementEventArgs e)
        {
            // Cancels the page's default handling of key code 116.
            if (e.KeyPressedCode == 116)
            {
                e.ReturnValue = false;
            }
            // Alt+F4 inside the page closes the owner window rather than only this one.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.KeyPressedCode == 115) //alt+F4
            {
                this.Owner.Close();
            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // While Alt is held, WPF reports F4 in SystemKey rather than in Key.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                this.Owner.Close();
            }
        }
        #endregion Silent Screenshot
    }
}
