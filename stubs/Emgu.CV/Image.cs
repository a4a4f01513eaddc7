// Stand-in for Emgu CV's Image<TColor, TDepth> (Emgu.CV), written from the callers in the
// autofocus service: wrapping bitmap memory, colour to grey conversion, the Laplace operator,
// the element-wise power and the per-channel mean and standard deviation.
using System;
using System.Runtime.InteropServices;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    /// <summary>
    /// An image of TColor pixels whose channel values have the type TDepth (byte or float).
    /// The pixels are copied in planes of doubles, one per channel, row by row.
    /// </summary>
    public partial class Image<TColor, TDepth> : IDisposable
        where TColor : struct, IColor
        where TDepth : new()
    {
        private readonly double[][] _planes;

        private Image(int width, int height, double[][] planes)
        {
            Width = width;
            Height = height;
            _planes = planes;
        }

        /// <summary>
        /// Copies an image from unmanaged memory: rows of <paramref name="stride"/> bytes from
        /// <paramref name="scan0"/>, each pixel its channels in TColor order, one byte each.
        /// </summary>
        public Image(int width, int height, int stride, IntPtr scan0)
        {
            if (typeof(TDepth) != typeof(byte))
            {
                throw new NotSupportedException("Only byte images can be read from memory.");
            }
            Width = width;
            Height = height;
            int channels = default(TColor).Dimension;
            _planes = NewPlanes(channels, width * height);
            var row = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(scan0 + y * stride, row, 0, stride);
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        _planes[c][y * width + x] = row[x * channels + c];
                    }
                }
            }
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>The image in another colour type and depth (colour to grey: 0.299 R + 0.587 G + 0.114 B).</summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
        {
            int channels = default(TOtherColor).Dimension;
            int count = Width * Height;
            double[][] planes = NewPlanes(channels, count);
            for (int i = 0; i < count; i++)
            {
                if (channels == 1 && _planes.Length >= 3)
                {
                    planes[0][i] = 0.114 * _planes[0][i] + 0.587 * _planes[1][i] + 0.299 * _planes[2][i];
                }
                else
                {
                    for (int c = 0; c < channels; c++)
                    {
                        planes[c][i] = _planes[Math.Min(c, _planes.Length - 1)][i];
                    }
                }
            }
            return new Image<TOtherColor, TOtherDepth>(Width, Height, ToDepth<TOtherDepth>(planes));
        }

        /// <summary>
        /// The Laplacian of each channel as float: aperture 1 uses the kernel
        /// [0 1 0; 1 -4 1; 0 1 0], aperture 3 the kernel [2 0 2; 0 -8 0; 2 0 2]. Pixels past the
        /// border are mirrored (without repeating the border pixel).
        /// </summary>
        public Image<TColor, float> Laplace(int apertureSize)
        {
            double[,] kernel;
            if (apertureSize == 1)
            {
                kernel = new double[,] { { 0, 1, 0 }, { 1, -4, 1 }, { 0, 1, 0 } };
            }
            else if (apertureSize == 3)
            {
                kernel = new double[,] { { 2, 0, 2 }, { 0, -8, 0 }, { 2, 0, 2 } };
            }
            else
            {
                throw new NotSupportedException("Laplace aperture " + apertureSize);
            }
            double[][] planes = NewPlanes(_planes.Length, Width * Height);
            for (int c = 0; c < _planes.Length; c++)
            {
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        double sum = 0;
                        for (int ky = -1; ky <= 1; ky++)
                        {
                            for (int kx = -1; kx <= 1; kx++)
                            {
                                double weight = kernel[ky + 1, kx + 1];
                                if (weight != 0)
                                {
                                    sum += weight * _planes[c][Mirror(y + ky, Height) * Width + Mirror(x + kx, Width)];
                                }
                            }
                        }
                        planes[c][y * Width + x] = sum;
                    }
                }
            }
            return new Image<TColor, float>(Width, Height, Image<TColor, float>.ToDepth<float>(planes));
        }

        /// <summary>Every value raised to the given power.</summary>
        public Image<TColor, TDepth> Pow(double power)
        {
            double[][] planes = NewPlanes(_planes.Length, Width * Height);
            for (int c = 0; c < _planes.Length; c++)
            {
                for (int i = 0; i < planes[c].Length; i++)
                {
                    planes[c][i] = Math.Pow(_planes[c][i], power);
                }
            }
            return new Image<TColor, TDepth>(Width, Height, ToDepth<TDepth>(planes));
        }

        /// <summary>Mean and standard deviation of each channel.</summary>
        public void AvgSdv(out TColor average, out MCvScalar sdv)
        {
            var mean = new double[4];
            var deviation = new double[4];
            for (int c = 0; c < _planes.Length; c++)
            {
                double sum = 0;
                foreach (double v in _planes[c])
                {
                    sum += v;
                }
                mean[c] = sum / _planes[c].Length;
                double squares = 0;
                foreach (double v in _planes[c])
                {
                    squares += (v - mean[c]) * (v - mean[c]);
                }
                deviation[c] = Math.Sqrt(squares / _planes[c].Length);
            }
            average = new TColor { MCvScalar = new MCvScalar(mean[0], mean[1], mean[2], mean[3]) };
            sdv = new MCvScalar(deviation[0], deviation[1], deviation[2], deviation[3]);
        }

        public void Dispose()
        {
        }

        private static int Mirror(int i, int size)
        {
            if (size == 1)
            {
                return 0;
            }
            if (i < 0)
            {
                return -i;
            }
            return i >= size ? 2 * size - 2 - i : i;
        }

        private static double[][] NewPlanes(int channels, int count)
        {
            var planes = new double[channels][];
            for (int c = 0; c < channels; c++)
            {
                planes[c] = new double[count];
            }
            return planes;
        }

        /// <summary>Byte values are rounded and saturated to 0..255, float values rounded to float.</summary>
        internal static double[][] ToDepth<TD>(double[][] planes)
        {
            foreach (double[] plane in planes)
            {
                for (int i = 0; i < plane.Length; i++)
                {
                    if (typeof(TD) == typeof(byte))
                    {
                        plane[i] = Math.Max(0, Math.Min(255, Math.Round(plane[i])));
                    }
                    else if (typeof(TD) == typeof(float))
                    {
                        plane[i] = (float)plane[i];
                    }
                }
            }
            return planes;
        }
    }
}
