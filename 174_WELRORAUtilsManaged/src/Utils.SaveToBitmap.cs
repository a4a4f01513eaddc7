using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Saves the bitmap in the format its file name's extension tells (.bmp, .jpg/.jpeg, .gif,
        /// .tif/.tiff; PNG otherwise), creating the directory when needed.
        /// </summary>
        public static void SaveToBitmap(string fileName, Bitmap bitmap)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(directory);
            ImageFormat format;
            switch (Path.GetExtension(fileName).ToUpperInvariant())
            {
                case ".BMP": format = ImageFormat.Bmp; break;
                case ".JPG":
                case ".JPEG": format = ImageFormat.Jpeg; break;
                case ".GIF": format = ImageFormat.Gif; break;
                case ".TIF":
                case ".TIFF": format = ImageFormat.Tiff; break;
                default: format = ImageFormat.Png; break;
            }
            bitmap.Save(fileName, format);
            ReportProgress(string.Format("Graph saved to '{0}'", fileName));
        }
    }
}
