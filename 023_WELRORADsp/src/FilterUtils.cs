/*
 * Helpers on sample arrays and point lists: peak search, finding the range around a start index
 * that stays at or above a threshold, writing filtered values back into points, and copying a
 * sub-range with cut. Both overloads of GetIndicesValuesToDisplay run a forward and a backward
 * scan from the start index. The Point[] form also stops once the X distance exceeds maxWidth.
 */
using System;
using System.Windows;

namespace WELRORA.Dsp
{
    public static class FilterUtils
    {
        [Obsolete]
        public static double[] compensateOffset(double[] input)
        {
            double[] res = new double[input.Length];
            for (int i = 0; i < res.Length; ++i)
            {
                res[i] = input[i] - input[0];
            }
            return res;
        }

        /// <summary>
        /// Tracks the running maximum and returns true as soon as a sample falls more than
        /// fallbackValue below it, leaving the maximum found so far in the outputs. false means the
        /// whole array was scanned. Example [1, 5, 3, 0] with fallback 4: 0 &lt; 5 − 4 stops with
        /// index 1 and value 5. An empty array throws on input[0].
        /// </summary>
        public static bool determineMaxValueWithFallbackAlgorithm(double[] input, double fallbackValue, out int indexMaxValue, out double maxValue)
        {
            indexMaxValue = 0;
            maxValue = input[indexMaxValue];
            for (int i = 1; i < input.Length; ++i)
            {
                if (maxValue < input[i])
                {
                    indexMaxValue = i;
                    maxValue = input[indexMaxValue];
                }
                else if (input[i] < maxValue - fallbackValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ties keep the first index, because only a strictly larger value replaces the maximum.
        /// </summary>
        public static void determineMaxValue(double[] input, out int indexMaxValue, out double maxValue)
        {
            indexMaxValue = 0;
            maxValue = input[indexMaxValue];
            for (int i = 1; i < input.Length; ++i)
            {
                if (maxValue < input[i])
                {
                    indexMaxValue = i;
                    maxValue = input[indexMaxValue];
                }
            }
        }

        /// <summary>
        /// On each side, the first sample below offset bounds the range and is itself included; if
        /// none is found, the range runs to the array end or start. A startIndex at either end
        /// leaves that side's scan empty, since the scan begins one step outside it.
        /// </summary>
        public static void GetIndicesValuesToDisplay(double[] x, int startIndex, double offset, out int indexFirstValueToDisplay, out int indexLastValueToDisplay)
        {
            if (!detectIndexBelowThreshold(x, startIndex + 1, offset, out indexLastValueToDisplay))
            {
                indexLastValueToDisplay = x.Length - 1;
            }
            if (!detectIndexBelowThresholdReverse(x, startIndex - 1, offset, out indexFirstValueToDisplay))
            {
                indexFirstValueToDisplay = 0;
            }
        }

        private static bool detectIndexBelowThreshold(double[] input, int startIndex, double threshold, out int indexBelowThreshold)
        {
            for (int i = startIndex; i < input.Length; ++i)
            {
                if (input[i] < threshold)
                {
                    indexBelowThreshold = i;
                    return true;
                }
            }
            indexBelowThreshold = input.Length;
            return false;
        }

        private static bool detectIndexBelowThresholdReverse(double[] input, int startIndex, double threshold, out int indexBelowThreshold)
        {
            for (int i = startIndex; i >= 0; --i)
            {
                if (input[i] < threshold)
                {
                    indexBelowThreshold = i;
                    return true;
                }
            }
            indexBelowThreshold = -1;
            return false;
        }

        public static void GetIndicesValuesToDisplay(Point[] x, int startIndex, double maxWidth, double offset, out int indexFirstValueToDisplay, out int indexLastValueToDisplay)
        {
            if (!detectIndexBelowThreshold(x, startIndex + 1, maxWidth, offset, out indexLastValueToDisplay))
            {
                indexLastValueToDisplay = x.Length - 1;
            }
            if (!detectIndexBelowThresholdReverse(x, startIndex - 1, maxWidth, offset, out indexFirstValueToDisplay))
            {
                indexFirstValueToDisplay = 0;
            }
        }

        private static bool detectIndexBelowThreshold(Point[] pts, int startIndex, double maxWidth, double threshold, out int indexBelowThreshold)
        {
            for (int i = startIndex; i < pts.Length; ++i)
            {
                if (pts[i].Y < threshold)
                {
                    indexBelowThreshold = i;
                    return true;
                }
                // pts[startIndex] is the first point examined, one step from the caller's start,
                // so maxWidth is measured from there; the point that exceeds it is returned.
                if (pts[i].X - pts[startIndex].X > maxWidth)
                {
                    indexBelowThreshold = i;
                    return true;
                }
            }
            indexBelowThreshold = pts.Length;
            return false;
        }

        private static bool detectIndexBelowThresholdReverse(Point[] pts, int startIndex, double maxWidth, double threshold, out int indexBelowThreshold)
        {
            for (int i = startIndex; i >= 0; --i)
            {
                if (pts[i].Y < threshold)
                {
                    indexBelowThreshold = i;
                    return true;
                }
                if (pts[startIndex].X - pts[i].X > maxWidth)
                {
                    indexBelowThreshold = i;
                    return true;
                }
            }
            indexBelowThreshold = -1;
            return false;
        }

        public static Point[] ApplyFilteredValues(Point[] pts, double[] samples)
        {
            Point[] res = new Point[pts.Length];
            for (int i = 0; i < res.Length; ++i)
            {
                res[i].X = pts[i].X;
                // samples needs at least pts.Length values; X values are kept unchanged.
                res[i].Y = samples[i];
            }
            return res;
        }

        public static Point[] cut(Point[] pts, int start, int end)
        {
            // Copies the half-open range [start, end). Fewer than one element, or end past the
            // array, throws ArgumentOutOfRangeException. Example: cut(y, 0, 5) returns y[0..4].
            if (end - start < 1) throw new ArgumentOutOfRangeException();
            if (start + (end - start) > pts.Length) throw new ArgumentOutOfRangeException();
            Point[] x = new Point[end - start];
            for (int k = 0; k < x.Length; k++)
            {
                x[k].X = pts[start + k].X;
                x[k].Y = pts[start + k].Y;
            }
            return x;
        }
        public static double[] cut(double[] x, int start, int end)
        {
            // Same rules as the Point[] overload.
            if (end - start < 1) throw new ArgumentOutOfRangeException();
            if (start + (end - start) > x.Length) throw new ArgumentOutOfRangeException();
            double[] y = new double[end - start];
            for (int k = 0; k < y.Length; k++)
            {
                y[k] = x[start + k];
            }
            return y;
        }
    }
}
