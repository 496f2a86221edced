using System;
using System.Collections.Generic;
using System.Windows;
using IXVEVO.ActiveHealth.API;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.DataClasses.Battery;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Series;

namespace IXVEVO.ActiveHealth.Agents.Battery.UI
{
    /// <summary>
    /// Battery Health graph model
    /// </summary>
    public class BatteryHealthGraph
    {

        /// <summary>
        /// Set once in the constructor and never replaced afterwards.
        /// </summary>
        public PlotModel PlotArea { get; private set; }

        /// <summary>
        /// Initializer for the graph
        /// </summary>
        /// <param name="batteryEntries"></param>
        public BatteryHealthGraph(List<BatteryCapacity> batteryEntries)
        {
            PlotArea = LineGraph(batteryEntries);
        }

        /// <summary>
        /// Grapn plotter
        /// </summary>
        /// <param name="batteryEntries"></param>
        /// <returns></returns>
        public static PlotModel LineGraph(List<BatteryCapacity> batteryEntries)
        {
            //Create graph model
            var tmp = new PlotModel
            {
                PlotMargins = new OxyThickness(35, 35, 50, 60),
                PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0)
            };

            //ChargeDischargeAxis is the X axis on the bottom
            var chargeDischargeAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                MajorStep = 120,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                IsAxisVisible = true,
                AxislineStyle = LineStyle.Solid,
                TickStyle = TickStyle.None,
                TicklineColor = OxyColors.LightGray,
                AxislineColor = OxyColors.Gray,
                AxisTickToLabelDistance = 5,
                Font = "IXVEVO Simplified",
                FontSize = 10.5,
                TextColor = OxyColors.Gray
            };

            //CycleAxis is the Y axis on the left
            var cycleAxis = new LinearAxis
            {
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                IsAxisVisible = true,
                AxislineStyle = LineStyle.Solid,
                TickStyle = TickStyle.None,
                MajorStep = 25,
                AxisTickToLabelDistance = 8,
                Font = "IXVEVO Simplified",
                FontSize = 10.5,
                TextColor = OxyColors.Gray,
                AxislineColor = OxyColors.Gray,
                TicklineColor = OxyColors.LightGray
            };

            //Using blue for average smoothens the line and paints a graph which looks like an average graph
            var averageLine = new LineSeries
            {
                InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline,
                MarkerType = MarkerType.None,
                LineStyle = LineStyle.Dash,
                Color = OxyColor.Parse("#0000FF")
            };

            // Add average points to graph model
            averageLine.Points.Add(new DataPoint(0, 100));
            // The last list entry is taken as the current battery state, so an empty list throws
            // here.
            var latestBattery = batteryEntries[batteryEntries.Count - 1];
            var cycles = latestBattery.DefaultBatteryCycles;
            // The expected end capacity is 80% only when DefaultBatteryCycles is exactly 300,
            // otherwise 60%.
            var endCapacity = latestBattery.DefaultBatteryCycles == 300 ? 80 : 60;
            const int longLifeCycles = 480;
            const int standardCycles = 1450;
            // The wear curve runs (0,100) to (cycles,endCapacity) to a zero point. For example,
            // 300 cycles gives (0,100), (300,80), (480,0), and 1000 cycles gives (0,100),
            // (1000,60), (1450,0).
            averageLine.Points.Add(new DataPoint(cycles, endCapacity));
            averageLine.Points.Add(new DataPoint(endCapacity == 80 ? longLifeCycles : standardCycles, 0));

            //Using red for actual, smoothened line
            var actualLine = new LineSeries
            {
                InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline,
                MarkerType = MarkerType.Circle,
                LineStyle = LineStyle.Automatic,
                Color = OxyColor.Parse("#FF0000")
            };

            //Add actual points to graph model
            foreach (var batteryEntry in batteryEntries)
                actualLine.Points.Add(new DataPoint(batteryEntry.CycleCount, batteryEntry.Percentage));

            // Add a line at current date onto the graph for visual marker
            var currentDateAnnotation = new LineAnnotation()
            {
                //get the last entry from actualPoints and plot the line on the X aaxis at that step
                Type = LineAnnotationType.Vertical,
                X = latestBattery.CycleCount,
                Color = OxyColors.Gray,
                LineStyle = LineStyle.Automatic,
                StrokeThickness = 2
            };

            //Add a marker at the current percentage
            var pointAnnotation = new PointAnnotation
            {
                X = latestBattery.CycleCount,
                Y = latestBattery.Percentage,
                Shape = MarkerType.Circle,
                Fill = OxyColors.Red,
                Stroke = OxyColors.Red,
                StrokeThickness = 1
            };

            // The y-named values set the bottom (cycle) axis to 1..541 and the x-named values set
            // the left (percent) axis to 5..115. The 1450-cycle zero point lies outside this
            // window, so only the slope toward it shows.
            int yStart = 1;
            int yEnd = 540;
            chargeDischargeAxis.Zoom(yStart, yStart + yEnd);
            int xStart = 5;
            int xEnd = 110;
            cycleAxis.Zoom(xStart, xStart + xEnd);

            // OxyPlot draws series in the order they are added, so the actual line is painted over
            // the expected curve.
            tmp.Series.Add(averageLine);
            tmp.Series.Add(actualLine);
            tmp.Axes.Add(chargeDischargeAxis);
            tmp.Axes.Add(cycleAxis);
            tmp.Annotations.Add(currentDateAnnotation);
            tmp.Annotations.Add(pointAnnotation);

            // Zoom and pan are turned off so the fixed window set above cannot be moved by the
            // user.
            chargeDischargeAxis.IsZoomEnabled = false;
            chargeDischargeAxis.IsPanEnabled = false;

            cycleAxis.IsZoomEnabled = false;
            cycleAxis.IsPanEnabled = false;

            return tmp;
        }
    }
}
