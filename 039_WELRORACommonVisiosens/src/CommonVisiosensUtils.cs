/*
 * Static helpers for camera images, all independent and sharing only the two constants. They
 * derive the field of view from a magnification factor and map WPF pixel formats to GDI+ ones.
 * They compute an unpadded row stride, shrink a ushort sample to a byte and swap red and blue in
 * packed 3-byte pixels. They also copy a locked GDI+ bitmap into a WPF WriteableBitmap and save an
 * image through a file dialog.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using MessageBox = System.Windows.MessageBox;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace WELRORA.CommonVisiosens
{
    public static class CommonVisiosensUtils
    {
        public const double DefaultMagnificationFactor = 6.0;
        public const double DefaultFovWidth = 0.0018784;

        /// <summary>
        /// Width scales inversely with magnification from the width at the default factor 6, and
        /// height keeps a 4:3 ratio; for example a factor of 12 gives width 0.0018784 * 6 / 12 =
        /// 0.0009392 and height 0.0007044. The math is double, so a factor of 0 yields infinity
        /// instead of throwing.
        /// </summary>
        public static void GetFieldOfView(double magnificationFactor, out double width, out double height)
        {
            double DefaultFovWidth = CommonVisiosensUtils.DefaultFovWidth;
            width = DefaultFovWidth * DefaultMagnificationFactor / magnificationFactor;
            height = 3.0 * width / 4.0;
        }

        /// <summary>
        /// Both Rgb24 and Bgr24 map to Format24bppRgb; any other format throws
        /// NotSupportedException naming the calling function.
        /// </summary>
        public static System.Drawing.Imaging.PixelFormat MediaPixelFormatToImagingPixelFormat(System.Windows.Media.PixelFormat pixelFormat)
        {
            if (pixelFormat == System.Windows.Media.PixelFormats.Rgb24)
                return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            if (pixelFormat == System.Windows.Media.PixelFormats.Bgr24)
                return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            throw new NotSupportedException(string.Format("{0}({1}), conversion to System.Drawing.Imaging.PixelFormat not supported", Utils45.GetNameOfCallingFunction("MediaPixelFormatToImagingPixelFormat"), (object) pixelFormat));
        }

        /// <summary>
        /// The byte stride of unpadded rows, for example 3 * width for 24 bits per pixel.
        /// </summary>
        public static int StrideCalculate(int bitsPerPixel, int windowWidth)
        {
            // Bits are rounded up to whole bytes first, so 12 bits per pixel gives (12 + 7) / 8 =
            // 2 bytes and a width of 100 gives 200.
            return (bitsPerPixel + 7) / 8 * windowWidth;
        }

        /// <summary>
        /// Divides by 4, so only inputs up to 1023 fit a byte; for example 1020 gives 255.
        /// </summary>
        public static byte UshortToByte(ushort value)
        {
            if ((int)value == 0)
                return (byte) value;
            else
                return (byte) ((uint) value / 4U);
        }

        /// <summary>
        /// Swaps the first and third byte of each 3-byte group in place, so the length must be a
        /// multiple of 3 for index + 2 to stay in range.
        /// </summary>
        public static void SwapColorsRedAndBlue(byte[] sourceArr)
        {
            int length = sourceArr.Length;
            for (int index = 0; index < length; index += 3)
            {
                byte temp = sourceArr[index + 2];
                sourceArr[index + 2] = sourceArr[index];
                sourceArr[index] = temp;
            }
        }

        /// <summary>
        /// The buffer size passed is stride times height, so padded rows are covered. A size
        /// mismatch with the target makes the write throw ArgumentException.
        /// </summary>
        public static void CopyBitmapToWriteableBitmap(System.Drawing.Bitmap bitmap, ref System.Windows.Media.Imaging.WriteableBitmap writeableBitmap)
        {
            int bytesPerPixel = ImageUtils.GetBytesPerPixel(bitmap.PixelFormat);
            // Locks the source's full area in its own pixel format, so Scan0 and Stride describe
            // its memory until the finally block releases it, also when the write throws.
            System.Drawing.Imaging.BitmapData bitmapdata = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
            try
            {
                // The target rectangle is the WriteableBitmap's own size, while the buffer size
                // and stride come from the source, so both images must match in size and layout.
                writeableBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, writeableBitmap.PixelWidth, writeableBitmap.PixelHeight), bitmapdata.Scan0, bitmapdata.Stride * bitmap.Height, bitmapdata.Stride, 0, 0);
            }
            catch (System.ArgumentException)
            {
                Trace.WriteLine(string.Format("Rectangle = 0, 0, {0}, {1}", (object)writeableBitmap.PixelWidth, (object)writeableBitmap.PixelHeight));
                Trace.WriteLine(string.Format("sourceBufferSize = Stride * Height = {0} x {1} = {2}, bytesPerPixel = {3}", (object)bitmapdata.Stride, (object)bitmap.Height, (object)(bitmapdata.Stride * bitmap.Height), (object)bytesPerPixel));
                Trace.WriteLine(string.Format("bitmapData.Stride = {0}", (object)bitmapdata.Stride));
                throw;
            }
            finally
            {
                bitmap.UnlockBits(bitmapdata);
            }
        }

        public static void SaveBitmapSourceAsFile(System.Windows.Media.Imaging.BitmapSource bitmapSource)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.DefaultExt = ".bmp";
                saveFileDialog.Filter = "BMP|*.bmp|JPG|*.jpg|GIF|*.gif|PNG|*.png|TIFF|*.tif";
                bool? dialogResult = saveFileDialog.ShowDialog();
                // Only an explicit true from ShowDialog proceeds; false or null from a cancelled
                // dialog returns without saving.
                if (!(dialogResult.GetValueOrDefault() == true & dialogResult.HasValue))
                    return;
                Utils.SaveBitmapSource(saveFileDialog.FileName, bitmapSource, System.Windows.Media.PixelFormats.Bgr32);
            }
            catch (System.Exception ex)
            {
                // Any failure from the dialog or the save is reported in a message box and not
                // rethrown.
                MessageBox.Show(ex.Message, "Save error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
