// Stand-in for the white-balance tool of the VFU (Visiosens vEye) camera SDK
// (namespace VFU.ImageProcessing.Tools), written from its callers: grey-world factors of an image.
using System;

namespace VFU.ImageProcessing.Tools
{
    public static class WhiteBalance
    {
        /// <summary>
        /// Red, green and blue factors that make the image's mean colour grey: each channel's
        /// factor is the mean grey level over that channel's mean. With normalize the factors are
        /// scaled so the smallest is 1 (no channel is dimmed). Takes 8-bit RGB or BGR images.
        /// </summary>
        public static double[] CalculateWhiteBalanceRgbFactors(VfImage image, bool normalize)
        {
            int red, blue;
            switch (image.ImageFormat)
            {
                case VfImageFormat.VFI_RGB_888:
                case VfImageFormat.IMG_FORMAT_RGB24:
                    red = 0; blue = 2;
                    break;
                case VfImageFormat.VFI_BGR_888:
                case VfImageFormat.IMG_FORMAT_BGR24:
                    red = 2; blue = 0;
                    break;
                default:
                    throw new NotSupportedException($"White balance of image format {image.ImageFormat} is not supported");
            }

            var data = (byte[])image.ImageData;
            int pixels = image.ImageWidth * image.ImageHeight;
            var sums = new double[3];
            for (int i = 0; i < pixels; i++)
            {
                sums[0] += data[3 * i + red];
                sums[1] += data[3 * i + 1];
                sums[2] += data[3 * i + blue];
            }

            double grey = (sums[0] + sums[1] + sums[2]) / 3;
            var factors = new double[3];
            for (int c = 0; c < 3; c++)
            {
                factors[c] = sums[c] > 0 ? grey / sums[c] : 1.0;
            }

            if (normalize)
            {
                double min = Math.Min(factors[0], Math.Min(factors[1], factors[2]));
                for (int c = 0; c < 3; c++)
                {
                    factors[c] /= min;
                }
            }
            return factors;
        }
    }
}
