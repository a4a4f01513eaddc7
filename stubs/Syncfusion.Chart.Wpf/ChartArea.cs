// Stand-in for Syncfusion.Windows.Chart's ChartArea, SyncChartAreas, ChartAreasCollection, ChartLegend,
// ChartType (spacing), ChartZoomingToolkit and ChartAreaCommands (Syncfusion.Chart.Wpf), written from
// the CondorSigma chart controls. An area draws its background, strip lines, series and axis labels;
// with zooming switched on, the mouse wheel zooms both axes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Syncfusion.Windows.Chart
{
    /// <summary>The legend of an area or chart.</summary>
    public class ChartLegend : Control
    {
    }

    /// <summary>Spacing between columns, as a part of each column's slot (0 makes them touch).</summary>
    public static class ChartType
    {
        public static readonly DependencyProperty SpacingProperty = DependencyProperty.RegisterAttached(
            "Spacing", typeof(double), typeof(ChartType), new FrameworkPropertyMetadata(0.2, FrameworkPropertyMetadataOptions.AffectsRender));

        public static void SetSpacing(DependencyObject element, double value) => element.SetValue(SpacingProperty, value);

        public static double GetSpacing(DependencyObject element) => (double)element.GetValue(SpacingProperty);
    }

    /// <summary>Visibility of the zoom buttons an area shows while zooming is on.</summary>
    public static class ChartZoomingToolkit
    {
        /// <summary>
        /// These visibilities are stored but never read. This stub draws no zoom buttons, whereas
        /// Syncfusion's zooming toolkit shows a button bar on the area while zooming is on.
        /// </summary>
        public static readonly DependencyProperty ZoomInButtonVisibilityProperty = Register("ZoomInButtonVisibility");
        public static readonly DependencyProperty ZoomOutButtonVisibilityProperty = Register("ZoomOutButtonVisibility");
        public static readonly DependencyProperty ZoomCloseButtonVisibilityProperty = Register("ZoomCloseButtonVisibility");
        public static readonly DependencyProperty ZoomResetButtonVisibilityProperty = Register("ZoomResetButtonVisibility");
        public static readonly DependencyProperty ZoomPanningButtonVisibilityProperty = Register("ZoomPanningButtonVisibility");

        private static DependencyProperty Register(string name) =>
            DependencyProperty.RegisterAttached(name, typeof(Visibility), typeof(ChartZoomingToolkit), new PropertyMetadata(Visibility.Visible));

        public static void SetZoomInButtonVisibility(DependencyObject area, Visibility value) => area.SetValue(ZoomInButtonVisibilityProperty, value);
        public static void SetZoomOutButtonVisibility(DependencyObject area, Visibility value) => area.SetValue(ZoomOutButtonVisibilityProperty, value);
        public static void SetZoomCloseButtonVisibility(DependencyObject area, Visibility value) => area.SetValue(ZoomCloseButtonVisibilityProperty, value);
        public static void SetZoomResetButtonVisibility(DependencyObject area, Visibility value) => area.SetValue(ZoomResetButtonVisibilityProperty, value);
        public static void SetZoomPanningButtonVisibility(DependencyObject area, Visibility value) => area.SetValue(ZoomPanningButtonVisibilityProperty, value);
    }

    public static class ChartAreaCommands
    {
        /// <summary>Switches mouse-wheel zooming of the target area on or off.</summary>
        public static readonly RoutedUICommand SwitchZooming = new RoutedUICommand("Switch zooming", "SwitchZooming", typeof(ChartAreaCommands));
    }

    /// <summary>The areas of a chart; each area it holds is shown by the owner.</summary>
    public class ChartAreasCollection : ObservableCollection<ChartArea>
    {
    }

    /// <summary>A plot area: series drawn against a horizontal primary and a vertical secondary axis.</summary>
    [ContentProperty("Series")]
    public class ChartArea : Control
    {
        private const double LeftMargin = 60, BottomMargin = 40;
        private ChartAxis primaryAxis;
        private ChartAxis secondaryAxis;
        private ChartLegend legend;
        private bool zooming;

        static ChartArea()
        {
            BackgroundProperty.OverrideMetadata(typeof(ChartArea), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));
            CommandManager.RegisterClassCommandBinding(typeof(ChartArea), new CommandBinding(ChartAreaCommands.SwitchZooming,
                (s, e) => ((ChartArea)s).zooming = !((ChartArea)s).zooming));
        }

        public ChartArea()
        {
            Series = new ChartSeriesCollection(this);
        }

        internal SyncChartAreas Owner { get; set; }

        public ChartSeriesCollection Series { get; }

        /// <summary>
        /// This flag is kept but never read. This stub attaches no context menu to the area,
        /// whereas Syncfusion's chart area offers one when the flag is true.
        /// </summary>
        public bool IsContextMenuEnabled { get; set; } = true;

        public ChartAxis PrimaryAxis
        {
            get { return primaryAxis; }
            set { primaryAxis = SetAxis(primaryAxis, value); }
        }

        public ChartAxis SecondaryAxis
        {
            get { return secondaryAxis; }
            set { secondaryAxis = SetAxis(secondaryAxis, value); }
        }

        /// <summary>
        /// The legend only becomes a logical child here, and OnRender never draws it. In
        /// Syncfusion's chart the legend is shown with the series names.
        /// </summary>
        public ChartLegend Legend
        {
            get { return legend; }
            set
            {
                RemoveLogicalChild(legend);
                legend = value;
                AddLogicalChild(value);
            }
        }

        public override void EndInit()
        {
            base.EndInit();
            Refresh();
        }

        internal virtual void Refresh()
        {
            InvalidateVisual();
        }

        private ChartAxis SetAxis(ChartAxis old, ChartAxis axis)
        {
            if (old != null)
            {
                old.Area = null;
            }
            if (axis != null)
            {
                axis.Area = this;
            }
            Refresh();
            return axis;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (zooming)
            {
                double factor = e.Delta > 0 ? 0.8 : 1.25;
                foreach (ChartAxis axis in new[] { PrimaryAxis ?? Owner?.PrimaryAxis, SecondaryAxis })
                {
                    if (axis != null)
                    {
                        axis.ZoomFactor = Math.Min(1, Math.Max(0.01, axis.ZoomFactor * factor));
                    }
                }
                e.Handled = true;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var plot = new Rect(LeftMargin, 0, Math.Max(ActualWidth - LeftMargin, 1), Math.Max(ActualHeight - BottomMargin, 1));
            dc.DrawRectangle(Background, null, new Rect(RenderSize));
            var all = new List<(ChartSeries Series, List<Point> Points)>();
            double xMin = double.PositiveInfinity, xMax = double.NegativeInfinity, yMin = double.PositiveInfinity, yMax = double.NegativeInfinity;
            foreach (ChartSeries series in Series)
            {
                List<Point> points = series.Points();
                all.Add((series, points));
                foreach (Point p in points)
                {
                    xMin = Math.Min(xMin, p.X);
                    xMax = Math.Max(xMax, p.X);
                    yMin = Math.Min(yMin, p.Y);
                    yMax = Math.Max(yMax, p.Y);
                }
            }
            ChartAxis xAxis = PrimaryAxis ?? Owner?.PrimaryAxis ?? new ChartAxis();
            ChartAxis yAxis = SecondaryAxis ?? new ChartAxis();
            DoubleRange xs = xAxis.VisibleRange(xMin, xMax);
            DoubleRange ys = yAxis.VisibleRange(Math.Min(yMin, 0), yMax);
            Func<double, double> toX = x => plot.Left + (x - xs.Start) / (xs.End - xs.Start) * plot.Width;
            Func<double, double> toY = y => plot.Bottom - (y - ys.Start) / (ys.End - ys.Start) * plot.Height;

            dc.PushClip(new RectangleGeometry(plot));
            foreach (ChartStripLine line in xAxis.StripLines)
            {
                if (line.IsShown)
                {
                    dc.DrawRectangle(line.Interior ?? line.Background, null, new Rect(new Point(toX(line.Start), plot.Top), new Point(toX(line.Start + line.Width), plot.Bottom)));
                }
            }
            foreach (ChartStripLine line in yAxis.StripLines)
            {
                if (line.IsShown)
                {
                    dc.DrawRectangle(line.Interior ?? line.Background, null, new Rect(new Point(plot.Left, toY(line.Start)), new Point(plot.Right, toY(line.Start + line.Width))));
                }
            }
            int number = 0;
            foreach (var (series, points) in all)
            {
                Brush brush = Palette[number++ % Palette.Length];
                if (!series.IsVisible || points.Count == 0)
                {
                    continue;
                }
                var pen = new Pen(brush, 1.5);
                if (series.Type == ChartTypes.Column)
                {
                    double slot = plot.Width / Math.Max(xs.End - xs.Start, 1) * (1 - ChartType.GetSpacing(this));
                    foreach (Point p in points)
                    {
                        dc.DrawRectangle(brush, null, new Rect(new Point(toX(p.X) - slot / 2, toY(p.Y)), new Point(toX(p.X) + slot / 2, toY(Math.Max(ys.Start, 0)))));
                    }
                }
                else if (series.Type == ChartTypes.Scatter)
                {
                    foreach (Point p in points)
                    {
                        dc.DrawEllipse(brush, null, new Point(toX(p.X), toY(p.Y)), 3, 3);
                    }
                }
                else
                {
                    for (int i = 1; i < points.Count; i++)
                    {
                        dc.DrawLine(pen, new Point(toX(points[i - 1].X), toY(points[i - 1].Y)), new Point(toX(points[i].X), toY(points[i].Y)));
                    }
                }
            }
            dc.Pop();

            var axisPen = new Pen(Foreground ?? Brushes.Black, 1);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.BottomRight);
            dc.DrawLine(axisPen, plot.BottomLeft, plot.TopLeft);
            foreach (var (value, text) in xAxis.Labels(xs))
            {
                if (value >= xs.Start && value <= xs.End)
                {
                    dc.DrawText(Text(text), new Point(toX(value), plot.Bottom + 2));
                }
            }
            foreach (var (value, text) in yAxis.Labels(ys))
            {
                if (value >= ys.Start && value <= ys.End)
                {
                    FormattedText label = Text(text);
                    dc.DrawText(label, new Point(plot.Left - label.Width - 2, toY(value) - label.Height / 2));
                }
            }
            if (xAxis.Header != null)
            {
                dc.DrawText(Text(xAxis.Header.ToString()), new Point(plot.Left, plot.Bottom + 20));
            }
            if (yAxis.Header != null)
            {
                dc.DrawText(Text(yAxis.Header.ToString()), new Point(2, 2));
            }
        }

        private static readonly Brush[] Palette = { Brushes.RoyalBlue, Brushes.DarkOrange, Brushes.SeaGreen, Brushes.Firebrick, Brushes.MediumPurple };

        private FormattedText Text(string text)
        {
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), 11, Foreground ?? Brushes.Black, 1.0);
        }
    }

    /// <summary>Areas stacked one above the other that share the horizontal PrimaryAxis.</summary>
    public class SyncChartAreas : ChartArea
    {
        private readonly ChartStack stack;

        public SyncChartAreas()
        {
            stack = new ChartStack(this, Areas, a => { AddVisualChild(a); AddLogicalChild(a); }, a => { RemoveVisualChild(a); RemoveLogicalChild(a); });
            Areas.CollectionChanged += (s, e) =>
            {
                foreach (ChartArea area in Areas)
                {
                    area.Owner = this;
                }
            };
        }

        public ChartAreasCollection Areas { get; } = new ChartAreasCollection();

        internal override void Refresh()
        {
            base.Refresh();
            foreach (ChartArea area in Areas)
            {
                area.Refresh();
            }
        }

        protected override int VisualChildrenCount => stack.Count;

        protected override Visual GetVisualChild(int index) => stack[index];

        protected override System.Collections.IEnumerator LogicalChildren => stack.Logical(Legend);

        protected override Size MeasureOverride(Size constraint) => stack.Measure(constraint);

        protected override Size ArrangeOverride(Size arrangeBounds) => stack.Arrange(arrangeBounds);

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(RenderSize));
        }
    }

    /// <summary>Shows the areas of a collection as the owner's children, one above the other.</summary>
    internal class ChartStack
    {
        private readonly List<ChartArea> shown = new List<ChartArea>();

        public ChartStack(FrameworkElement owner, ChartAreasCollection areas, Action<ChartArea> add, Action<ChartArea> remove)
        {
            areas.CollectionChanged += (s, e) =>
            {
                shown.ForEach(remove);
                shown.Clear();
                shown.AddRange(areas);
                shown.ForEach(add);
                owner.InvalidateMeasure();
            };
        }

        public int Count => shown.Count;

        public ChartArea this[int index] => shown[index];

        public System.Collections.IEnumerator Logical(params object[] more)
        {
            var children = new List<object>(shown);
            children.AddRange(Array.FindAll(more, o => o != null));
            return children.GetEnumerator();
        }

        public Size Measure(Size constraint)
        {
            var each = new Size(constraint.Width, constraint.Height / Math.Max(shown.Count, 1));
            foreach (ChartArea area in shown)
            {
                area.Measure(each);
            }
            return new Size(double.IsInfinity(constraint.Width) ? 400 : constraint.Width, double.IsInfinity(constraint.Height) ? 300 : constraint.Height);
        }

        public Size Arrange(Size size)
        {
            double height = size.Height / Math.Max(shown.Count, 1);
            for (int i = 0; i < shown.Count; i++)
            {
                shown[i].Arrange(new Rect(0, i * height, size.Width, height));
            }
            return size;
        }
    }
}
