using System.Drawing;
using System.Windows.Media.Imaging;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Extension forms of the bitmap helpers, for camera frames handed on to the UI.
    /// </summary>
    public static class BitmapExtensions
    {
        /// <summary>
        /// A copy with its own pixel data in the same pixel format, so the camera may reuse or
        /// dispose the original while the copy is shown.
        /// </summary>
        public static Bitmap CloneBitmap(this Bitmap bitmap)
        {
            return bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), bitmap.PixelFormat);
        }

        /// <summary>
        /// As ImageUtils.ConvertBitmapToBitmapSource.
        /// </summary>
        public static BitmapSource ConvertBitmapToBitmapSource(this Bitmap bitmap)
        {
            return ImageUtils.ConvertBitmapToBitmapSource(bitmap);
        }
    }
}
