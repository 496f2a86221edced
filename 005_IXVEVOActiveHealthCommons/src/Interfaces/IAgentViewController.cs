using System.Windows.Controls;

namespace IXVEVO.ActiveHealth.Commons.Interfaces
{
    /// <summary>
    /// The views an agent shows of its data, small and expanded, by index below ViewCount.
    /// </summary>
    public interface IAgentViewController
    {
        int ViewCount { get; }
        UserControl GetSmallView(int index);
        UserControl GetExpandedView(int index);
    }
}
