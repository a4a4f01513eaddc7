/*
 * Converts VfImage frames from the VFU library into WPF pixel formats, WriteableBitmap contents
 * and GDI+ Bitmaps, optionally handing the raw frame bytes to a video recorder along the way.
 * ConvertToBitmap and ConvertToBitmapAndRecordVideo dispatch on ImageFormat to per-format helpers,
 * and the byte-array paths end in CopyRowsToBitmap, which copies source rows into a newly
 * allocated Bitmap. The RGB24 paths consult Settings.Default.ReverseColors and swap red and blue
 * in place in the caller's array before conversion. Formatting helpers at the end render
 * white-balance factors and parameter ranges with invariant culture.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VFU;
using WELRORA.CommonVisiosens;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.vEye_v1_1;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace WELRORA.vEye_v1_1
{
    internal static class vEyeUtils
    {
        /// <summary>
        /// Goes through the WPF format first, so it throws for the same formats
        /// vfImageFormatToMediaPixelFormat rejects.
        /// </summary>
        internal static PixelFormat vfImageFormatToImagingPixelFormat(VfImageFormat vfImageFormat)
        {
            return CommonVisiosensUtils.MediaPixelFormatToImagingPixelFormat(vfImageFormatToMediaPixelFormat(vfImageFormat));
        }

        internal static System.Windows.Media.PixelFormat vfImageFormatToMediaPixelFormat(VfImageFormat vfImageFormat)
        {
            // Four outcomes: the first eight formats throw NotSupportedException, four map to
            // Gray8, five to Rgb24, two to Bgr24, and any value not listed throws
            // ArgumentOutOfRangeException.
            switch (vfImageFormat)
            {
                case VfImageFormat.IMG_FORMAT_RAW:
                case VfImageFormat.IMG_FORMAT_RAWALT:
                case VfImageFormat.IMG_FORMAT_BGR555:
                case VfImageFormat.IMG_FORMAT_COL12:
                case VfImageFormat.IMG_FORMAT_MONO_12:
                case VfImageFormat.IMG_FORMAT_SCALED_COL:
                case VfImageFormat.IMG_FORMAT_SCALED_MONO:
                case VfImageFormat.IMG_FORMAT_BGRX8888:
                    throw new NotSupportedException("ImageFormat is only for information purposes.");
                case VfImageFormat.IMG_FORMAT_PICTURE:
                case VfImageFormat.IMG_FORMAT_MONO8:
                case VfImageFormat.IMG_FORMAT_INVALID:
                case VfImageFormat.IMG_FORMAT_GREY10RAW:
                    return PixelFormats.Gray8;
                case VfImageFormat.IMG_FORMAT_RGB24:
                case VfImageFormat.IMG_FORMAT_RGBX8888:
                case VfImageFormat.IMG_FORMAT_RGB48:
                case VfImageFormat.IMG_FORMAT_VISIOSENS_BITMAP:
                case VfImageFormat.IMG_FORMAT_RGB888:
                    return PixelFormats.Rgb24;
                case VfImageFormat.IMG_FORMAT_BGR24:
                case VfImageFormat.IMG_FORMAT_RGB10RAW:
                    return PixelFormats.Bgr24;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The copy gets its own pixel buffer, so an in-place change such as a red/blue swap on one
        /// image leaves the other untouched. The cast must match the format's case; for example a
        /// MONO8 image whose ImageData is not a byte[] fails with InvalidCastException.
        /// </summary>
        internal static VfImage Clone(VfImage vfImage)
        {
            var image = new VfImage { ImageWidth = vfImage.ImageWidth, ImageHeight = vfImage.ImageHeight, ImageFormat = vfImage.ImageFormat };
            switch (vfImage.ImageFormat)
            {
                case VfImageFormat.IMG_FORMAT_MONO8:
                case VfImageFormat.IMG_FORMAT_RAW:
                case VfImageFormat.IMG_FORMAT_RAWALT:
                case VfImageFormat.IMG_FORMAT_BGR555:
                case VfImageFormat.IMG_FORMAT_RGB24:
                case VfImageFormat.IMG_FORMAT_BGR24:
                case VfImageFormat.IMG_FORMAT_RGBX8888:
                case VfImageFormat.IMG_FORMAT_BGRX8888:
                    image.ImageData = ((byte[])vfImage.ImageData).Clone();
                    break;
                case VfImageFormat.IMG_FORMAT_MONO_12:
                case VfImageFormat.IMG_FORMAT_SCALED_MONO:
                case VfImageFormat.IMG_FORMAT_GREY10RAW:
                case VfImageFormat.IMG_FORMAT_COL12:
                case VfImageFormat.IMG_FORMAT_SCALED_COL:
                case VfImageFormat.IMG_FORMAT_RGB48:
                case VfImageFormat.IMG_FORMAT_RGB10RAW:
                    image.ImageData = ((ushort[])vfImage.ImageData).Clone();
                    break;
                case VfImageFormat.IMG_FORMAT_RGB888:
                case VfImageFormat.IMG_FORMAT_VISIOSENS_BITMAP:
                    image.ImageData = ((Bitmap)vfImage.ImageData).Clone();
                    break;
                // These two are rejected here even though vfImageFormatToMediaPixelFormat maps
                // them to Gray8.
                case VfImageFormat.IMG_FORMAT_PICTURE:
                case VfImageFormat.IMG_FORMAT_INVALID:
                    throw new NotSupportedException("ImageFormat is invalid for use in VfImage structure.");
                default:
                    throw new NotImplementedException($"{typeof(vEyeUtils)}.{Utils45.GetNameOfCallingFunction()}, vfImage.ImageFormat = {vfImage.ImageFormat}");
            }
            return image;
        }

        internal static void CopyVfImageToWriteableBitmap(VfImage vfImage, ref WriteableBitmap writeableBitmap)
        {
            // Computed before the type check, so an unsupported ImageFormat throws even when
            // ImageData is a Bitmap whose branch does not use it.
            var mediaPixelFormat = vfImageFormatToMediaPixelFormat(vfImage.ImageFormat);

            if (vfImage.ImageData is byte[])
            {
                var data = (Array)vfImage.ImageData;
                var stride = CommonVisiosensUtils.StrideCalculate(mediaPixelFormat.BitsPerPixel, vfImage.ImageWidth);
                // The whole target rectangle is written, so the WriteableBitmap should already
                // match the image's size and pixel format; the stride is derived from the image
                // width, not from the bitmap.
                writeableBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, writeableBitmap.PixelWidth, writeableBitmap.PixelHeight), data, stride, 0);
            }
            else if (vfImage.ImageData is ushort[])
            {
                // Each 16-bit sample is narrowed to one byte by UshortToByte, giving a byte array
                // with the same element count before the write.
                var data = Array.ConvertAll((ushort[])vfImage.ImageData, CommonVisiosensUtils.UshortToByte);
                var stride = CommonVisiosensUtils.StrideCalculate(mediaPixelFormat.BitsPerPixel, vfImage.ImageWidth);
                writeableBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, writeableBitmap.PixelWidth, writeableBitmap.PixelHeight), data, stride, 0);
            }
            else if (vfImage.ImageData is Bitmap)
            {
                CommonVisiosensUtils.CopyBitmapToWriteableBitmap((Bitmap)vfImage.ImageData, ref writeableBitmap);
            }
            else
            {
                throw new NotSupportedException($"type of image.ImageData = '{vfImage.ImageData.GetType().FullName}'");
            }
        }

        internal static Bitmap Bgr888ToBitmap(VfImage image)
        {
            var data = (byte[])image.ImageData;
            // GDI+ Format24bppRgb stores bytes in memory as B, G, R, so BGR data is used
            // as is. The source rows are 3 * width bytes with no padding, e.g. 640 px wide gives
            // 1920 bytes per row, and are copied into a Bitmap that owns its memory.
            var bitmap = CopyRowsToBitmap(data, image.ImageWidth, image.ImageHeight, 3 * image.ImageWidth, PixelFormat.Format24bppRgb);
            // The source array stays reachable from the bitmap through Tag, although the pixels
            // were already copied into the bitmap's own memory.
            bitmap.Tag = data;
            return bitmap;
        }

        /// <summary>
        /// Copies height rows from the source buffer into a new Bitmap of the given format; data
        /// must hold at least (height - 1) * sourceStride + rowBytes bytes, otherwise Marshal.Copy
        /// throws.
        /// </summary>
        private static Bitmap CopyRowsToBitmap(byte[] data, int width, int height, int sourceStride, PixelFormat pixelFormat)
        {
            var bitmap = new Bitmap(width, height, pixelFormat);
            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, pixelFormat);
            try
            {
                // GDI+ pads each row to a multiple of four bytes, so the bitmap stride can exceed
                // the source stride. For width 641 at 24 bpp the source stride is 1923 and the
                // bitmap stride 1924, so 1923 bytes are copied per row and the pad byte is left
                // untouched. Abs handles a negative stride.
                var rowBytes = Math.Min(sourceStride, Math.Abs(bitmapData.Stride));
                for (var y = 0; y < height; y++)
                {
                    Marshal.Copy(data, y * sourceStride, bitmapData.Scan0 + y * bitmapData.Stride, rowBytes);
                }
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable even when a row copy throws.
                bitmap.UnlockBits(bitmapData);
            }
            return bitmap;
        }

        internal static Bitmap Rgb888ToBitmap(VfImage image)
        {
            // The swap changes image.ImageData itself, so afterwards the caller's VfImage holds
            // BGR bytes; converting the same image twice swaps the channels back.
            if (Settings.Default.ReverseColors)
            {
                CommonVisiosensUtils.SwapColorsRedAndBlue((byte[])image.ImageData);
            }
            return Bgr888ToBitmap(image);
        }

        private static Bitmap Rgb888ToBitmapAndRecordVideo(VfImage image, IRecordVideo recordVideo)
        {
            var data = (byte[])image.ImageData;
            if (Settings.Default.ReverseColors)
            {
                // Swapped before AddFrame, so the recorder receives the same channel order as the
                // returned bitmap.
                CommonVisiosensUtils.SwapColorsRedAndBlue(data);
            }
            if (recordVideo != null)
            {
                // A recorder failure is handled here and does not stop the frame from being
                // converted and returned.
                try
                {
                    recordVideo.AddFrame(data);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            }
            return Bgr888ToBitmap(image);
        }

        private static Bitmap Bgr888ToBitmapAndRecordVideo(VfImage image, IRecordVideo recordVideo)
        {
            try
            {
                // BGR data needs no swap, so the frame goes to the recorder unchanged.
                if (recordVideo != null)
                {
                    var data = (byte[])image.ImageData;
                    recordVideo.AddFrame(data);
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
            return Bgr888ToBitmap(image);
        }

        internal static Bitmap VisiosensBitmapToBitmap(VfImage vfImage)
        {
            // Byte-array data is read as Rgb24 rows, using the stride StrideCalculate gives for 24
            // bits per pixel and the image width; unlike IMG_FORMAT_RGB24, this path applies no
            // red/blue swap.
            var mediaPixelFormat = System.Windows.Media.PixelFormats.Rgb24;
            var stride = CommonVisiosensUtils.StrideCalculate(mediaPixelFormat.BitsPerPixel, vfImage.ImageWidth);
            var sourceBitmap = vfImage.ImageData as Bitmap;
            if (sourceBitmap != null)
            {
                // A Bitmap payload is returned as a separate clone, so disposing the result leaves
                // the VfImage's own bitmap intact.
                return (Bitmap)sourceBitmap.Clone();
            }
            var bitmap = CopyRowsToBitmap((byte[])vfImage.ImageData, vfImage.ImageWidth, vfImage.ImageHeight, stride, CommonVisiosensUtils.MediaPixelFormatToImagingPixelFormat(mediaPixelFormat));

            return bitmap;
        }


        /// <summary>
        /// Converts a VfImage that has ImageData in one of the Visiosens formats to Bitmap
        /// </summary>
        /// <param name="vfImage"></param>
        /// <returns></returns>
        internal static Bitmap ConvertToBitmap(VfImage vfImage)
        {
            // Only BGR24, RGB24 and VISIOSENS_BITMAP are converted; every other format throws
            // VEyeCameraException with UnsupportedFormat.
            switch (vfImage.ImageFormat)
            {
                case VfImageFormat.IMG_FORMAT_BGR24:
                    return Bgr888ToBitmap(vfImage);
                case VfImageFormat.IMG_FORMAT_RGB24:
                    return Rgb888ToBitmap(vfImage);
                case VfImageFormat.IMG_FORMAT_VISIOSENS_BITMAP:
                    return VisiosensBitmapToBitmap(vfImage);
                default:
                        throw new VEyeCameraException($"Conversion from {vfImage.ImageFormat} to Bitmap is not supported", ApplicationErrors.UnsupportedFormat);
            }
        }

        internal static Bitmap ConvertToBitmapAndRecordVideo(VfImage vfImage, IRecordVideo recordVideo)
        {
            switch (vfImage.ImageFormat)
            {
                case VfImageFormat.IMG_FORMAT_BGR24:
                    return Bgr888ToBitmapAndRecordVideo(vfImage, recordVideo);
                case VfImageFormat.IMG_FORMAT_RGB24:
                    return Rgb888ToBitmapAndRecordVideo(vfImage, recordVideo);
                case VfImageFormat.IMG_FORMAT_VISIOSENS_BITMAP:
                // VISIOSENS_BITMAP falls through to the throwing default, so recording supports
                // only the two byte-array formats.
                default:
                    throw new VEyeCameraException($"Conversion from {vfImage.ImageFormat} to Bitmap and recording video is not supported", ApplicationErrors.UnsupportedFormatRecordingVideo);
            }
        }
    }

    internal static class MyExtensionMethods
    {
        internal static string ExtendedToString(this WhiteBalanceFactors whiteBalanceFactors)
        {
            // Invariant culture keeps the decimal separator a period whatever the user's locale.
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "R={0}, G={1}, B={2}", whiteBalanceFactors.RedFactor, whiteBalanceFactors.GreenFactor, whiteBalanceFactors.BlueFactor);
        }

        internal static string ExtendedToString(this VFU.SelfDescribingInformation.WhiteBalanceFactorsInfo whiteBalanceFactorsInfo)
        {
            // Doubled braces are escapes, so each nested component string appears inside literal
            // braces, as in R={...}, G={...}, B={...}.
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "R={{{0}}}, G={{{1}}}, B={{{2}}}", whiteBalanceFactorsInfo.RedFactor.ExtendedToString(), whiteBalanceFactorsInfo.GreenFactor.ExtendedToString(), whiteBalanceFactorsInfo.BlueFactor.ExtendedToString());
        }

        internal static string ExtendedToString(this VFU.SelfDescribingInformation.ParaInfoFloat paraInfoFloat)
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "DefaultValue={0}, MinValue={1}, Maxvalue={2}", paraInfoFloat.DefaultValue, paraInfoFloat.MinValue, paraInfoFloat.MaxValue);
        }

        internal static string ExtendedToString(this VFU.SelfDescribingInformation.ParaInfoInteger paraInfoInteger)
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "DefaultValue={0}, MinValue={1}, Maxvalue={2}", paraInfoInteger.DefaultValue, paraInfoInteger.MinValue, paraInfoInteger.MaxValue);
        }
    }
}
