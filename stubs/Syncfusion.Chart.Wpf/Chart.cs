// Stand-in for Syncfusion.Windows.Chart's Chart (Syncfusion.Chart.Wpf), written from the CondorSigma
// chart controls: a control that shows its areas one above the other and saves itself as an image
// (by the file's extension) or as an XPS document.
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace Syncfusion.Windows.Chart
{
    [ContentProperty("Areas")]
    public class Chart : Control
    {
        private readonly ChartStack stack;

        public Chart()
        {
            stack = new ChartStack(this, Areas, a => { AddVisualChild(a); AddLogicalChild(a); }, a => { RemoveVisualChild(a); RemoveLogicalChild(a); });
            Legends.CollectionChanged += (s, e) =>
            {
                foreach (ChartLegend legend in Legends)
                {
                    if (legend.Parent == null)
                    {
                        AddLogicalChild(legend);
                    }
                }
            };
        }

        public ChartAreasCollection Areas { get; } = new ChartAreasCollection();

        public ObservableCollection<ChartLegend> Legends { get; } = new ObservableCollection<ChartLegend>();

        /// <summary>Whether the chart lets go of its resources when it is unloaded.</summary>
        public bool DisposeOnUnload { get; set; }

        public override void EndInit()
        {
            base.EndInit();
            foreach (ChartArea area in Areas)
            {
                area.Refresh();
            }
        }

        /// <summary>Saves the chart as it is shown: BMP, JPEG or GIF by the file's extension, else PNG.</summary>
        public void Save(string fileName)
        {
            BitmapSource bitmap = Render();
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            BitmapEncoder encoder = extension == ".bmp" ? new BmpBitmapEncoder()
                : extension == ".jpg" || extension == ".jpeg" ? new JpegBitmapEncoder()
                : extension == ".gif" ? new GifBitmapEncoder()
                : (BitmapEncoder)new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>Saves the chart as a one-page XPS document.</summary>
        public void SaveToXps(string fileName)
        {
            using (var document = new XpsDocument(fileName, FileAccess.ReadWrite, CompressionOption.Normal))
            {
                XpsDocument.CreateXpsDocumentWriter(document).Write(this);
            }
        }

        private BitmapSource Render()
        {
            if (ActualWidth < 1 || ActualHeight < 1)
            {
                Measure(new Size(800, 600));
                Arrange(new Rect(0, 0, 800, 600));
            }
            var bitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            return bitmap;
        }

        protected override int VisualChildrenCount => stack.Count;

        protected override Visual GetVisualChild(int index) => stack[index];

        protected override System.Collections.IEnumerator LogicalChildren => stack.Logical(Legends.Cast<object>().ToArray());

        protected override Size MeasureOverride(Size constraint) => stack.Measure(constraint);

        protected override Size ArrangeOverride(Size arrangeBounds) => stack.Arrange(arrangeBounds);
    }
}
