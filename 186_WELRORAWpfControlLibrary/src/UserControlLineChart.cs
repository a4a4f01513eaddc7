using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// Draws each LineChartData of Data as a polyline in its ChartValueType's colour. X runs from
    /// the smallest to the largest X of all points; Y runs from 0 (or the smallest Y, if lower) up
    /// to MaxY, or to the largest Y when MaxY is NaN.
    /// </summary>
    public class UserControlLineChart : UserControlChart
    {
        private const int OptimalGridlineSpacingX = 80;

        public UserControlLineChart()
            : base()
        {
            MaxY = double.NaN;
        }

        /// <summary>
        /// Top of the Y axis in data units; NaN takes the largest Y in Data.
        /// </summary>
        public double MaxY { get; set; }

        public override void Draw()
        {
            graphCanvas.Children.Clear();
            gridlineLabelsX.Children.Clear();
            gridlineLabelsY.Children.Clear();
            DrawLegend();

            double width = graphCanvas.ActualWidth;
            double height = graphCanvas.ActualHeight;
            if (Data == null || width <= 0 || height <= 0) return;

            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = 0, maxY = double.MinValue;
            foreach (ChartData chartData in Data)
            {
                LineChartData line = chartData as LineChartData;
                if (line?.Points == null) continue;
                foreach (Point p in line.Points)
                {
                    minX = Math.Min(minX, p.X);
                    maxX = Math.Max(maxX, p.X);
                    minY = Math.Min(minY, p.Y);
                    maxY = Math.Max(maxY, p.Y);
                }
            }
            if (maxX < minX) return; // no points

            if (!double.IsNaN(MaxY)) maxY = MaxY;
            // A single X or a flat line still gets a range to scale against.
            if (maxX <= minX) maxX = minX + 1;
            if (maxY <= minY) maxY = minY + 1;

            double scaleX = width / (maxX - minX);
            double scaleY = height / (maxY - minY);

            DrawGridlines(minY, maxY, scaleY, height, width, true);
            DrawGridlines(minX, maxX, scaleX, width, height, false);

            foreach (ChartData chartData in Data)
            {
                LineChartData line = chartData as LineChartData;
                if (line?.Points == null) continue;
                Polyline polyline = new Polyline
                {
                    Stroke = new SolidColorBrush(line.ChartValueType != null ? line.ChartValueType.Color : Colors.Black),
                    StrokeThickness = 1.5
                };
                foreach (Point p in line.Points)
                {
                    polyline.Points.Add(new Point((p.X - minX) * scaleX, (p.Y - minY) * scaleY));
                }
                graphCanvas.Children.Add(polyline);
            }
        }

        /// <summary>
        /// Gridlines at multiples of a 1-2-5 step chosen so that they lie about the optimal pixel
        /// spacing apart, each labelled with its value. isY draws horizontal lines labelled on the
        /// left, otherwise vertical lines labelled below.
        /// </summary>
        private void DrawGridlines(double min, double max, double scale, double length, double crossLength, bool isY)
        {
            double spacing = isY ? OptimalGridlineSpacingY : OptimalGridlineSpacingX;
            double interval = ChartDrawingUtils.Closest_1_2_5_Pow10(spacing * (max - min) / length);
            string format = ChartDrawingUtils.MaxDisplayValueToFormatString(interval, 1);

            PathFigure pathFigure = new PathFigure();
            for (long i = (long)Math.Ceiling(min / interval); i <= (long)Math.Floor(max / interval); ++i)
            {
                double value = i * interval;
                double position = (value - min) * scale;
                pathFigure.Segments.Add(new LineSegment(isY ? new Point(0, position) : new Point(position, 0), false));
                pathFigure.Segments.Add(new LineSegment(isY ? new Point(crossLength, position) : new Point(position, crossLength), true));

                TextBlock textBlock = new TextBlock { Text = value.ToString(format, CultureInfo.CurrentCulture) };
                textBlock.SetValue(Canvas.LeftProperty, position);
                (isY ? gridlineLabelsY : gridlineLabelsX).Children.Add(textBlock);
            }

            Path path = new Path { Stroke = Brushes.Silver, Data = new PathGeometry(new[] { pathFigure }) };
            graphCanvas.Children.Add(path);
        }
    }
}
