// Stand-in for Syncfusion's ChartAxis, NumericalAxis, CategoryAxis and ChartStripLine
// (Syncfusion.UI.Xaml.Charts), written from the callers in WELRORA.GraphEngineSyncfusion: an axis
// spans Minimum..Maximum (the data's range where they are not set), shows ZoomFactor of it from
// ZoomPosition, and carries strip lines; a category axis places the items at 0, 1, 2, ... and
// labels them with their categories.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>
    /// A band across the chart from Start, Width units of its axis wide; along the other axis it
    /// spans the whole chart, or SegmentStartValue..SegmentEndValue when IsSegmented.
    /// </summary>
    public class ChartStripLine : FrameworkContentElement
    {
        public static readonly DependencyProperty StartProperty = SfChart.Register<ChartStripLine, double>("Start", 0.0);
        public static readonly DependencyProperty WidthProperty = SfChart.Register<ChartStripLine, double>("Width", 0.0);
        public static readonly DependencyProperty VisibilityProperty = SfChart.Register<ChartStripLine, Visibility>("Visibility", Visibility.Visible);
        public static readonly DependencyProperty IsSegmentedProperty = SfChart.Register<ChartStripLine, bool>("IsSegmented", false);
        public static readonly DependencyProperty SegmentStartValueProperty = SfChart.Register<ChartStripLine, double>("SegmentStartValue", 0.0);
        public static readonly DependencyProperty SegmentEndValueProperty = SfChart.Register<ChartStripLine, double>("SegmentEndValue", 0.0);

        public double Start { get => (double)GetValue(StartProperty); set => SetValue(StartProperty, value); }

        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }

        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }

        public bool IsSegmented { get => (bool)GetValue(IsSegmentedProperty); set => SetValue(IsSegmentedProperty, value); }

        public double SegmentStartValue { get => (double)GetValue(SegmentStartValueProperty); set => SetValue(SegmentStartValueProperty, value); }

        public double SegmentEndValue { get => (double)GetValue(SegmentEndValueProperty); set => SetValue(SegmentEndValueProperty, value); }
    }

    /// <summary>
    /// An axis from Minimum to Maximum (null: from the data); the visible part starts at
    /// ZoomPosition and spans ZoomFactor of it. Labels are written with LabelFormat every Interval
    /// (null: a fifth of the visible range) from the visible start.
    /// </summary>
    public class ChartAxis : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = SfChart.Register<ChartAxis, object>("Header", null);
        public static readonly DependencyProperty MinimumProperty = SfChart.Register<ChartAxis, double?>("Minimum", null);
        public static readonly DependencyProperty MaximumProperty = SfChart.Register<ChartAxis, double?>("Maximum", null);
        public static readonly DependencyProperty IntervalProperty = SfChart.Register<ChartAxis, double?>("Interval", null);
        public static readonly DependencyProperty LabelFormatProperty = SfChart.Register<ChartAxis, string>("LabelFormat", null);
        public static readonly DependencyProperty ZoomFactorProperty = SfChart.Register<ChartAxis, double>("ZoomFactor", 1.0);
        public static readonly DependencyProperty ZoomPositionProperty = SfChart.Register<ChartAxis, double>("ZoomPosition", 0.0);

        public ChartAxis()
        {
            StripLines = new ChartChildren<ChartStripLine>(AddLogicalChild, RemoveLogicalChild, () => SfChart.Redraw(this));
        }

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public double? Minimum { get => (double?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public double? Maximum { get => (double?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public double? Interval { get => (double?)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }

        public string LabelFormat { get => (string)GetValue(LabelFormatProperty); set => SetValue(LabelFormatProperty, value); }

        public double ZoomFactor { get => (double)GetValue(ZoomFactorProperty); set => SetValue(ZoomFactorProperty, value); }

        public double ZoomPosition { get => (double)GetValue(ZoomPositionProperty); set => SetValue(ZoomPositionProperty, value); }

        public ObservableCollection<ChartStripLine> StripLines { get; }

        /// <summary>The first and last value shown, as last drawn.</summary>
        internal double VisibleStart { get; private set; }

        internal double VisibleEnd { get; private set; } = 1;

        protected override IEnumerator LogicalChildren => StripLines.GetEnumerator();

        /// <summary>
        /// Sets the visible range: Minimum..Maximum, or the data's where they are not set (0..1
        /// without data, one unit from the minimum when the range is empty), narrowed by the zoom.
        /// </summary>
        internal void Fit(double dataMin, double dataMax)
        {
            double min = Minimum ?? dataMin;
            double max = Maximum ?? dataMax;
            if (double.IsInfinity(min) || double.IsNaN(min))
            {
                min = 0;
            }
            if (double.IsInfinity(max) || double.IsNaN(max) || max <= min)
            {
                max = min + 1;
            }
            VisibleStart = min + (max - min) * ZoomPosition;
            VisibleEnd = VisibleStart + (max - min) * ZoomFactor;
        }

        /// <summary>Values and texts of the labels within the visible range, length pixels long.</summary>
        internal virtual IEnumerable<(double Value, string Text)> Labels(IList<ChartPoint> categories, double length)
        {
            double step = Interval > 0 ? Interval.Value : (VisibleEnd - VisibleStart) / 5;
            for (int i = 0; i <= 100 && VisibleStart + i * step <= VisibleEnd + step / 1000; i++)
            {
                double value = VisibleStart + i * step;
                yield return (value, value.ToString(LabelFormat, CultureInfo.CurrentCulture));
            }
        }
    }

    /// <summary>An axis of numbers.</summary>
    public class NumericalAxis : ChartAxis
    {
    }

    /// <summary>An axis of categories: the items stand at 0, 1, 2, ... labelled with their categories.</summary>
    public class CategoryAxis : ChartAxis
    {
        /// <summary>The categories within the visible range, every so many that labels stay 50 pixels apart.</summary>
        internal override IEnumerable<(double Value, string Text)> Labels(IList<ChartPoint> categories, double length)
        {
            int step = Math.Max(1, (int)Math.Ceiling(50 / (length / (VisibleEnd - VisibleStart))));
            for (int i = Math.Max(0, (int)Math.Ceiling(VisibleStart)); i < categories.Count && i <= VisibleEnd; i += step)
            {
                yield return (i, Convert.ToString(categories[i].Category, CultureInfo.CurrentCulture));
            }
        }
    }

    /// <summary>A chart's collection whose items are logical children of its owner; any change redraws the chart.</summary>
    internal sealed class ChartChildren<T> : ObservableCollection<T>
    {
        private readonly Action<object> add;
        private readonly Action<object> remove;
        private readonly Action changed;

        public ChartChildren(Action<object> add, Action<object> remove, Action changed)
        {
            this.add = add;
            this.remove = remove;
            this.changed = changed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            add(item);
            changed();
        }

        protected override void SetItem(int index, T item)
        {
            remove(this[index]);
            base.SetItem(index, item);
            add(item);
            changed();
        }

        protected override void RemoveItem(int index)
        {
            remove(this[index]);
            base.RemoveItem(index);
            changed();
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                remove(item);
            }
            base.ClearItems();
            changed();
        }
    }
}
