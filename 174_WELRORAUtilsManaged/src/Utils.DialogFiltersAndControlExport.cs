using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WELRORA.UtilsManaged
{
    // Members 117's wafer-map window (WindowWaferMap) calls for its save and export dialogs.
    public static partial class Utils
    {
        public const string ImageFileFilterChooseSave = "PNG image (*.png)|*.png|JPEG image (*.jpg)|*.jpg|Bitmap image (*.bmp)|*.bmp";

        public const string PdfFileFilter = "PDF document (*.pdf)|*.pdf";

        /// <summary>The one-based FilterIndex of the dialog filter entry whose pattern is *<paramref name="extension"/>; 1 when none matches.</summary>
        public static int GetOneBasedIndexInDlgFilter(string filter, string extension)
        {
            string[] parts = filter.Split('|');
            for (int i = 1; i < parts.Length; i += 2)
            {
                foreach (string pattern in parts[i].Split(';'))
                {
                    if (string.Equals(pattern.Trim(), "*" + extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return i / 2 + 1;
                    }
                }
            }
            return 1;
        }

        /// <summary>Renders the control as it is shown into an image file; the extension (.png, .jpg, .bmp) picks the format.</summary>
        public static void ExportControl(FrameworkElement control, string fileName)
        {
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(control.ActualWidth)), Math.Max(1, (int)Math.Ceiling(control.ActualHeight)), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(control);
            BitmapEncoder encoder;
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>The file's name with <paramref name="suffix"/> put before its extension ("lot7.csv", "_x" gives "lot7_x.csv"); empty without a file.</summary>
        public static string ProposeFileName(string fileName, string suffix)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            return Path.GetFileNameWithoutExtension(fileName) + suffix + Path.GetExtension(fileName);
        }
    }
}
