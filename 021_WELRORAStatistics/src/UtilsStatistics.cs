/*
 * Static helpers over a list of doubles that return the mean, or the largest absolute distance
 * from a given value to any element.
 */
using System.Collections.Generic;
using System;

namespace WELRORA.Statistics {
    public static class UtilsStatistics {
        public static double GetAverage(IList<double> values) {
            double sum = 0;
            foreach (double v in values) {
                sum += v;
            }
            // With an empty list this is 0/0, which gives NaN for doubles rather than throwing.
            return sum / values.Count;
        }

        public static double GetMaxDeviation(IList<double> values, double testvalue) {
            // Starting at 0 means an empty list returns 0; for example, {1, 4} tested against 2
            // yields 2.
            double maxD = 0;
            foreach (double v in values) {
                double d = Math.Abs(testvalue-v);
                if(maxD < d) {
                    maxD = d;
                }
            }
            return maxD;
        }
    }
}
