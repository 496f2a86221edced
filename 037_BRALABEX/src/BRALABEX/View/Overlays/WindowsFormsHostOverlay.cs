using System.Windows;

namespace BRALABEX.View.Overlays
{
    /// <summary>
    /// A window laid over the main window, for popups that must show above hosted Windows Forms
    /// content; CommonUtils keeps at most one.
    /// </summary>
    public class WindowsFormsHostOverlay : Window
    {
    }
}
