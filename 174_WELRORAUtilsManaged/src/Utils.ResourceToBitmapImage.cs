using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The picture pictureLocation (a path relative to resourceDir, or a full path or URI),
        /// loaded at once so the file is not kept open.
        /// </summary>
        public static BitmapImage ResourceToBitmapImage(string resourceDir, string pictureLocation)
        {
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.UriSource = new Uri(Path.Combine(resourceDir ?? string.Empty, pictureLocation), UriKind.RelativeOrAbsolute);
            bitmapImage.EndInit();
            return bitmapImage;
        }
    }
}
