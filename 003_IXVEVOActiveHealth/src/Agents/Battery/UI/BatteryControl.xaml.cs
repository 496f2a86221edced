/*
 * Builds the view data for one battery from a data source: each record whose Instance equals
 * batteryIndex + 1 becomes a BatteryCapacity, the whole list feeds a BatteryHealthGraph, and the
 * last one in enumeration order feeds a BatteryCapacityBar. The status indicator is coloured
 * separately from the record with the latest DateTime. DataContext is set to the control itself,
 * so bindings resolve against its three properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using IXVEVO.ActiveHealth.API;
using IXVEVO.ActiveHealth.DataClasses.Battery;

namespace IXVEVO.ActiveHealth.Agents.Battery.UI
{
    /// <summary>
    /// Interaction logic for BatteryControl.xaml
    /// </summary>
    public partial class BatteryControl : UserControl
    {
        public BatteryCapacity _batteryCapacity { get; private set; }
        public BatteryHealthGraph _healthGraph { get; private set; }
        public BatteryCapacityBar _capacityBar { get; private set; }

        public BatteryControl(DataSource<BatteryDataClass> dataSource, int batteryIndex)
        {
            InitializeComponent();

            List<BatteryCapacity> healthValues = new List<BatteryCapacity>();

            // Check if data source can be read
            if (dataSource != null)
            {
                if (dataSource.Count > 0)
                {
                    BatteryCapacity lastBatteryState = new BatteryCapacity();

                    // Instance is one-based while batteryIndex is zero-based: index 0 selects
                    // Instance 1.
                    foreach (BatteryDataClass currentData in dataSource.Where(battery => battery.Instance == batteryIndex + 1))
                    {
                        lastBatteryState = new BatteryCapacity();

                        // Integer division truncates, so 4500 of 5000 gives 90 and 4999 of 5000
                        // gives 99.
                        lastBatteryState.Percentage = (currentData.FullChargeCapacity * 100) / currentData.DesignCapacity;
                        // Time and TimePeriod are fixed values and do not come from the record.
                        lastBatteryState.Time = 5;
                        lastBatteryState.TimePeriod = "months";
                        lastBatteryState.CycleCount = currentData.CycleCount;
                        lastBatteryState.OriginalCapacity = currentData.DesignCapacity;
                        lastBatteryState.CurrentCapacity = currentData.FullChargeCapacity;
                        lastBatteryState.DefaultBatteryCycles = BatteryCapacity.ParseDefaultBatteryCycles(currentData.Manufacturer);

                        healthValues.Add(lastBatteryState);
                    }
                    // Holds the last matching record in enumeration order; when nothing matched it
                    // is an empty BatteryCapacity, healthValues stays empty, and the graph and bar
                    // are left null.
                    _batteryCapacity = lastBatteryState;
                }
            }

            if (healthValues.Count > 0)
            {
                _healthGraph = new BatteryHealthGraph(healthValues);
                _capacityBar = new BatteryCapacityBar(_batteryCapacity.OriginalCapacity, _batteryCapacity.CurrentCapacity);
            } 
            // change status rect color based on last percentage

            try
            {
                // Takes the newest record by DateTime, which is not always the same record as
                // _batteryCapacity when the source is not in time order. The float math before the
                // cast truncates, so 3999 of 5000 gives 79 and shows red, while 4000 gives 80 and
                // shows green.
                var percentageInt =
                    (int)
                        dataSource
                            .Where(battery => battery.Instance == batteryIndex + 1)
                            .OrderByDescending(battery => battery.DateTime)
                            .Take(1)
                            .Select(
                                battery => 100f*battery.FullChargeCapacity/battery.DesignCapacity)
                            .First();

                // Any exception, such as First finding no matching record, is caught and leaves
                // the indicator fill unchanged.
                StatusIndicator.Fill = new SolidColorBrush(percentageInt >= 80 ?
                    Color.FromRgb(0, 255, 0) : 
                    Color.FromRgb(255, 0, 0) );
            }
            catch (Exception) { }

            DataContext = this;
        }
    }
}
