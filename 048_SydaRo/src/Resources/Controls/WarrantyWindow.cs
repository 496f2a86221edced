using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SydaRo.Views;

namespace SydaRo.Resources.Controls
{
    /// <summary>
    /// The dashboard's frame: a title bar that drags the window, an exit button, the content, and
    /// an overlay that covers the content while a popup is open. Its template is in App.xaml.
    /// </summary>
    public class WarrantyWindow : ContentControl
    {
        /// <summary>The warranty stage that a product's row shows; the stages run in this order.</summary>
        public enum StatusType
        {
            None,
            WaitLoading,
            ErrorMessage,
            InWarranty,
            InWarrantyStatusOnly,
            PostWarranty,
            PostWarrantyStatusOnly,
            SecondCP,
            SecondCPStatusOnly,
            OutOfWarranty,
            OOWStatusOnly
        }

        public static readonly DependencyProperty OverlayVisibilityProperty =
            DependencyProperty.Register("OverlayVisibility", typeof(Visibility), typeof(WarrantyWindow), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ShowXButtonProperty =
            DependencyProperty.Register("ShowXButton", typeof(bool), typeof(WarrantyWindow), new PropertyMetadata(false));

        public Visibility OverlayVisibility
        {
            get { return (Visibility)GetValue(OverlayVisibilityProperty); }
            set { SetValue(OverlayVisibilityProperty, value); }
        }

        public bool ShowXButton
        {
            get { return (bool)GetValue(ShowXButtonProperty); }
            set { SetValue(ShowXButtonProperty, value); }
        }

        public FrameworkElement ExitButton
        {
            get { return (FrameworkElement)Template.FindName("btnExit", this); }
        }

        public IEnumerable MoveableElements
        {
            get { yield return Template.FindName("grdTitle", this); }
        }

        /// <summary>Escape closes the window, as the exit button does.</summary>
        public void WarrantyWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Window.GetWindow(this)?.Close();
        }

        /// <summary>Hides a popup of the dashboard and the overlay under it.</summary>
        public static void HideOverlay(FrameworkElement popup)
        {
            popup.Visibility = Visibility.Collapsed;
            if (Window.GetWindow(popup) is Dashboard dashboard)
                dashboard.WarrantyWindowInstance.OverlayVisibility = Visibility.Collapsed;
        }
    }
}
