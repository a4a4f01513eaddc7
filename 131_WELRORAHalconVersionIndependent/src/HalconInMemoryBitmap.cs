using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace WELRORA.Halcon.VersionIndependentII
{
    /// <summary>Image conversion that needs no Halcon, shared by the Halcon plug-ins.</summary>
    public static class HalconVersionIndependent
    {
        /// <summary>
        /// A 24-bit bitmap from three byte planes in memory (as Halcon hands out the channels of an
        /// RGB image: width * height bytes each, row after row). The planes are copied, so the
        /// bitmap stays valid after the image is gone.
        /// </summary>
        public static unsafe Bitmap HalconInMemoryBitmap2Bitmap(int width, int height, IntPtr red, IntPtr green, IntPtr blue)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte* r = (byte*)red, g = (byte*)green, b = (byte*)blue;
                for (int y = 0; y < height; y++)
                {
                    byte* line = (byte*)data.Scan0 + y * data.Stride;
                    for (int x = 0, i = y * width; x < width; x++, i++)
                    {
                        line[3 * x] = b[i];
                        line[3 * x + 1] = g[i];
                        line[3 * x + 2] = r[i];
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }
    }
}
