// Stand-in for Syncfusion's SfChart, ChartBehavior and ChartZoomPanBehavior
// (Syncfusion.UI.Xaml.Charts), written from the callers in WELRORA.GraphEngineSyncfusion: a chart
// that draws its series against a horizontal primary and a vertical secondary axis, with the axes'
// strip lines, labels and headers and the series' labels, maps a point back to axis values, saves
// itself as an image, and zooms with the mouse wheel while it holds a ChartZoomPanBehavior.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>Where a chart draws: the plot area's bounds and the visible ranges of both axes.</summary>
    internal sealed class PlotArea
    {
        public PlotArea(Rect bounds, ChartAxis xAxis, ChartAxis yAxis)
        {
            Bounds = bounds;
            XStart = xAxis.VisibleStart;
            XEnd = xAxis.VisibleEnd;
            YStart = yAxis.VisibleStart;
            YEnd = yAxis.VisibleEnd;
        }

        public Rect Bounds { get; }

        public double XStart { get; }

        public double XEnd { get; }

        public double YStart { get; }

        public double YEnd { get; }

        /// <summary>
        /// The position of the values (x, y): x runs from XStart at the left to XEnd at the right
        /// of the bounds, y from YStart at the bottom to YEnd at the top. For bounds (60, 20, 400,
        /// 200) and ranges 0..10 and 0..100, (5, 25) lies at (260, 170).
        /// </summary>
        public Point ToPlot(double x, double y)
        {
            return new Point(Bounds.Left + (x - XStart) / (XEnd - XStart) * Bounds.Width,
                             Bounds.Bottom - (y - YStart) / (YEnd - YStart) * Bounds.Height);
        }

        /// <summary>Pixels between the closest X of the points (the visible range for fewer than two).</summary>
        public double SlotWidth(List<ChartPoint> points)
        {
            double[] xs = points.Select(p => p.X).Distinct().OrderBy(x => x).ToArray();
            double gap = XEnd - XStart;
            for (int i = 1; i < xs.Length; i++)
            {
                gap = Math.Min(gap, xs[i] - xs[i - 1]);
            }
            return gap / (XEnd - XStart) * Bounds.Width;
        }

        /// <summary>
        /// The band of a strip line within the bounds: across its own axis from Start, Width wide;
        /// along the other axis over the whole range, or SegmentStartValue..SegmentEndValue.
        /// </summary>
        public Rect Band(ChartStripLine line, bool onPrimaryAxis)
        {
            double from = line.IsSegmented ? line.SegmentStartValue : onPrimaryAxis ? YStart : XStart;
            double to = line.IsSegmented ? line.SegmentEndValue : onPrimaryAxis ? YEnd : XEnd;
            Rect band = onPrimaryAxis
                ? new Rect(ToPlot(line.Start, from), ToPlot(line.Start + line.Width, to))
                : new Rect(ToPlot(from, line.Start), ToPlot(to, line.Start + line.Width));
            band.Intersect(Bounds);
            return band;
        }
    }

    /// <summary>A chart with a horizontal primary and a vertical secondary axis.</summary>
    [ContentProperty("Series")]
    public class SfChart : Control
    {
        private const double LeftMargin = 60, TopMargin = 20, RightMargin = 10, BottomMargin = 40;
        private static readonly Brush[] Palette = { Brushes.RoyalBlue, Brushes.DarkOrange, Brushes.SeaGreen, Brushes.Firebrick, Brushes.MediumPurple };
        private static readonly Brush[] StripPalette = { new SolidColorBrush(Color.FromArgb(80, 60, 179, 113)), Brushes.OrangeRed };
        private ChartAxis primaryAxis;
        private ChartAxis secondaryAxis;
        private Rect plotBounds = new Rect(0, 0, 1, 1);

        static SfChart()
        {
            BackgroundProperty.OverrideMetadata(typeof(SfChart), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));
            StripPalette[0].Freeze();
        }

        public SfChart()
        {
            Series = new ChartChildren<ChartSeries>(AddLogicalChild, RemoveLogicalChild, InvalidateVisual);
            Behaviors = new ChartChildren<ChartBehavior>(b => ((ChartBehavior)b).Chart = this, b => ((ChartBehavior)b).Chart = null, () => { });
            PrimaryAxis = new NumericalAxis();
            SecondaryAxis = new NumericalAxis();
        }

        public ObservableCollection<ChartSeries> Series { get; }

        public ObservableCollection<ChartBehavior> Behaviors { get; }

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

        internal Rect PlotBounds => plotBounds;

        protected override IEnumerator LogicalChildren => new object[] { PrimaryAxis, SecondaryAxis }.Concat(Series).GetEnumerator();

        /// <summary>A dependency property of a chart part whose change redraws the chart.</summary>
        internal static DependencyProperty Register<TOwner, TValue>(string name, TValue defaultValue)
        {
            return DependencyProperty.Register(name, typeof(TValue), typeof(TOwner), new PropertyMetadata(defaultValue, (d, e) => Redraw(d)));
        }

        /// <summary>Redraws the chart that a series, axis or strip line belongs to.</summary>
        internal static void Redraw(DependencyObject part)
        {
            while (part != null && !(part is SfChart))
            {
                part = LogicalTreeHelper.GetParent(part);
            }
            (part as SfChart)?.InvalidateVisual();
        }

        /// <summary>
        /// The axis value at a point of the chart, as last drawn: the primary axis runs left to
        /// right over the plot area, any other axis bottom to top.
        /// </summary>
        public double PointToValue(ChartAxis axis, Point point)
        {
            double fraction = axis == PrimaryAxis
                ? (point.X - plotBounds.Left) / plotBounds.Width
                : (plotBounds.Bottom - point.Y) / plotBounds.Height;
            return axis.VisibleStart + fraction * (axis.VisibleEnd - axis.VisibleStart);
        }

        /// <summary>Saves the chart as it is shown, as BMP or JPEG by the file's extension, else PNG.</summary>
        public void Save(string fileName)
        {
            var bitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            BitmapEncoder encoder = extension == ".bmp" ? new BmpBitmapEncoder()
                : extension == ".jpg" || extension == ".jpeg" ? new JpegBitmapEncoder()
                : (BitmapEncoder)new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        private ChartAxis SetAxis(ChartAxis old, ChartAxis axis)
        {
            RemoveLogicalChild(old);
            AddLogicalChild(axis);
            InvalidateVisual();
            return axis;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(double.IsInfinity(constraint.Width) ? 400 : constraint.Width, double.IsInfinity(constraint.Height) ? 300 : constraint.Height);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            foreach (ChartZoomPanBehavior zoom in Behaviors.OfType<ChartZoomPanBehavior>())
            {
                zoom.Zoom(e.GetPosition(this), e.Delta > 0);
                e.Handled = true;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            plotBounds = new Rect(LeftMargin, TopMargin, Math.Max(ActualWidth - LeftMargin - RightMargin, 1), Math.Max(ActualHeight - TopMargin - BottomMargin, 1));
            dc.DrawRectangle(Background, null, new Rect(RenderSize));

            // The axes span the data (a category axis half a slot beyond the first and last item),
            // unless their Minimum and Maximum are set.
            bool byIndex = PrimaryAxis is CategoryAxis;
            var all = Series.Select(s => (Series: s, Points: s.Points(byIndex))).ToList();
            double xMin = double.PositiveInfinity, xMax = double.NegativeInfinity, yMin = double.PositiveInfinity, yMax = double.NegativeInfinity;
            var stack = new Dictionary<double, double>();
            foreach (var (series, points) in all)
            {
                foreach (ChartPoint point in points)
                {
                    xMin = Math.Min(xMin, point.X);
                    xMax = Math.Max(xMax, point.X);
                    foreach (double y in series.Extent(point, stack).Where(v => !double.IsNaN(v)))
                    {
                        yMin = Math.Min(yMin, y);
                        yMax = Math.Max(yMax, y);
                    }
                }
            }
            if (byIndex)
            {
                xMin -= 0.5;
                xMax += 0.5;
            }
            PrimaryAxis.Fit(xMin, xMax);
            SecondaryAxis.Fit(yMin, yMax);
            var plot = new PlotArea(plotBounds, PrimaryAxis, SecondaryAxis);

            dc.PushClip(new RectangleGeometry(plotBounds));
            DrawStripLines(dc, plot, PrimaryAxis, true);
            DrawStripLines(dc, plot, SecondaryAxis, false);
            stack.Clear();
            for (int i = 0; i < all.Count; i++)
            {
                all[i].Series.Draw(dc, plot, all[i].Points, Palette[i % Palette.Length], stack);
            }
            dc.Pop();

            var axisPen = new Pen(Foreground ?? Brushes.Black, 1);
            dc.DrawLine(axisPen, plotBounds.BottomLeft, plotBounds.BottomRight);
            dc.DrawLine(axisPen, plotBounds.BottomLeft, plotBounds.TopLeft);
            List<ChartPoint> categories = all.Count > 0 ? all[0].Points : new List<ChartPoint>();
            foreach (var (value, text) in PrimaryAxis.Labels(categories, plotBounds.Width))
            {
                FormattedText label = Text(text);
                dc.DrawText(label, new Point(plot.ToPlot(value, 0).X - label.Width / 2, plotBounds.Bottom + 2));
            }
            foreach (var (value, text) in SecondaryAxis.Labels(categories, plotBounds.Height))
            {
                FormattedText label = Text(text);
                dc.DrawText(label, new Point(plotBounds.Left - label.Width - 3, plot.ToPlot(0, value).Y - label.Height / 2));
            }
            if (PrimaryAxis.Header != null)
            {
                FormattedText header = Text(Convert.ToString(PrimaryAxis.Header, CultureInfo.CurrentCulture));
                dc.DrawText(header, new Point(plotBounds.Left + (plotBounds.Width - header.Width) / 2, plotBounds.Bottom + 20));
            }
            if (SecondaryAxis.Header != null)
            {
                dc.DrawText(Text(Convert.ToString(SecondaryAxis.Header, CultureInfo.CurrentCulture)), new Point(2, 2));
            }

            // The series' labels, each after a square of its colour, right-aligned above the plot.
            double right = plotBounds.Right;
            for (int i = all.Count - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(all[i].Series.Label))
                {
                    FormattedText label = Text(all[i].Series.Label);
                    right -= label.Width;
                    dc.DrawText(label, new Point(right, 2));
                    right -= 12;
                    dc.DrawRectangle(Palette[i % Palette.Length], null, new Rect(right, 5, 8, 8));
                    right -= 8;
                }
            }
        }

        private static void DrawStripLines(DrawingContext dc, PlotArea plot, ChartAxis axis, bool onPrimaryAxis)
        {
            for (int i = 0; i < axis.StripLines.Count; i++)
            {
                Rect band = plot.Band(axis.StripLines[i], onPrimaryAxis);
                if (axis.StripLines[i].Visibility == Visibility.Visible && !band.IsEmpty)
                {
                    dc.DrawRectangle(StripPalette[i % StripPalette.Length], null, band);
                }
            }
        }

        private FormattedText Text(string text)
        {
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), 11, Foreground ?? Brushes.Black, 1.0);
        }
    }

    /// <summary>Something a chart does on the user's input; the chart sets itself when the behaviour is added to its Behaviors.</summary>
    public abstract class ChartBehavior
    {
        public SfChart Chart { get; set; }
    }

    /// <summary>Zooming of a chart's axes: the mouse wheel zooms both about the pointer.</summary>
    public class ChartZoomPanBehavior : ChartBehavior
    {
        /// <summary>Shows both axes whole again.</summary>
        public void Reset()
        {
            if (Chart == null)
            {
                return;
            }
            foreach (ChartAxis axis in new[] { Chart.PrimaryAxis, Chart.SecondaryAxis })
            {
                axis.ZoomFactor = 1;
                axis.ZoomPosition = 0;
            }
        }

        /// <summary>Shows 0.8 (zooming in) or 1.25 times as much of each axis, keeping the values under the pointer in place.</summary>
        internal void Zoom(Point at, bool zoomIn)
        {
            double factor = zoomIn ? 0.8 : 1.25;
            Rect plot = Chart.PlotBounds;
            Zoom(Chart.PrimaryAxis, (at.X - plot.Left) / plot.Width, factor);
            Zoom(Chart.SecondaryAxis, (plot.Bottom - at.Y) / plot.Height, factor);
        }

        private static void Zoom(ChartAxis axis, double fraction, double factor)
        {
            double zoomFactor = Math.Min(1, Math.Max(0.01, axis.ZoomFactor * factor));
            double position = axis.ZoomPosition + (axis.ZoomFactor - zoomFactor) * Math.Min(1, Math.Max(0, fraction));
            axis.ZoomPosition = Math.Min(1 - zoomFactor, Math.Max(0, position));
            axis.ZoomFactor = zoomFactor;
        }
    }
}
