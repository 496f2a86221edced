using System.Linq;
using System.Windows.Controls;
using IXVEVO.ActiveHealth.API;
using IXVEVO.ActiveHealth.DataClasses.Battery;

namespace ActiveHealthBatteryAgent.UI
{
    /// <summary>
    /// The small view of one battery: the newest reading's full-charge capacity as a share of
    /// its design capacity. batteryIndex is zero-based, matched against Instance like BatteryControl.
    /// </summary>
    public class BatterySmallControl : UserControl
    {
        public BatterySmallControl(DataSource<BatteryDataClass> dataSource, int batteryIndex)
        {
            var newest = dataSource.Where(battery => battery.Instance == batteryIndex + 1)
                .OrderByDescending(battery => battery.DateTime).FirstOrDefault();
            Content = new TextBlock
            {
                Text = newest == null || newest.DesignCapacity == 0 ? "-"
                    : string.Format("{0}%", 100 * newest.FullChargeCapacity / newest.DesignCapacity)
            };
        }
    }
}
