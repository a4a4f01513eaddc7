using System;
using System.Globalization;

namespace WELRORA.Statistics {
    /// <summary>
    /// Shewhart control limits for normally distributed samples of n values each, from the average
    /// of the sample averages (X-double-bar), the average sample standard deviation (S-bar) and the
    /// average sample range (R-bar): the X-bar chart limits based on R-bar and on S-bar, and the
    /// limits of the R and S charts (3 sigma). The R-based limits need n from 2 to 25 (the range
    /// of the d2/d3 table), the S-based ones n of at least 2; otherwise they are NaN.
    /// </summary>
    public class CalcNormalDistributedControlLimits {
        // d2 and d3 (mean and standard deviation of the range of n standard normal values) for n = 2..25.
        private static readonly double[] d2Table = { 1.128, 1.693, 2.059, 2.326, 2.534, 2.704, 2.847, 2.970, 3.078, 3.173, 3.258, 3.336, 3.407, 3.472, 3.532, 3.588, 3.640, 3.689, 3.735, 3.778, 3.819, 3.858, 3.895, 3.931 };
        private static readonly double[] d3Table = { 0.853, 0.888, 0.880, 0.864, 0.848, 0.833, 0.820, 0.808, 0.797, 0.787, 0.778, 0.770, 0.763, 0.756, 0.750, 0.744, 0.739, 0.734, 0.729, 0.724, 0.720, 0.716, 0.712, 0.708 };

        public CalcNormalDistributedControlLimits(long n, double xAvgAvg, double sAvg, double rAvg) {
            N = n;
            double d2 = double.NaN, d3 = double.NaN;
            if (n >= 2 && n - 2 < d2Table.Length) {
                d2 = d2Table[n - 2];
                d3 = d3Table[n - 2];
            }
            double a2 = 3 / (d2 * Math.Sqrt(n));
            UpperControlLimitAvgRbased = xAvgAvg + a2 * rAvg;
            LowerControlLimitAvgRbased = xAvgAvg - a2 * rAvg;
            UpperControlLimitR = (1 + 3 * d3 / d2) * rAvg;
            LowerControlLimitR = Math.Max(0, 1 - 3 * d3 / d2) * rAvg;

            double c4 = C4(n);
            double a3 = 3 / (c4 * Math.Sqrt(n));
            double b = 3 * Math.Sqrt(1 - c4 * c4) / c4;
            UpperControlLimitAvgSbased = xAvgAvg + a3 * sAvg;
            LowerControlLimitAvgSbased = xAvgAvg - a3 * sAvg;
            UpperControlLimitS = (1 + b) * sAvg;
            LowerControlLimitS = Math.Max(0, 1 - b) * sAvg;
        }

        /// <summary>
        /// Values per sample.
        /// </summary>
        public long N { get; }

        public double UpperControlLimitAvgRbased { get; }

        public double LowerControlLimitAvgRbased { get; }

        public double UpperControlLimitAvgSbased { get; }

        public double LowerControlLimitAvgSbased { get; }

        public double UpperControlLimitR { get; }

        public double LowerControlLimitR { get; }

        public double UpperControlLimitS { get; }

        public double LowerControlLimitS { get; }

        /// <summary>
        /// c4 = √(2/(n-1)) * Γ(n/2) / Γ((n-1)/2), so that S-bar / c4 estimates sigma; NaN for n below 2.
        /// </summary>
        private static double C4(long n) {
            if (n < 2) {
                return double.NaN;
            }
            // g(k) = Γ(k/2) / Γ((k-1)/2) with g(2) = 1/√π, g(3) = √π/2 and g(k+2) = g(k) * k/(k-1).
            double g = n % 2 == 0 ? 1 / Math.Sqrt(Math.PI) : Math.Sqrt(Math.PI) / 2;
            for (long k = n % 2 == 0 ? 2 : 3; k < n; k += 2) {
                g *= (double)k / (k - 1);
            }
            return Math.Sqrt(2.0 / (n - 1)) * g;
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture,
                "n={0} X-bar (R-based) LCL={1:F3} UCL={2:F3}; X-bar (S-based) LCL={3:F3} UCL={4:F3}; R LCL={5:F3} UCL={6:F3}; S LCL={7:F3} UCL={8:F3}",
                N, LowerControlLimitAvgRbased, UpperControlLimitAvgRbased, LowerControlLimitAvgSbased, UpperControlLimitAvgSbased,
                LowerControlLimitR, UpperControlLimitR, LowerControlLimitS, UpperControlLimitS);
        }
    }
}
