// Stand-in for Syncfusion.Windows.Chart's ChartAxis, ChartStripLine, ChartAxisLabel, DoubleRange and
// the axis enums (Syncfusion.Chart.Wpf), written from the CondorSigma chart controls: an axis spans
// its Range (or the data when IsAutoSetRange), shows ZoomFactor of it, and carries strip lines and
// custom labels.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Chart
{
    /// <summary>A closed range of axis values.</summary>
    public struct DoubleRange
    {
        public DoubleRange(double start, double end)
        {
            Start = start;
            End = end;
        }

        public double Start { get; }

        public double End { get; }
    }

    [Flags]
    public enum ChartAxisLabelsMode
    {
        Default = 0,
        ValuesOnIntervals = 1,
        AutoHide = 2,
        Custom = 4
    }

    public enum DoubleUnits { None, Thousands, Millions }

    public enum RangeCalculationMode { Auto, FixedRange }

    public enum ChartValueType { Double, DateTime, TimeSpan, Custom }

    public enum ChartRangePaddingType { Auto, None, Round, Additional }

    /// <summary>A label shown at Position on an axis whose LabelsMode includes Custom.</summary>
    public class ChartAxisLabel
    {
        public double Position { get; set; }

        public object Content { get; set; }
    }

    /// <summary>A band across the area from Start, Width axis units wide.</summary>
    public class ChartStripLine : Control
    {
        private double start;
        private double width;
        private Brush interior;

        internal ChartAxis Axis { get; set; }

        public double Start
        {
            get { return start; }
            set { start = value; Axis?.Refresh(); }
        }

        /// <summary>Width in axis units, not in pixels.</summary>
        public new double Width
        {
            get { return width; }
            set { width = value; Axis?.Refresh(); }
        }

        public new double Height { get; set; }

        public bool IsSegmented { get; set; }

        public bool StartFromAxis { get; set; }

        /// <summary>Fill of the band; Background when not set.</summary>
        public Brush Interior
        {
            get { return interior; }
            set { interior = value; Axis?.Refresh(); }
        }

        internal bool IsShown => Visibility == Visibility.Visible;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty || e.Property == BackgroundProperty)
            {
                Axis?.Refresh();
            }
        }
    }

    /// <summary>A chart axis: the area's primary axis runs horizontally, the secondary vertically.</summary>
    public class ChartAxis : FrameworkElement
    {
        private DoubleRange range;
        private double zoomFactor = 1;
        private bool isAutoSetRange = true;

        public ChartAxis()
        {
            StripLines.CollectionChanged += (s, e) =>
            {
                foreach (ChartStripLine line in StripLines)
                {
                    line.Axis = this;
                }
                Refresh();
            };
            CustomLabels.CollectionChanged += (s, e) => Refresh();
        }

        internal ChartArea Area { get; set; }

        public object Header { get; set; }

        public double Interval { get; set; }

        public int DesiredIntervalsCount { get; set; } = 10;

        public ChartAxisLabelsMode LabelsMode { get; set; }

        public string LabelFormat { get; set; }

        public double LabelRotateAngle { get; set; }

        public DoubleUnits DoubleDisplayUnit { get; set; }

        public RangeCalculationMode RangeCalculationMode { get; set; }

        public ChartValueType ValueType { get; set; }

        public ChartRangePaddingType RangePadding { get; set; }

        public bool IsAutoSetRange
        {
            get { return isAutoSetRange; }
            set { isAutoSetRange = value; Refresh(); }
        }

        public DoubleRange Range
        {
            get { return range; }
            set { range = value; Refresh(); }
        }

        /// <summary>Part of the range shown, from its start: 1 shows all of it.</summary>
        public double ZoomFactor
        {
            get { return zoomFactor; }
            set { zoomFactor = value; Refresh(); }
        }

        public ObservableCollection<ChartStripLine> StripLines { get; } = new ObservableCollection<ChartStripLine>();

        public ObservableCollection<ChartAxisLabel> CustomLabels { get; } = new ObservableCollection<ChartAxisLabel>();

        internal void Refresh()
        {
            Area?.Refresh();
        }

        /// <summary>The shown range: Range when fixed, else the data's, narrowed by ZoomFactor.</summary>
        internal DoubleRange VisibleRange(double dataMin, double dataMax)
        {
            double min = IsAutoSetRange ? dataMin : Range.Start;
            double max = IsAutoSetRange ? dataMax : Range.End;
            if (double.IsInfinity(min) || double.IsInfinity(max))
            {
                min = 0;
                max = 1;
            }
            if (max <= min)
            {
                max = min + 1;
            }
            return new DoubleRange(min, min + (max - min) * Math.Max(ZoomFactor, 0.01));
        }

        /// <summary>Values and texts of the axis labels within the shown range.</summary>
        internal (double Value, string Text)[] Labels(DoubleRange shown)
        {
            var labels = new Collection<(double, string)>();
            if ((LabelsMode & ChartAxisLabelsMode.Custom) != 0)
            {
                foreach (ChartAxisLabel label in CustomLabels)
                {
                    labels.Add((label.Position, Convert.ToString(label.Content)));
                }
            }
            else
            {
                double step = Interval > 0 ? Interval : (shown.End - shown.Start) / Math.Max(DesiredIntervalsCount, 1);
                for (double value = shown.Start; value <= shown.End + step / 1000 && labels.Count < 1000; value += step)
                {
                    labels.Add((value, value.ToString(LabelFormat)));
                }
            }
            var result = new (double, string)[labels.Count];
            labels.CopyTo(result, 0);
            return result;
        }
    }
}
