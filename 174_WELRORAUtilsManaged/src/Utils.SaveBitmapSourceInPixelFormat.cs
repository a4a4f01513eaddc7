using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Saves the image in the given pixel format, encoded as the file extension says (bmp, jpg,
        /// gif, png, tif, ...). An unknown extension throws ImageExtensionNotSupportedException.
        /// </summary>
        public static void SaveBitmapSource(string fileName, BitmapSource bitmapSource, PixelFormat pixelFormat)
        {
            BitmapEncoder encoder = ExtensionToBitmapEncoder(Path.GetExtension(fileName), 100);
            if (encoder == null)
            {
                throw new ImageExtensionNotSupportedException(string.Format("Cannot save '{0}': unknown image extension", fileName));
            }
            BitmapSource converted = bitmapSource.Format == pixelFormat
                ? bitmapSource
                : new FormatConvertedBitmap(bitmapSource, pixelFormat, null, 0);
            encoder.Frames.Add(BitmapFrame.Create(converted));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
