// Stand-in for more of Emgu CV's Image<TColor, TDepth> (Emgu.CV), written from the callers in
// Syvelia (018): region of interest, copy, rotation, image pyramid, normalised template matching,
// extremes, box blur, absolute difference and the average.
using System;
using System.Drawing;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public partial class Image<TColor, TDepth>
    {
        private Rectangle _roi = Rectangle.Empty;

        /// <summary>
        /// The region that the operations below work on, in image coordinates; the whole image
        /// when none is set. Setting Rectangle.Empty resets it; other values are clipped to the image.
        /// </summary>
        public Rectangle ROI
        {
            get { return _roi.IsEmpty ? new Rectangle(0, 0, Width, Height) : _roi; }
            set { _roi = value.IsEmpty ? Rectangle.Empty : Rectangle.Intersect(value, new Rectangle(0, 0, Width, Height)); }
        }

        /// <summary>The size of the region of interest.</summary>
        public Size Size => ROI.Size;

        /// <summary>The pixel at the given row and column of the region of interest.</summary>
        public TColor this[int row, int column]
        {
            get
            {
                Rectangle roi = ROI;
                int i = (roi.Y + row) * Width + roi.X + column;
                var v = new double[4];
                for (int c = 0; c < _planes.Length; c++)
                {
                    v[c] = _planes[c][i];
                }
                return new TColor { MCvScalar = new MCvScalar(v[0], v[1], v[2], v[3]) };
            }
        }

        /// <summary>A copy of the region of interest.</summary>
        public Image<TColor, TDepth> Copy() => Copy(ROI);

        /// <summary>A copy of the given rectangle (image coordinates, clipped to the image).</summary>
        public Image<TColor, TDepth> Copy(Rectangle roi)
        {
            roi = Rectangle.Intersect(roi, new Rectangle(0, 0, Width, Height));
            return new Image<TColor, TDepth>(roi.Width, roi.Height, Crop(roi));
        }

        /// <summary>
        /// The image turned by <paramref name="angle"/> degrees clockwise about its centre
        /// (width/2, height/2), bilinear; pixels from outside are <paramref name="background"/>.
        /// With <paramref name="crop"/> the result keeps the size of the source.
        /// </summary>
        public Image<TColor, TDepth> Rotate(double angle, TColor background, bool crop)
        {
            if (!crop)
            {
                throw new NotSupportedException("Rotation without crop");
            }
            double rad = angle * Math.PI / 180.0, cos = Math.Cos(rad), sin = Math.Sin(rad);
            double cx = Width * 0.5, cy = Height * 0.5;
            MCvScalar fill = background.MCvScalar;
            double[][] planes = NewPlanes(_planes.Length, Width * Height);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    double sx = cos * (x - cx) + sin * (y - cy) + cx;
                    double sy = -sin * (x - cx) + cos * (y - cy) + cy;
                    int x0 = (int)Math.Floor(sx), y0 = (int)Math.Floor(sy);
                    double fx = sx - x0, fy = sy - y0;
                    for (int c = 0; c < _planes.Length; c++)
                    {
                        planes[c][y * Width + x] =
                            (1 - fy) * ((1 - fx) * Pixel(c, x0, y0, fill) + fx * Pixel(c, x0 + 1, y0, fill)) +
                            fy * ((1 - fx) * Pixel(c, x0, y0 + 1, fill) + fx * Pixel(c, x0 + 1, y0 + 1, fill));
                    }
                }
            }
            return new Image<TColor, TDepth>(Width, Height, ToDepth<TDepth>(planes));
        }

        /// <summary>
        /// This image and <paramref name="maxLevel"/> levels below it, each level Gaussian-smoothed
        /// (5x5, [1 4 6 4 1]/16) and halved; index 0 is this image itself.
        /// </summary>
        public Image<TColor, TDepth>[] BuildPyramid(int maxLevel)
        {
            var pyramid = new Image<TColor, TDepth>[maxLevel + 1];
            pyramid[0] = this;
            for (int i = 1; i <= maxLevel; i++)
            {
                pyramid[i] = pyramid[i - 1].PyrDown();
            }
            return pyramid;
        }

        /// <summary>
        /// Normalised correlation of the template at every position inside the region of interest
        /// (the template's mean taken off both): 1 is a perfect match, 0 for a flat window.
        /// </summary>
        public Image<Gray, float> MatchTemplate(Image<TColor, TDepth> template, CvEnum.TM_TYPE method)
        {
            if (method != CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED)
            {
                throw new NotSupportedException("Template matching method " + method);
            }
            Rectangle roi = ROI;
            int tw = template.Width, th = template.Height, n = tw * th;
            int rw = roi.Width - tw + 1, rh = roi.Height - th + 1;
            double[] t = template._planes[0];
            double tMean = 0;
            foreach (double v in t)
            {
                tMean += v;
            }
            tMean /= n;
            var tz = new double[n];
            double tNorm = 0;
            for (int i = 0; i < n; i++)
            {
                tz[i] = t[i] - tMean;
                tNorm += tz[i] * tz[i];
            }
            double[] img = _planes[0];
            var result = new double[Math.Max(0, rw * rh)];
            for (int v = 0; v < rh; v++)
            {
                for (int u = 0; u < rw; u++)
                {
                    double sum = 0, squares = 0, cross = 0;
                    for (int y = 0; y < th; y++)
                    {
                        int row = (roi.Y + v + y) * Width + roi.X + u;
                        for (int x = 0; x < tw; x++)
                        {
                            double p = img[row + x];
                            sum += p;
                            squares += p * p;
                            cross += tz[y * tw + x] * p;
                        }
                    }
                    double denominator = Math.Sqrt(Math.Max(0, squares - sum * sum / n) * tNorm);
                    result[v * rw + u] = denominator > 1e-9 ? Math.Max(-1, Math.Min(1, cross / denominator)) : 0;
                }
            }
            return new Image<Gray, float>(rw, rh, Image<Gray, float>.ToDepth<float>(new[] { result }));
        }

        /// <summary>Smallest and largest value of each channel in the region of interest and their first places (row by row).</summary>
        public void MinMax(out double[] minValues, out double[] maxValues, out Point[] minLocations, out Point[] maxLocations)
        {
            Rectangle roi = ROI;
            int channels = _planes.Length;
            minValues = new double[channels];
            maxValues = new double[channels];
            minLocations = new Point[channels];
            maxLocations = new Point[channels];
            for (int c = 0; c < channels; c++)
            {
                minValues[c] = double.MaxValue;
                maxValues[c] = double.MinValue;
                for (int y = 0; y < roi.Height; y++)
                {
                    for (int x = 0; x < roi.Width; x++)
                    {
                        double v = _planes[c][(roi.Y + y) * Width + roi.X + x];
                        if (v < minValues[c])
                        {
                            minValues[c] = v;
                            minLocations[c] = new Point(x, y);
                        }
                        if (v > maxValues[c])
                        {
                            maxValues[c] = v;
                            maxLocations[c] = new Point(x, y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The mean over a width x height box around each pixel of the region of interest (the sum
        /// when <paramref name="scale"/> is false); edge pixels repeat past the border.
        /// </summary>
        public Image<TColor, TDepth> SmoothBlur(int width, int height, bool scale)
        {
            Rectangle roi = ROI;
            double[][] source = Crop(roi);
            double[][] planes = NewPlanes(source.Length, roi.Width * roi.Height);
            for (int c = 0; c < source.Length; c++)
            {
                for (int y = 0; y < roi.Height; y++)
                {
                    for (int x = 0; x < roi.Width; x++)
                    {
                        double sum = 0;
                        for (int ky = -height / 2; ky < height - height / 2; ky++)
                        {
                            int sy = Math.Max(0, Math.Min(roi.Height - 1, y + ky));
                            for (int kx = -width / 2; kx < width - width / 2; kx++)
                            {
                                sum += source[c][sy * roi.Width + Math.Max(0, Math.Min(roi.Width - 1, x + kx))];
                            }
                        }
                        planes[c][y * roi.Width + x] = scale ? sum / (width * height) : sum;
                    }
                }
            }
            return new Image<TColor, TDepth>(roi.Width, roi.Height, ToDepth<TDepth>(planes));
        }

        /// <summary>The absolute difference of the two regions of interest, pixel by pixel.</summary>
        public Image<TColor, TDepth> AbsDiff(Image<TColor, TDepth> img2)
        {
            Rectangle roi = ROI;
            double[][] a = Crop(roi);
            double[][] b = img2.Crop(img2.ROI);
            for (int c = 0; c < a.Length; c++)
            {
                for (int i = 0; i < a[c].Length; i++)
                {
                    a[c][i] = Math.Abs(a[c][i] - b[c][i]);
                }
            }
            return new Image<TColor, TDepth>(roi.Width, roi.Height, ToDepth<TDepth>(a));
        }

        /// <summary>The mean of each channel over the region of interest.</summary>
        public TColor GetAverage()
        {
            double[][] planes = Crop(ROI);
            var mean = new double[4];
            for (int c = 0; c < planes.Length; c++)
            {
                foreach (double v in planes[c])
                {
                    mean[c] += v;
                }
                mean[c] /= Math.Max(1, planes[c].Length);
            }
            return new TColor { MCvScalar = new MCvScalar(mean[0], mean[1], mean[2], mean[3]) };
        }

        private Image<TColor, TDepth> PyrDown()
        {
            var weights = new double[] { 1, 4, 6, 4, 1 };
            int w = (Width + 1) / 2, h = (Height + 1) / 2;
            double[][] planes = NewPlanes(_planes.Length, w * h);
            for (int c = 0; c < _planes.Length; c++)
            {
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        double sum = 0;
                        for (int ky = -2; ky <= 2; ky++)
                        {
                            int sy = Mirror(2 * y + ky, Height);
                            for (int kx = -2; kx <= 2; kx++)
                            {
                                sum += weights[ky + 2] * weights[kx + 2] * _planes[c][sy * Width + Mirror(2 * x + kx, Width)];
                            }
                        }
                        planes[c][y * w + x] = sum / 256.0;
                    }
                }
            }
            return new Image<TColor, TDepth>(w, h, ToDepth<TDepth>(planes));
        }

        private double Pixel(int channel, int x, int y, MCvScalar fill)
        {
            return x < 0 || y < 0 || x >= Width || y >= Height ? fill[channel] : _planes[channel][y * Width + x];
        }

        private double[][] Crop(Rectangle roi)
        {
            double[][] planes = NewPlanes(_planes.Length, roi.Width * roi.Height);
            for (int c = 0; c < _planes.Length; c++)
            {
                for (int y = 0; y < roi.Height; y++)
                {
                    Array.Copy(_planes[c], (roi.Y + y) * Width + roi.X, planes[c], y * roi.Width, roi.Width);
                }
            }
            return planes;
        }
    }
}
