using System;
using System.Drawing;
using System.Drawing.Imaging;

using Emgu.CV;
using Emgu.CV.Structure;

namespace Syvelia.CV
{
    public static class SyveliaFocus
    {
        /// <summary>
        /// Returns focus value, i.e. contrast measure of input bitmap. 
        /// </summary>
        /// <param name="bitmap">Bitmap to process.</param>
        /// <returns>Measure of contrast.</returns>
        public static double getFocusValue(Bitmap bitmap)
        {
            // A null bitmap is reported as an argument error before any locking happens, so it is
            // not wrapped in a SyveliaException.
            if (bitmap == null)
            {
                throw new ArgumentException("Parameter cannot be null", "bitmap");
            }

            double focus = 0.0;
            BitmapData bitmapdata = null;
            try
            {
                // The bits are locked in the bitmap's own pixel format so the overload below can
                // pick the matching channel layout without a conversion copy.
                bitmapdata = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly,
                    bitmap.PixelFormat);
                focus = getFocusValue(bitmap.Width, bitmap.Height, bitmapdata.Stride, bitmapdata.Scan0,
                    bitmap.PixelFormat);
            }
            catch (Exception ex)
            {
                throw new SyveliaException("Unable to convert bitmap", ex);
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable even when the focus computation
                // throws; bitmapdata stays null if LockBits itself failed.
                if (bitmapdata != null)
                {
                    bitmap.UnlockBits(bitmapdata);
                }
            }

            return focus;
        }

        /// <summary>
        /// Returns focus value, i.e. contrast measure of input bitmap. 
        /// </summary>
        /// <param name="width">Width of bitmap</param>
        /// <param name="height">Height of bitmap</param>
        /// <param name="stride">Stride value of bitmap</param>
        /// <param name="scan0">First pixel pointer of bitmap</param>
        /// <param name="pixelformat">Pixel format of bitmap</param>
        /// <returns>Measure of contrast.</returns>
        public static double getFocusValue(int width, int height, int stride, IntPtr scan0, PixelFormat pixelformat)
        {
            if (scan0 == IntPtr.Zero)
            {
                throw new ArgumentException("Parameter cannot be null", "scan0");
            }

            // Stride must hold at least one row of pixels in bytes; rows may be padded beyond that.
            if (Math.Abs(stride) < width * (Image.GetPixelFormatSize(pixelformat) / 8))
            {
                throw new ArgumentException("Parameter should cover width in bytes", "stride");
            }

            Image<Gray, Byte> image;
            try
            {
                // Colour formats are reduced to 8-bit gray; 8bpp indexed data is taken as gray
                // values directly, ignoring any palette.
                if (pixelformat == PixelFormat.Format24bppRgb)
                {
                    image = new Image<Bgr, Byte>(width, height, stride, scan0).Convert<Gray, Byte>();
                }
                else if (pixelformat == PixelFormat.Format32bppRgb || pixelformat == PixelFormat.Format32bppArgb)
                {
                    image = new Image<Bgra, Byte>(width, height, stride, scan0).Convert<Gray, Byte>();
                }
                else if (pixelformat == PixelFormat.Format8bppIndexed)
                {
                    image = new Image<Gray, Byte>(width, height, stride, scan0);
                }
                else
                {
                    // Thrown inside the try, so callers see it wrapped again as "Unable to convert
                    // image data.".
                    throw new SyveliaException("Unsupported pixel format.");
                }
            }
            catch (Exception ex)
            {
                throw new SyveliaException("Unable to convert image data.", ex);
            }

            return getFocusValue(image);
        }

        /// <summary>
        /// Sharpness is the mean of the squared 3x3 Laplacian: sharper edges give larger second
        /// derivatives and a higher value. Images of 5 pixels or less in either dimension are
        /// rejected.
        /// </summary>
        private static double getFocusValue(Image<Gray, Byte> image)
        {
            if (image.Width <= 5)
            {
                throw new ArgumentException("Image width is too small");
            }
            if (image.Height <= 5)
            {
                throw new ArgumentException("Image height is too small");
            }

            try
            {
                Gray average; MCvScalar scalardev;
                // Only the average is used; the standard deviation output is discarded.
                image.Laplace(3).Pow(2).AvgSdv(out average, out scalardev);

                return average.Intensity;
            }
            catch (Exception ex)
            {
                throw new SyveliaException("Cannot determine focus measure.", ex);
            }
        }
    }
}
