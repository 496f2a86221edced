using System.Windows;

namespace ObvoFen.Views.Overlays
{
    /// <summary>A window without a frame that lies over the main window, for content that WPF cannot draw over (Windows Forms hosts).</summary>
    public class WindowsFormsHostOverlay : Window
    {
        public WindowsFormsHostOverlay()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
        }
    }
}
