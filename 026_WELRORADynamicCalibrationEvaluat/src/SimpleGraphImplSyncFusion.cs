/*
 * Builds a WPF control that plots chosen properties of a data sequence as an XY line.
 * GetControlXYGraph reads the points once, by reflection, and stacks a bold title, a text line
 * with the ranges of both axes and a canvas. The canvas keeps a reference to that point list and
 * redraws the curve through Draw whenever its size changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WELRORA.UtilsManaged;

namespace WELRORA.ViewGraphsImplSyncFusion
{
    /// <summary>
    /// The simple XY graph the dynamic calibration evaluator shows its results in: a title, the
    /// curve scaled to the area of the control, and the ranges of both axes. Drawn with plain WPF
    /// shapes.
    /// </summary>
    public class SimpleGraphImplSyncFusion : ISimpleGraph
    {
        public Control GetControlXYGraph(IEnumerable data, int count, string title, string xPropertyName, string xAxisTitle,
            string yPropertyName, string yAxisTitle, bool inRecordingOrder)
        {
            var points = new List<Point>();
            // At most count items are plotted; a shorter sequence simply gives fewer points.
            foreach (var item in data.Cast<object>().Take(count))
            {
                var type = item.GetType();
                // The properties are looked up by name on each item's own type, so items of mixed
                // types work as long as each has both properties.
                var x = Convert.ToDouble(type.GetProperty(xPropertyName).GetValue(item, null), CultureInfo.InvariantCulture);
                var y = Convert.ToDouble(type.GetProperty(yPropertyName).GetValue(item, null), CultureInfo.InvariantCulture);
                points.Add(new Point(x, y));
            }
            // Points keep their recording order unless told otherwise; sorting by X stops a line
            // from doubling back when X does not rise.
            if (!inRecordingOrder)
                points = points.OrderBy(p => p.X).ToList();

            var canvas = new Canvas { ClipToBounds = true, Background = Brushes.White };
            // The canvas has no size until layout, so the first drawing happens on the first
            // SizeChanged.
            canvas.SizeChanged += (s, e) => Draw(canvas, points);

            var panel = new DockPanel();
            var header = new TextBlock { Text = title, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center };
            DockPanel.SetDock(header, Dock.Top);
            panel.Children.Add(header);
            var ranges = new TextBlock { Text = RangeText(points, xAxisTitle, yAxisTitle), HorizontalAlignment = HorizontalAlignment.Center };
            DockPanel.SetDock(ranges, Dock.Bottom);
            panel.Children.Add(ranges);
            panel.Children.Add(canvas);
            return new ContentControl { Content = panel };
        }

        private static string RangeText(IList<Point> points, string xAxisTitle, string yAxisTitle)
        {
            if (points.Count == 0)
                return string.Format(CultureInfo.InvariantCulture, "{0} / {1}: no data", xAxisTitle, yAxisTitle);
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1:G4} .. {2:G4}    {3}: {4:G4} .. {5:G4}",
                xAxisTitle, points.Min(p => p.X), points.Max(p => p.X), yAxisTitle, points.Min(p => p.Y), points.Max(p => p.Y));
        }

        private static void Draw(Canvas canvas, IList<Point> points)
        {
            canvas.Children.Clear();
            // With fewer than two points there is no line to draw, but the range text below is
            // still shown.
            if (points.Count < 2 || canvas.ActualWidth <= 0 || canvas.ActualHeight <= 0)
                return;

            double minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
            double minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            // A flat axis gets a span of 1, which avoids dividing by zero and puts every point at
            // the low edge.
            double spanX = maxX > minX ? maxX - minX : 1.0;
            double spanY = maxY > minY ? maxY - minY : 1.0;

            var line = new Polyline { Stroke = Brushes.Blue, StrokeThickness = 1 };
            foreach (var p in points)
            {
                // Y is flipped because canvas Y grows downward. For example, with X from 0 to 10
                // on a 200 wide canvas, x = 5 maps to 100.
                line.Points.Add(new Point((p.X - minX) / spanX * canvas.ActualWidth,
                    canvas.ActualHeight - (p.Y - minY) / spanY * canvas.ActualHeight));
            }
            canvas.Children.Add(line);
        }
    }
}
