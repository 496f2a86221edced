using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Controls
{
    /// <summary>The framework's scroll viewer, whose bar shows only while needed.</summary>
    public class ScrollViewerLight : ScrollViewer
    {
        public ScrollViewerLight()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
