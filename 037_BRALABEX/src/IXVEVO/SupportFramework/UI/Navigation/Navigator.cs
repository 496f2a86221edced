using System.Windows;

namespace IXVEVO.SupportFramework.UI.Navigation
{
    /// <summary>
    /// Shows or hides the overlay (a popup over the current page) of the program's main window.
    /// </summary>
    public static class Navigator
    {
        /// <summary>The overlay element; the main window sets it when it opens.</summary>
        public static UIElement Overlay { get; set; }

        public static void SetOverlayVisibility(bool visible)
        {
            UIElement overlay = Overlay;
            if (overlay != null)
                overlay.Dispatcher.Invoke(() => overlay.Visibility = visible ? Visibility.Visible : Visibility.Collapsed);
        }
    }
}
