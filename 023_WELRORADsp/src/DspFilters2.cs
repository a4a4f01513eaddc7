/*
 * Designs Butterworth low-pass coefficients and runs IIR filters over sample arrays.
 * GetButterworthFilterCoefficients combines dcof_bwlp, which multiplies out the poles through
 * binomial_mult, with the binomial numerator from ccof_bwlp, optionally scaled by sf_bwlp. rdf,
 * df1 and df2 take that pair as a, the denominator, whose a[0] is taken as 1, and b, the
 * numerator. The shared PrintSteps flag traces each filter step. Padding by extrapolationFactor
 * samples at each end is undone by removeExtrapolation.
 */
using System;
using System.Diagnostics;

using WELRORA.Interfaces;

namespace WELRORA.Dsp
{
    public static class DspFilters2
    {
        /// <summary>
        ///  Calculates the product of a sequence of linear factors
        ///  and returns the coefficients of the resulting polynomial
        ///  as a sequence of complex numbers. The method is based on 
        ///  Oppenheim & Schafer, Digital Signal Processing
        /// </summary>
        private static double[] binomial_mult(int n, double[] p)
        {
            // p and the result hold n complex values as interleaved (re, im) pairs. Entry j ends
            // as the sum of all products of j+1 distinct factors, which are the coefficients of
            // Π(1 + p_i z⁻¹) after the leading 1; that leading 1 is not stored. j runs downward so
            // a[j−1] is read before factor i updates it. Example n=2: after p0, a0 = p0; after p1,
            // a1 = p0·p1 and a0 = p0+p1.
            double[] a = new double[2 * n];
            a.Initialize();
            for (int i = 0; i < n; ++i)
            {
                for (int j = i; j > 0; --j)
                {
                    a[2 * j] += p[2 * i] * a[2 * (j - 1)] - p[2 * i + 1] * a[2 * (j - 1) + 1];
                    a[2 * j + 1] += p[2 * i] * a[2 * (j - 1) + 1] + p[2 * i + 1] * a[2 * (j - 1)];
                }
                a[0] += p[2 * i];
                a[1] += p[2 * i + 1];

            }
            return a;
        }

        /// <summary>
        ///  calculate the z-plane pole locations of the BwLp filter.
        ///  The method is based on
        ///  Oppenheim & Schafer, Digital Signal Processing
        /// </summary>
        private static double[] dcof_bwlp(int n, double fcf)
        {
            double[] c = new double[2 * n];
            c.Initialize();
            // Pole k uses φ = π(2k+1)/(2n) and is −(cos θ + j·sin θ·cos φ)/(1 + sin θ·sin φ),
            // stored as (re, im) in c.
            double theta = Math.PI * fcf;
            double st = Math.Sin(theta);
            double ct = Math.Cos(theta);

            for (int k = 0; k < n; ++k)
            {
                double parg = Math.PI * (double)(2 * k + 1) / (double)(2 * n);
                double sparg = Math.Sin(parg);
                double cparg = Math.Cos(parg);
                double a = 1.0 + st * sparg;
                c[2 * k] = -ct / a;
                c[2 * k + 1] = -st * cparg / a;
            }
            // Poles k and n−1−k have φ values summing to π, so they are conjugates and every
            // product sum binomial_mult forms is real.
            double[] d = binomial_mult(n, c);

            // Packs the real parts into d[0..n]: d[0] becomes the implicit leading 1, and d[i]
            // reads the real part stored at 2i−2, where d[2] already sits. Entries past d[n] are
            // leftovers; GetButterworthFilterCoefficients copies only the first n+1.
            d[1] = d[0];
            d[0] = 1.0;
            for (int i = 3; i <= n; ++i)
            {
                d[i] = d[2 * i - 2];
            }
            return d;

        }

        /// <summary>
        ///   Calculate the digital filter coefficients of "ordn" filter.
        ///   The method is based on 
        ///   Biomedical Digital Signal Analysis, Willis J. Tompkins, 1993
        /// </summary>
        private static int[] ccof_bwlp(int n)
        {
            // Fills in the binomial coefficients C(n, i) using C(n,i) = C(n,i−1)·(n−i+1)/i, whose
            // int division is exact, and mirrors each into c[n−i]. For n=4, c[2] = 3·4/2 = 6,
            // giving 1, 4, 6, 4, 1. With n=0, c[1] is past the end.
            int[] c = new int[n + 1];
            c.Initialize();
            int half = n / 2;
            c[0] = 1;
            c[1] = n;
            for (int i = 2; i <= half; i++)
            {
                c[i] = ((n - i + 1) * c[i - 1]) / i;
                c[n - i] = c[i];
            }
            c[n - 1] = n;
            c[n] = 1;
            return c;
        }

        /// <summary>
        /// Calculate the scale factor for the filter
        /// </summary>
        private static double sf_bwlp(int n, double fcf)
        {
            // s = sin(θ/2)^n divided by the product of 1 + sin θ·sin((2k+1)π/(2n)) over k < n/2,
            // times sin(θ/2) + cos(θ/2) when n is odd. Example n=2, fcf=0.5: s = 0.5/1.7071 =
            // 0.2929. The scaled numerator 0.2929·(1, 2, 1) then sums to 1.1716, like the
            // denominator (1, 0, 0.1716), so in that case the gain at zero frequency is one.
            double theta = Math.PI * fcf;
            double st = Math.Sin(theta);
            double z = Math.PI / (2.0 * n);

            double s = 1.0;

            for (int k = 0; k < n / 2; k++)
            {
                s *= 1.0 + st * Math.Sin((double)(2 * k + 1) * z);
            }
            st = Math.Sin(theta / 2.0);
            if (n % 2 != 0)
            {
                s *= st + Math.Cos(theta / 2.0);
            }
            s = Math.Pow(st, (double)n) / s;
            return s;
        }

        // Print commands into Debug-window for debugging
        public static bool PrintSteps { get; set; }

        public static double[] rdf(double[] x, double[] a, double[] b)
        {
            // y[i] = Σ b[i−j]·x[j] − Σ a[i−j]·y[j]. The feedback sum uses only i−j ≥ 1, so a[0] is
            // never read. y gets nb extra slots, with x counting as zero past its end. cut keeps
            // the first nx+nb−na samples, which is nx for equal-length a and b. It throws
            // ArgumentOutOfRangeException if that count is under 1.
            int na = a.Length;
            int nb = b.Length;
            int nm = x.Length;

            // extend output array to have enough space to calculate the last filter steps
            int nm2 = nm + nb;
            double[] y = new double[nm2];
            y.Initialize();

            for (int i = 0; i < nm2; ++i)
            {
                if (PrintSteps) Trace.WriteLine("s1 = 0");
                double s1 = 0.0;
                for (int j = ((i < na) ? 0 : (i - na + 1)); j < i; ++j)
                {
                    s1 += a[i - j] * y[j];
                    if (PrintSteps) Trace.WriteLine(string.Format("s1 = s1 + a[{0}] * y[{1}]", i - j, j));
                }
                if (PrintSteps) Trace.WriteLine("s2 = 0");
                double s2 = 0;
                for (int j = ((i < nb) ? 0 : (i - nb + 1)); j <= ((i < nm) ? i : (nm - 1)); ++j)
                {
                    s2 += b[i - j] * x[j];
                    if (PrintSteps) Trace.WriteLine(string.Format("s2 = s2 + b[{0}] * x[{1}]", i - j, j));
                }
                y[i] = s2 - s1;
                if (PrintSteps) Trace.WriteLine(string.Format("y[{0}] = s1 + s2", i));
            }
            return FilterUtils.cut(y, 0, y.Length - a.Length);
        }


        public static double[] df1(double[] x, double[] a, double[] b)
        {
            // Direct form I, where terms before the first sample count as zero. The order comes
            // from a alone, so b needs at least a.Length entries.
            int order = a.Length - 1;
            if (PrintSteps) Trace.WriteLine(string.Format("df1, order = {0}", order));
            double[] res = new double[x.Length];
            for (int i = 0; i < x.Length; ++i)
            {
                res[i] = b[0] * x[i];
                if (PrintSteps) Trace.WriteLine(string.Format("y[{0}] = b[0] * x[{0}]", i));
                for (int k = 1; k <= Math.Min(i, order); ++k)
                {
                    res[i] = res[i] + b[k] * x[i - k] - a[k] * res[i - k];
                    if (PrintSteps) Trace.WriteLine(string.Format("y[{0}] = y[{0}] + b[{1}]*x[{2}] - a[{1}]*y[{2}]]", i, k, i - k));
                }
            }
            return res;
        }

        public static double[] df2(double[] x, double[] a, double[] b)
        {
            //  |y[n]|   | b[0]  b[1]  b[2]  ...  b[nb] |  |  x[n]  |
            // 	|y[n-1]| = | b[0]  b[1]  b[2]  ...  b[nb] |  |x[n-1]  |
            // 	| .... |   | .   .   .   .   .   .   .  |  | .....  |
            //  |y[0]  |   | .   .   .   .   .   .   .  |  |  x[0]  |
            //
            //  |w[n]| = |1 -a[1] -a[2] ... -a[na]| |x[n ]|
            //  |w[n]| = | .   .   .   .   .   .  | |x[n]|
            //  |w[n]| = | .   .   .   .   .   .  | |x[n]|
            //  |w[n]| = |0  .   .   .   .   .   0| |x[n]|

            int order = a.Length - 1;
            if (PrintSteps) Trace.WriteLine(string.Format("df2, order = {0}", order));
            // Direct form II: w[i] = x[i] − Σ a[j]·w[i−j] and y[i] = Σ b[j]·w[i−j], which up to
            // rounding gives the same output as df1. res starts zeroed, so the += sums begin at 0.
            double[] res = new double[x.Length];
            double[] w = new double[x.Length];
            for (int i = 0; i < x.Length; ++i)
            {
                w[i] = x[i];
                if (PrintSteps) Trace.WriteLine(string.Format("w[{0}] = x[{0}]", i));
                for (int j = 1; j <= Math.Min(order, i); ++j)
                {
                    w[i] -= a[j] * w[i - j];
                    if (PrintSteps) Trace.WriteLine(string.Format("w[{0}] = w[{0}] - a[{1}] * w[{2}]", i, j, i - j));
                }
                for (int j = 0; j <= Math.Min(order, i); ++j)
                {
                    res[i] += b[j] * w[i - j];
                    if (PrintSteps) Trace.WriteLine(string.Format("y[{0}] = y[{0}] + b[{1}] * w[{2}]", i, j, i - j));
                }
            }

            return res;
        }

        public static double[] df1_with_averaged_start_values(double[] x, double[] a, double[] b)
        {
            int order = a.Length - 1;
            double[] res = new double[x.Length];
            // The mean of the first 3·order samples is written as the first order outputs and
            // serves as starting history; filtering then begins at i = order. Example order 2: the
            // mean of x[0..5] fills res[0] and res[1]. An x shorter than 3·order is read past its
            // end. For order 0 the mean is 0/0 = NaN, but it is never stored.
            int startIndex = order * 3;
            double s = 0;
            for (int i = 0; i < startIndex; ++i)
            {
                s += x[i];
            }
            double mittelwert = s / startIndex;
            for (int i = 0; i < order; ++i)
            {
                res[i] = mittelwert;
            }
            // now the normal filter loop
            for (int i = order; i < x.Length; ++i)
            {
                res[i] = b[0] * x[i];
                for (int j = 1; j <= Math.Min(i, order); ++j)
                {
                    res[i] = res[i] + b[j] * x[i - j] - a[j] * res[i - j];
                }
            }

            return res;
        }


        public static void GetButterworthFilterCoefficients(int n, double fcf, bool scale, out double[] c, out double[] dd)
        {
            // c is the numerator and dd the denominator, both n+1 long. For n=2 and fcf=0.5, dd =
            // (1, 0, 0.1716) and c = (1, 2, 1), or (0.2929, 0.5858, 0.2929) when scaled.
            double[] d = dcof_bwlp(n, fcf);
            int[] ccof = ccof_bwlp(n);
            c = new double[ccof.Length];
            if (scale)
            {
                double s = sf_bwlp(n, fcf);
                for (int i = 0; i < ccof.Length; ++i)
                {
                    c[i] = ccof[i] * s;
                }
            }
            else
            {
                for (int i = 0; i < ccof.Length; ++i)
                {
                    c[i] = ccof[i];
                }
            }
            dd = new double[ccof.Length];
            for (int i = 0; i < ccof.Length; ++i)
            {
                dd[i] = d[i];
            }

        }

        [Obsolete]
        public static double[] bwlp(double[] input, int n, double fcf, bool scale)
        {
            Trace.WriteLine(string.Format("bwlp(n={0}, fcf={1}, scale={2})", n, fcf, scale));
            double[] c;
            double[] d;
            GetButterworthFilterCoefficients(n, fcf, scale, out c, out d);
            return rdf(input, d, c);
        }


        private static readonly int extrapolationFactor = 12;
        public static double[] extrapolateWithMean(double[] x, int order)
        {
            // The 12 front slots get the mean of x[0..11] and the 12 back slots the mean of the
            // last 12 samples, so x needs at least 12 samples.
            int k = extrapolationFactor;
            double mean = 0;
            for (int i = 0; i < k; ++i)
            {
                mean += x[i];
            }
            double m = mean / k;

            double[] res = new double[x.Length + 2 * k];
            // first values are the mean
            for (int i = 0; i < k; ++i)
            {
               res[i] = m;
            }
            for (int i = 0; i < x.Length; ++i)
            {
                res[k + i] = x[i];
            }
            mean = 0;
            for (int i = 0; i < k; ++i)
            {
                mean += x[x.Length - i - 1];
            }
            m = mean / k;
            for (int i = 0; i < k; ++i)
            {
                res[k + x.Length + i] = m;
            }
            return res;
        }

        public static double[] extrapolate(double[] x, int order)
        {
            int k = extrapolationFactor;

            // Point-reflects the signal through its end samples, so a ramp x[j] = j gets −12 … −1
            // in front. Back slot i is 2·x[L−1] − x[L−1−i], so it starts by repeating x[L−1].
            // x[12] is read, so 13 samples are needed.
            double[] res = new double[x.Length + 2 * k];
            for (int i = 0; i < k; ++i )
            {
                res[i] = 2 * x[0] - x[k - i];
            }
            for (int i = 0; i < x.Length; ++i)
            {
                res[k + i] = x[i];
            }
            for (int i = 0; i < k; ++i)
            {
                res[k + x.Length + i] = 2 * x[x.Length - 1] - x[x.Length - 1 - i];
            }
            return res;
        }

        public static double[] removeExtrapolation(double[] x, int order)
        {
            int k = extrapolationFactor;
            // Drops 12 samples at each end. With fewer than 24 samples the length is negative and
            // the allocation throws.
            double[] res = new double[x.Length - 2 * k];
            for (int i = 0; i < res.Length; ++i)
            {
                res[i] = x[k + i];
            }
            return res;
        }
    }
}
