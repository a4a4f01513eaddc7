using System;
using System.Windows;

namespace WELRORA.Statistics {
    /// <summary>
    /// Histograms of a set of values over the range from..to, as points (X = class position,
    /// Y = number of values in the class) for the bar charts.
    /// </summary>
    public static class StatUtils {
        /// <summary>
        /// nrOfClasses classes of equal width from 'from' to 'to'; X is the lower bound of a class.
        /// A value equal to 'to' counts in the last class, values outside the range are not counted.
        /// </summary>
        public static Point[] GetHistogramData(double from, double to, double[] data, uint nrOfClasses) {
            Point[] histogram = new Point[nrOfClasses];
            double width = (to - from) / nrOfClasses;
            for (int i = 0; i < histogram.Length; i++) {
                histogram[i].X = from + i * width;
            }
            foreach (double value in data) {
                if (value < from || value > to) {
                    continue;
                }
                long index = width > 0 ? (long)((value - from) / width) : 0;
                histogram[Math.Min(index, nrOfClasses - 1)].Y++;
            }
            return histogram;
        }

        /// <summary>
        /// As the Condor does it: nrOfClasses classes whose centres run from 'from' to 'to' in equal
        /// steps, so the first and the last class are half a step wider than the range; a value
        /// counts in the class with the nearest centre. X is the centre of a class.
        /// </summary>
        public static Point[] GetHistogramDataCondor(double from, double to, double[] data, uint nrOfClasses) {
            Point[] histogram = new Point[nrOfClasses];
            double step = nrOfClasses > 1 ? (to - from) / (nrOfClasses - 1) : 0;
            for (int i = 0; i < histogram.Length; i++) {
                histogram[i].X = from + i * step;
            }
            foreach (double value in data) {
                if (value < from || value > to) {
                    continue;
                }
                long index = step > 0 ? (long)Math.Round((value - from) / step, MidpointRounding.AwayFromZero) : 0;
                histogram[index].Y++;
            }
            return histogram;
        }
    }
}
