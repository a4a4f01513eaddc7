// Stand-in for Syncfusion's SfChart, ChartAxis, ChartStripLine and ChartZoomPanBehavior
// (Syncfusion.UI.Xaml.Charts), written from the callers in WELRORA.GraphEngineSyncfusion: axes that
// span Minimum..Maximum (zoomed by ZoomFactor and ZoomPosition) across the chart's size.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.UI.Xaml.Charts
{
    /// <summary>A band across the chart from Start, Width axis units wide.</summary>
    public class ChartStripLine
    {
        public double Start { get; set; }

        public double Width { get; set; }
    }

    /// <summary>An axis from Minimum to Maximum; the visible part starts at ZoomPosition and spans ZoomFactor of it.</summary>
    public class ChartAxis : Control
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; } = 1;

        public double ZoomFactor { get; set; } = 1;

        public double ZoomPosition { get; set; }

        public ObservableCollection<ChartStripLine> StripLines { get; } = new ObservableCollection<ChartStripLine>();
    }

    /// <summary>A chart with a horizontal primary and a vertical secondary axis.</summary>
    public class SfChart : Control
    {
        public ChartAxis PrimaryAxis { get; set; } = new ChartAxis();

        public ChartAxis SecondaryAxis { get; set; } = new ChartAxis();

        /// <summary>
        /// The axis value at a point of the chart: the primary axis runs left to right over the
        /// chart's width, any other axis bottom to top over its height.
        /// </summary>
        public double PointToValue(ChartAxis axis, Point point)
        {
            double span = (axis.Maximum - axis.Minimum) * axis.ZoomFactor;
            double start = axis.Minimum + (axis.Maximum - axis.Minimum) * axis.ZoomPosition;
            double fraction = axis == PrimaryAxis ? point.X / ActualWidth : 1 - point.Y / ActualHeight;
            return start + fraction * span;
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
    }

    /// <summary>Zooming and panning of a chart's axes.</summary>
    public class ChartZoomPanBehavior
    {
        public SfChart Chart { get; set; }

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
    }
}
