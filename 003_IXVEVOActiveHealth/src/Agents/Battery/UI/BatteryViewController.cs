/*
 * Supplies battery views through IAgentViewController. It creates one DataSource of
 * BatteryDataClass and reads the installed battery count from its first entry. It then hands that
 * same data source and an index to each small or expanded control it creates. ViewCount reports
 * the count, and both view getters throw for an index at or above it.
 */
using System;
using System.Windows;
using IXVEVO.ActiveHealth.API;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.DataClasses.Battery;
using System.Windows.Controls;
using IXVEVO.ActiveHealth.Agents.Battery.UI;
using ActiveHealthBatteryAgent.UI;

namespace IXVEVO.ActiveHealth.Agents.Battery.UI
{
    /// <summary>
    /// View controller
    /// </summary>
    public class BatteryViewController : IAgentViewController
    {
        /// <summary>
        /// Shared by every control this controller creates.
        /// </summary>
        private DataSource<BatteryDataClass> _batteryDataSource;
        private int _batteryCount;

        /// <summary>
        /// Validate data sources
        /// </summary>
        public BatteryViewController()
        {
            _batteryDataSource = new DataSource<BatteryDataClass>();
            // With an empty data source the count stays 0, so ViewCount is 0 and any non-negative
            // index is rejected.
            if (_batteryDataSource.Count > 0)
            {
                // The count is taken from element 0 only.
                _batteryCount = _batteryDataSource[0].InstalledCount;
            }
        }

        public int ViewCount
        {
            get { return _batteryCount; }
        }

        /// <summary>
        /// Get the small form view
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public UserControl GetSmallView(int index)
        {
            // Each call builds a new control and does not reuse an earlier one.
            if (index >= _batteryCount)
            {
                throw new ArgumentOutOfRangeException("UI with index " + index + " requested, but the number of views is " + _batteryCount);
            }
            return new BatterySmallControl(_batteryDataSource, index);
        }

        /// <summary>
        /// Get full form view
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public UserControl GetExpandedView(int index)
        {
            if (index >= _batteryCount)
            {
                throw new ArgumentOutOfRangeException("UI with index " + index + " requested, but the number of views is " + _batteryCount);
            }
            return new BatteryControl(_batteryDataSource, index);
        }
    }
}
