using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JalleTro.Resources.Controls
{
    /// <summary>
    /// default window control.
    /// use imbedded attribute
    /// 
    /// </summary>
    public class WindowControl : ContentControl
    {
        #region Fields

        /// <summary>
        /// The "Text" name passed here must match the CLR property below, because XAML bindings and
        /// styles resolve the property by this string.
        /// </summary>
        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(WindowControl));

        public static DependencyProperty GoldTextProperty =
            DependencyProperty.Register("GoldText", typeof(string), typeof(WindowControl));


        /// <summary>
        /// Header content
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty =
            DependencyProperty.Register("HeaderContent", typeof(UIElement), typeof(WindowControl));

        /// <summary>
        /// Footer content
        /// </summary>
        public static readonly DependencyProperty FooterContentProperty =
            DependencyProperty.Register("FooterContent", typeof(UIElement), typeof(WindowControl));

        /// <summary>
        /// Overlay content
        /// </summary>
        public static readonly DependencyProperty OverlayContentProperty =
            DependencyProperty.Register("OverlayContent", typeof(UIElement), typeof(WindowControl));

        /// <summary>
        /// Overlay margin
        /// </summary>
        public static readonly DependencyProperty OverlayMarginProperty =
            DependencyProperty.Register("OverlayMargin", typeof(Thickness), typeof(WindowControl));

        /// <summary>
        /// OverlayMaxWidth
        /// </summary>
        public static readonly DependencyProperty OverlayMaxWidthProperty =
            DependencyProperty.Register("OverlayMaxWidth", typeof(double), typeof(WindowControl));

        /// <summary>
        /// OverlayMinWidth
        /// </summary>
        public static readonly DependencyProperty OverlayMinWidthProperty =
            DependencyProperty.Register("OverlayMinWidth", typeof(double), typeof(WindowControl));

        /// <summary>
        /// OverlayVisibility
        /// </summary>
        public static readonly DependencyProperty OverlayVisibilityProperty =
            DependencyProperty.Register("OverlayVisibility", typeof(Visibility), typeof(WindowControl));

        /// <summary>
        /// Gold red box margin
        /// </summary>
        public static readonly DependencyProperty GoldBoxMarginProperty =
            DependencyProperty.Register("GoldBoxMargin", typeof(Thickness), typeof(WindowControl));

        /// <summary>
        /// Gold box contents margin
        /// </summary>
        public static readonly DependencyProperty GoldBoxContentsMarginProperty =
            DependencyProperty.Register("GoldBoxContentsMargin", typeof(Thickness), typeof(WindowControl));

        /// <summary>
        /// Header object margin
        /// </summary>
        public static readonly DependencyProperty HeaderMarginProperty =
            DependencyProperty.Register("HeaderMargin", typeof(Thickness), typeof(WindowControl));

        /// <summary>
        /// Footer content margin
        /// </summary>
        public static readonly DependencyProperty FooterMarginProperty =
            DependencyProperty.Register("FooterMargin", typeof(Thickness), typeof(WindowControl));

        /// <summary>
        /// GradientFill
        /// </summary>
        public static readonly DependencyProperty GradientFillProperty =
            DependencyProperty.Register("GradientFill", typeof(bool), typeof(WindowControl));

        /// <summary>
        /// moveable Elements - list
        /// </summary>
        private string[] moveableElementsList = { "grdTitle", "rectOrange", "rectGreenHead", "rectWhiteBody", "PsdLayer", "rectShadow" };

        /// <summary>
        /// ShowXButton - makes visible the tiny "X" in the top right corner.
        /// </summary>
        public static readonly DependencyProperty ShowXButtonProperty =
            DependencyProperty.Register("ShowXButton", typeof(bool), typeof(WindowControl));

        /// <summary>
        /// XButtonToolTip - tool tip for the "X" mentioned above
        /// </summary>
        public static readonly DependencyProperty XButtonToolTipProperty =
            DependencyProperty.Register("XButtonToolTip", typeof(string), typeof(WindowControl));

        /// <summary>
        /// ShowSilverBox - toggles the visibility of the "silver/dark" gradient box in the main window
        /// </summary>
        public static readonly DependencyProperty ShowSilverBoxProperty =
            DependencyProperty.Register("ShowSilverBox", typeof(Visibility), typeof(WindowControl));







        #endregion

        #region Properties

        /// <summary>
        /// Text
        /// </summary>
        public string Text
        {
            // Reads the effective value, so a binding, style or template value is returned when no
            // local value was set.
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string GoldText
        {
            get { return (string)GetValue(GoldTextProperty); }
            set { SetValue(GoldTextProperty, value); }
        }


        /// <summary>
        /// Header content
        /// </summary>
        public UIElement HeaderContent
        {
            get { return (UIElement)GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        /// <summary>
        /// Footer content
        /// </summary>
        public UIElement FooterContent
        {
            get { return (UIElement)GetValue(FooterContentProperty); }
            set { SetValue(FooterContentProperty, value); }
        }

        /// <summary>
        /// Overlay content
        /// </summary>
        public UIElement OverlayContent
        {
            get { return (UIElement)GetValue(OverlayContentProperty); }
            set { SetValue(OverlayContentProperty, value); }
        }

        /// <summary>
        /// Overlay margin
        /// </summary>
        public Thickness OverlayMargin
        {
            get { return (Thickness)GetValue(OverlayMarginProperty); }
            set { SetValue(OverlayMarginProperty, value); }
        }

        /// <summary>
        /// OverlayMaxWidth
        /// </summary>
        public double OverlayMaxWidth
        {
            get { return (double)GetValue(OverlayMaxWidthProperty); }
            set { SetValue(OverlayMaxWidthProperty, value); }
        }

        /// <summary>
        /// OverlayMinWidth
        /// </summary>
        public double OverlayMinWidth
        {
            get { return (double)GetValue(OverlayMinWidthProperty); }
            set { SetValue(OverlayMinWidthProperty, value); }
        }

        /// <summary>
        /// OverlayVisibility
        /// </summary>
        public Visibility OverlayVisibility
        {
            // No default value is registered, so this returns Visibility.Visible until something
            // sets it.
            get { return (Visibility)GetValue(OverlayVisibilityProperty); }
            set
            {
                // Stores the value first so bindings see it, then pushes it straight into the
                // template element as well.
                SetValue(OverlayVisibilityProperty, value);
                ((UIElement)this.Template.FindName("grdOverlay", this)).Visibility = value;
            }
        }

        /// <summary>
        /// Gold box margin
        /// </summary>
        public Thickness GoldBoxMargin
        {
            get { return (Thickness)GetValue(GoldBoxMarginProperty); }
            set { SetValue(GoldBoxMarginProperty, value); }
        }

        /// <summary>
        /// Gold box contents margin
        /// </summary>
        public Thickness GoldBoxContentsMargin
        {
            get { return (Thickness)GetValue(GoldBoxContentsMarginProperty); }
            set { SetValue(GoldBoxContentsMarginProperty, value); }
        }

        /// <summary>
        /// Header content margin
        /// </summary>
        public Thickness HeaderMargin
        {
            get { return (Thickness)GetValue(HeaderMarginProperty); }
            set { SetValue(HeaderMarginProperty, value); }
        }

        /// <summary>
        /// Footer content margin
        /// </summary>
        public Thickness FooterMargin
        {
            get { return (Thickness)GetValue(FooterMarginProperty); }
            set { SetValue(FooterMarginProperty, value); }
        }

        /// <summary>
        /// GradientFill
        /// </summary>
        public bool GradientFill
        {
            get { return (bool)GetValue(GradientFillProperty); }
            set { SetValue(GradientFillProperty, value); }
        }

        /// <summary>
        /// The list of objects that can be moved
        /// </summary>
        public IEnumerable MoveableElements
        {
            // The template must be applied before enumerating; FindName on a template that is not
            // yet applied yields nothing usable.
            get
            {
                foreach (string name in moveableElementsList)
                {
                    // A name that is missing from the template gives null here, and the cast to
                    // FrameworkElement does not fail on null.
                    FrameworkElement obj = (FrameworkElement)this.Template.FindName(name, this);
                    // The test is on the name taken from the fixed list, not on the element found,
                    // so null elements for missing names are still yielded.
                    if (name != null)
                        yield return this.Template.FindName(name, this);
                }
            }
        }

        /// <summary>
        /// The element named "btnExit" in the top right of the interface.
        /// </summary>
        public System.Windows.Controls.Grid ExitButton
        {
            // Returns null if the template has no "btnExit" element or has not been applied; the
            // cast also requires that element to be a Grid.
            get { return (System.Windows.Controls.Grid)this.Template.FindName("btnExit", this); }
        }

        /// <summary>
        /// ShowXButton - makes visible the tiny "X" in the top right corner.
        /// </summary>
        public bool ShowXButton
        {
            get { return (bool)GetValue(ShowXButtonProperty); }
            set { SetValue(ShowXButtonProperty, value); }
        }

        /// <summary>
        /// XButtonToolTip - tool tip for the "X" mentioned above
        /// </summary>
        public string XButtonToolTip
        {
            get { return (string)GetValue(XButtonToolTipProperty); }
            set { SetValue(XButtonToolTipProperty, value); }
        }

        /// <summary>
        /// ShowSilverBox - toggles the visibility of the "silver/dark" gradient box in the main window
        /// </summary>
        public Visibility ShowSilverBox
        {
            get { return (Visibility)GetValue(ShowSilverBoxProperty); }
            set { SetValue(ShowSilverBoxProperty, value); }
        }




        #endregion

        #region Constructor

        /// <summary>
        /// Not focusable, so the frame itself never takes keyboard focus away from the content it
        /// hosts.
        /// </summary>
        public WindowControl()
            : base() { Focusable = false; }

        #endregion

        /// <summary>
        /// Grabs the Grid called "grdOverlay" from the xaml template.  
        /// Only called from a button click event, where the button is under OverlayContent
        /// </summary>
        /// <param name="sender">
        /// This will be the button that called us, and is a child of OverlayContent.  
        /// OverlayContent was filled-in from a call from the class that wants to create 
        /// and anchor Grid to our main window.
        /// </param>
        public static void HideOverlay(DependencyObject sender)
        {
            // The walk starts at the sender itself, so the sender may be the overlay grid or any
            // element inside it.
            DependencyObject obj = sender;

            // look up the tree until we find it
            while (obj.GetType() != typeof(Grid) || ((Grid)obj).Name != "grdOverlay")
                obj = VisualTreeHelper.GetParent(obj);

            ((Grid)obj).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The handler is public so it can be attached from XAML or by the host window; only the
        /// Escape key closes the overlay.
        /// </summary>
        public void WindowControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Goes through the property setter so the dependency value and the template's
                // "grdOverlay" grid both change together.
                OverlayVisibility = Visibility.Collapsed;
            }
        }
    }
}
