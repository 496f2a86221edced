/*
 * Builds an OxyPlot model of a horizontal capacity bar, orange from zero up to currentCapacity and
 * green from there up to originalCapacity, with triangle markers, mAh figures and
 * "Current"/"Original" captions below it. The constructor calls the static BarChart once and keeps
 * the result in PlotArea, and BarChart can also be called on its own. Every x position comes from
 * the ratio currentCapacity / originalCapacity scaled onto the fixed BAR_WIDTH. The axes get fixed
 * ranges and are then hidden and locked.
 */
using IXVEVO.ActiveHealth.API;
using IXVEVO.ActiveHealth.DataClasses.Battery;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Series;

namespace IXVEVO.ActiveHealth.Agents.Battery.UI
{
    /// <summary>
    /// Battery Capacity bar model
    /// </summary>
    public class BatteryCapacityBar
    {

        /// <summary>
        /// The bar spans data x from 0 to BAR_WIDTH and y from 0 to BAR_HEIGHT, and the axis ranges
        /// and label positions below are set relative to these.
        /// </summary>
        public const int BAR_WIDTH = 520;
        public const int BAR_HEIGHT = 50;
        /// <summary>
        /// Gap in data units left between the end of the orange section and the start of the green
        /// one.
        /// </summary>
        public const int OFFSET = 3;

        public PlotModel PlotArea { get; private set; }

        /// <summary>
        /// Capacity bar model initalizer
        /// </summary>
        /// <param name="originalCapacity"></param>
        /// <param name="currentCapacity"></param>
        public BatteryCapacityBar(int originalCapacity, int currentCapacity)
        {
            // The model is built once here, so later capacity changes need a new instance or a new
            // BarChart call.
            PlotArea = BarChart(originalCapacity, currentCapacity);
        }

        /// <summary>
        /// Capacity bar plotter
        /// </summary>
        /// <param name="originalCapacity"></param>
        /// <param name="currentCapacity"></param>
        /// <returns></returns>
        public static PlotModel BarChart(int originalCapacity, int currentCapacity)
        {
            //Create a basic model
            var tmp = new PlotModel
            {
                PlotAreaBorderColor = OxyColors.White,
                IsLegendVisible = false
            };

            // Create a basic axis
            var axisX = new LinearAxis { Position=AxisPosition.Bottom};
            tmp.Axes.Add(axisX);
            // The y axis keeps the default position and only serves to set the vertical range.
            var axisY = new LinearAxis { };
            tmp.Axes.Add(axisY);

            //Generic width of the plots, calculated manually to be in middle
            axisX.Zoom(-35, BAR_WIDTH + 25);

            //Generic height of the plots, calculated manually to be in middle
            axisY.Zoom(-75, BAR_HEIGHT + 10);

            //Calculate the share of the bar covered by the current capacity and the share that is missing
            float fraction = (float)currentCapacity / (float)originalCapacity;
            // With original 5000 and current 4000, fraction is 0.8 and fractionMissing 0.2, so the
            // current marker sits at 0.8 * 520 = 416.
            float fractionMissing = 1 - fraction;

            // The triangle under the bar at the current capacity, labelled with the raw
            // currentCapacity value.
            var currentAnnotation = new PointAnnotation()
            {
                X = fraction * BAR_WIDTH,
                Y = -10,
                Shape = MarkerType.Triangle,
                Fill = OxyColors.Black,
                Stroke = OxyColors.Black,
                StrokeThickness = 1,
                Text = currentCapacity.ToString(),
                Font = "IXVEVO Simplified",
                TextMargin = 0,
                TextHorizontalAlignment = HorizontalAlignment.Right,
                FontSize = 18                
            };
            tmp.Annotations.Add(currentAnnotation);

            // The matching marker at the right end of the bar, labelled with originalCapacity.
            var originalAnnotation = new PointAnnotation()
            {
                X = BAR_WIDTH,
                Y = -10,
                Shape = MarkerType.Triangle,
                Fill = OxyColors.Black,
                Stroke = OxyColors.Black,
                StrokeThickness = 1,
                Text = originalCapacity.ToString(),
                Font = "IXVEVO Simplified",
                TextColor = OxyColors.Black,
                TextHorizontalAlignment = HorizontalAlignment.Right,
                TextVerticalAlignment = VerticalAlignment.Top,
                TextMargin = 0,
                FontSize = 18
            };
            tmp.Annotations.Add(originalAnnotation);

            // Unit label placed just right of the original-capacity figure.
            var mahOriginal = new TextAnnotation()
            {
                Text = "mAh",
                TextPosition = new DataPoint(BAR_WIDTH + 11, -42),
                FontSize = 11,
                Font = "IXVEVO Simplified",
                Stroke = OxyColors.Transparent
            };
            tmp.Annotations.Add(mahOriginal);

            // BAR_WIDTH - fractionMissing * BAR_WIDTH equals fraction * BAR_WIDTH (416 in the
            // example), so this unit label follows the current marker.
            var mahCurrent = new TextAnnotation()
            {
                Text = "mAh",
                TextPosition = new DataPoint(BAR_WIDTH - (fractionMissing * BAR_WIDTH) + 11, -40),
                FontSize = 11,
                Font = "IXVEVO Simplified",
                Stroke = OxyColors.Transparent
            };
            tmp.Annotations.Add(mahCurrent);

            var originalText = new TextAnnotation()
            {
                Text = "Original",
                TextPosition = new DataPoint(BAR_WIDTH - 5, -65),
                FontSize = 11,
                Font = "IXVEVO Simplified",
                Stroke = OxyColors.Transparent
            };
            tmp.Annotations.Add(originalText);

            // Caption left of the current marker, at the same height as the "Original" caption.
            var currentText = new TextAnnotation()
            {
                Text = "Current",
                TextPosition = new DataPoint(BAR_WIDTH - ((fractionMissing * BAR_WIDTH) + 5), -65),
                FontSize = 11,
                Font = "IXVEVO Simplified",
                Stroke = OxyColors.Transparent
            };
            tmp.Annotations.Add(currentText);

            // Create the section of the capacity bar up to the current capacity
            var areaW = new AreaSeries();
            // The five points trace a closed rectangle from the origin, up, across to the current
            // position, down and back to the origin.
            areaW.Points.Add(new DataPoint(0, 0));
            areaW.Points.Add(new DataPoint(0, BAR_HEIGHT));
            areaW.Points.Add(new DataPoint(fraction * BAR_WIDTH, BAR_HEIGHT));
            areaW.Points.Add(new DataPoint(fraction * BAR_WIDTH, 0));
            areaW.Points.Add(new DataPoint(0, 0));

            // Create the section of the capacity bar from the current up to the original capacity
            var areaC = new AreaSeries();
            // The green rectangle starts OFFSET past the current position, at 416 + 3 = 419 in the
            // example, and runs to BAR_WIDTH.
            areaC.Points.Add(new DataPoint(BAR_WIDTH - (fractionMissing * BAR_WIDTH) + OFFSET, 0));
            areaC.Points.Add(new DataPoint(BAR_WIDTH - (fractionMissing * BAR_WIDTH) + OFFSET, BAR_HEIGHT));
            areaC.Points.Add(new DataPoint(BAR_WIDTH, BAR_HEIGHT));
            areaC.Points.Add(new DataPoint(BAR_WIDTH, 0));
            areaC.Points.Add(new DataPoint(BAR_WIDTH - (fractionMissing * BAR_WIDTH) + OFFSET, 0));

            areaW.Fill = OxyColors.Orange;
            areaC.Fill = OxyColors.Green;

            // The green section is added before the orange one.
            tmp.Series.Add(areaC);
            tmp.Series.Add(areaW);

            // A false value turns off axis visibility, zoom and pan on both axes, so the ranges
            // set above stay fixed.
            bool hideAxes = false;
            axisX.IsAxisVisible = hideAxes;
            axisX.IsZoomEnabled = hideAxes;
            axisX.IsPanEnabled = hideAxes;
            axisY.IsAxisVisible = hideAxes;
            axisY.IsZoomEnabled = hideAxes;
            axisY.IsPanEnabled = hideAxes;

            return tmp;
        }
    }
}
