// Stand-in for Syncfusion's chart series (Syncfusion.UI.Xaml.Charts): ChartSeries, XyDataSeries,
// LineSeries, FastLineSeries, ColumnSeries, StackingColumnSeries, HiLoSeries and CandleSeries,
// written from the views of WELRORA.GraphEngineSyncfusion. A series reads one point per item of
// ItemsSource: X by XBindingPath (on a category axis, or where it is no number, the item's index)
// and its values by the paths its type names (YBindingPath; High, Low, Open, Close), dotted paths
// through properties, an empty path being the item itself. It redraws when the items change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>One item of a series: its X (or index), its category and its values (NaN where unreadable).</summary>
    internal sealed class ChartPoint
    {
        public double X;
        public object Category;
        public double[] Values;
    }

    /// <summary>A series of points read from ItemsSource.</summary>
    public abstract class ChartSeries : FrameworkContentElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(ChartSeries), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty XBindingPathProperty = SfChart.Register<ChartSeries, string>("XBindingPath", null);
        public static readonly DependencyProperty LabelProperty = SfChart.Register<ChartSeries, string>("Label", null);

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        /// <summary>The paths of the values each point holds.</summary>
        internal abstract string[] ValuePaths { get; }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (ChartSeries)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
                CollectionChangedEventManager.RemoveHandler(oldItems, series.OnItemsChanged);
            }
            if (e.NewValue is INotifyCollectionChanged newItems)
            {
                CollectionChangedEventManager.AddHandler(newItems, series.OnItemsChanged);
            }
            SfChart.Redraw(series);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => SfChart.Redraw(this);

        /// <summary>The points in item order; X is the item's index on a category axis or where it is no number.</summary>
        internal List<ChartPoint> Points(bool byIndex)
        {
            var points = new List<ChartPoint>();
            if (!(ItemsSource is IEnumerable items))
            {
                return points;
            }
            string[] paths = ValuePaths;
            foreach (object item in items)
            {
                object category = Read(item, XBindingPath);
                points.Add(new ChartPoint
                {
                    X = byIndex ? points.Count : ToDouble(category) ?? points.Count,
                    Category = category,
                    Values = Array.ConvertAll(paths, path => ToDouble(Read(item, path)) ?? double.NaN)
                });
            }
            return points;
        }

        /// <summary>The values of a point that the value axis must show.</summary>
        internal virtual IEnumerable<double> Extent(ChartPoint point, Dictionary<double, double> stack) => point.Values;

        internal abstract void Draw(DrawingContext dc, PlotArea plot, List<ChartPoint> points, Brush brush, Dictionary<double, double> stack);

        private static object Read(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return item;
            }
            foreach (string name in path.Split('.'))
            {
                item = item == null ? null : TypeDescriptor.GetProperties(item).Find(name, false)?.GetValue(item);
            }
            return item;
        }

        private static double? ToDouble(object value)
        {
            if (value is IConvertible convertible && !(value is string) && !(value is DateTime))
            {
                try
                {
                    return convertible.ToDouble(CultureInfo.InvariantCulture);
                }
                catch (InvalidCastException)
                {
                }
            }
            return null;
        }
    }

    /// <summary>A series of one value (YBindingPath) per point.</summary>
    public abstract class XyDataSeries : ChartSeries
    {
        public static readonly DependencyProperty YBindingPathProperty = SfChart.Register<XyDataSeries, string>("YBindingPath", null);

        public string YBindingPath { get => (string)GetValue(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }

        internal override string[] ValuePaths => new[] { YBindingPath };
    }

    /// <summary>The points joined by straight lines; an unreadable value breaks the line.</summary>
    public class LineSeries : XyDataSeries
    {
        internal override void Draw(DrawingContext dc, PlotArea plot, List<ChartPoint> points, Brush brush, Dictionary<double, double> stack)
        {
            var line = new StreamGeometry();
            using (StreamGeometryContext context = line.Open())
            {
                bool drawing = false;
                foreach (ChartPoint point in points)
                {
                    double y = point.Values[0];
                    if (double.IsNaN(y))
                    {
                        drawing = false;
                    }
                    else if (drawing)
                    {
                        context.LineTo(plot.ToPlot(point.X, y), true, false);
                    }
                    else
                    {
                        context.BeginFigure(plot.ToPlot(point.X, y), false, false);
                        drawing = true;
                    }
                }
            }
            dc.DrawGeometry(null, new Pen(brush, 1.5), line);
        }
    }

    /// <summary>A line series for many points.</summary>
    public class FastLineSeries : LineSeries
    {
    }

    /// <summary>A column from 0 to each point's value.</summary>
    public class ColumnSeries : XyDataSeries
    {
        /// <summary>Bottom and top of a point's column.</summary>
        internal virtual (double Bottom, double Top) Column(ChartPoint point, Dictionary<double, double> stack) => (0, point.Values[0]);

        internal override IEnumerable<double> Extent(ChartPoint point, Dictionary<double, double> stack)
        {
            (double bottom, double top) = Column(point, stack);
            return new[] { bottom, top };
        }

        internal override void Draw(DrawingContext dc, PlotArea plot, List<ChartPoint> points, Brush brush, Dictionary<double, double> stack)
        {
            double width = plot.SlotWidth(points) * 0.8;
            foreach (ChartPoint point in points)
            {
                (double bottom, double top) = Column(point, stack);
                if (!double.IsNaN(top))
                {
                    Point from = plot.ToPlot(point.X, bottom);
                    Point to = plot.ToPlot(point.X, top);
                    dc.DrawRectangle(brush, null, new Rect(new Point(from.X - width / 2, from.Y), new Point(to.X + width / 2, to.Y)));
                }
            }
        }
    }

    /// <summary>Columns stacked on those of the stacking series before it at the same X.</summary>
    public class StackingColumnSeries : ColumnSeries
    {
        internal override (double Bottom, double Top) Column(ChartPoint point, Dictionary<double, double> stack)
        {
            stack.TryGetValue(point.X, out double bottom);
            if (double.IsNaN(point.Values[0]))
            {
                return (bottom, double.NaN);
            }
            stack[point.X] = bottom + point.Values[0];
            return (bottom, bottom + point.Values[0]);
        }
    }

    /// <summary>A vertical line from Low to High at each point.</summary>
    public class HiLoSeries : ChartSeries
    {
        public static readonly DependencyProperty HighProperty = SfChart.Register<HiLoSeries, string>("High", null);
        public static readonly DependencyProperty LowProperty = SfChart.Register<HiLoSeries, string>("Low", null);

        public string High { get => (string)GetValue(HighProperty); set => SetValue(HighProperty, value); }

        public string Low { get => (string)GetValue(LowProperty); set => SetValue(LowProperty, value); }

        internal override string[] ValuePaths => new[] { High, Low };

        internal override void Draw(DrawingContext dc, PlotArea plot, List<ChartPoint> points, Brush brush, Dictionary<double, double> stack)
        {
            var pen = new Pen(brush, 1.5);
            foreach (ChartPoint point in points.Where(p => !double.IsNaN(p.Values[0]) && !double.IsNaN(p.Values[1])))
            {
                dc.DrawLine(pen, plot.ToPlot(point.X, point.Values[0]), plot.ToPlot(point.X, point.Values[1]));
            }
        }
    }

    /// <summary>A box from Open to Close on the line from Low to High at each point.</summary>
    public class CandleSeries : HiLoSeries
    {
        public static readonly DependencyProperty OpenProperty = SfChart.Register<CandleSeries, string>("Open", null);
        public static readonly DependencyProperty CloseProperty = SfChart.Register<CandleSeries, string>("Close", null);

        public string Open { get => (string)GetValue(OpenProperty); set => SetValue(OpenProperty, value); }

        public string Close { get => (string)GetValue(CloseProperty); set => SetValue(CloseProperty, value); }

        internal override string[] ValuePaths => new[] { High, Low, Open, Close };

        internal override void Draw(DrawingContext dc, PlotArea plot, List<ChartPoint> points, Brush brush, Dictionary<double, double> stack)
        {
            base.Draw(dc, plot, points, brush, stack);
            double width = plot.SlotWidth(points) * 0.6;
            foreach (ChartPoint point in points.Where(p => !double.IsNaN(p.Values[2]) && !double.IsNaN(p.Values[3])))
            {
                Point open = plot.ToPlot(point.X, point.Values[2]);
                Point close = plot.ToPlot(point.X, point.Values[3]);
                dc.DrawRectangle(brush, null, new Rect(new Point(open.X - width / 2, open.Y), new Point(close.X + width / 2, close.Y)));
            }
        }
    }
}
