/*
 * Turns a System.Drawing bitmap into an 8-bit single-channel EmguCV grayscale image. It locks the
 * whole pixel buffer read-only in the bitmap's own format, wraps that memory as a Bgr, Bgra or
 * Gray image by pixel format, and returns a converted or copied image. The unlock runs in a
 * finally block, so it happens whether conversion succeeds or fails. Each failing stage is
 * rethrown as SyveliaException with the cause attached.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using Emgu.CV;
using Emgu.CV.Structure;

namespace Syvelia.CV
{
    public static class SyveliaGeneric
    {

        /// <summary>
        /// Returns EmguCV image of input bitmap
        /// </summary>
        /// <param name="bmp">
        /// Input bitmap
        /// </param>
        /// <returns>Grayscale image of the bitmap</returns>
        public static Image<Gray, Byte> Bitmap2Image(Bitmap bmp)
        {
            Image<Gray, Byte> image;
            BitmapData bitmapdata = null;
            try
            {
                bitmapdata = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.ReadOnly,
                    bmp.PixelFormat);
            }
            catch (Exception ex)
            {
                throw new SyveliaException("Unable to lock bitmap bits.", ex);
            }

            try
            {
                if (bmp.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    image = new Image<Bgr, Byte>(bmp.Width, bmp.Height, bitmapdata.Stride, bitmapdata.Scan0)
                        .Convert<Gray, Byte>();
                }
                else if (bmp.PixelFormat == PixelFormat.Format32bppRgb || bmp.PixelFormat == PixelFormat.Format32bppArgb)
                {
                    image = new Image<Bgra, Byte>(bmp.Width, bmp.Height, bitmapdata.Stride, bitmapdata.Scan0)
                        .Convert<Gray, Byte>();
                }
                else if (bmp.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    // Copy() is needed here because this wrapper uses the locked buffer itself,
                    // and that memory is released by UnlockBits below; the other branches already
                    // get a new image from Convert.
                    image = new Image<Gray, Byte>(bmp.Width, bmp.Height, bitmapdata.Stride, bitmapdata.Scan0)
                        .Copy();
                }
                else
                {
                    // Formats not listed above land here, and the catch below wraps this exception
                    // as "Unable to convert bitmap."
                    throw new SyveliaException("Unsupported pixel format.");
                }
            }
            catch (Exception ex)
            {
                throw new SyveliaException("Unable to convert bitmap.", ex);
            }
            finally
            {
                try
                {
                    if (bitmapdata != null)
                    {
                        bmp.UnlockBits(bitmapdata);
                    }
                }
                catch (Exception ex)
                {
                    // If this throws while a conversion exception is in flight, this exception
                    // replaces it.
                    throw new SyveliaException("Unable to unlock bitmap bits.", ex);
                }
            }

            return image;
        }
    }
}
