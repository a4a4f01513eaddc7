/*
 * Static filters over double arrays: first-order IIR high-pass and low-pass, a forward-backward
 * low-pass built from LowPass1 and an in-place reversal, two moving averages, a backward
 * difference, a general difference-equation filter and noise injection. Several of them return the
 * input array itself when a parameter makes filtering a no-op, so callers cannot assume they get a
 * new array.
 */
using System;
using System.Diagnostics;
using WELRORA.UtilsManaged;

namespace WELRORA.Dsp
{
    public static class DspFilters
    {
        public static double[] HighPass1(double fk, double[] input)
        {
            Trace.WriteLine(string.Format("HighPass1(fk={0})", fk));
            // fk is cutoff over sample rate; outside (0, 0.5] the same array comes back
            // unfiltered. The input needs at least one sample because result[0] is always written.
            if (fk <= 0.0 || fk > 0.5)
            {
                return input;
            }
            double bQuotient;
            if (fk == 0.5)
            {
                bQuotient = 0.0;
            }
            else
            {
                // Example fk = 0.125: sin and cos of pi/4 are both 0.7071, so bQuotient = 0.2929 /
                // 0.7071 = 0.4142 and A0 = 0.7071. At fk = 0.5 the formula is bypassed and the
                // pole is set to 0.
                bQuotient = (1.0 - Math.Sin(2 * Math.PI * fk)) / Math.Cos(2 * Math.PI * fk);
            }
            double A0 = (1.0 + bQuotient) * 0.5;

            var result = new double[input.Length];
            result[0] = A0 * input[0];
            for (int i = 1; i < input.Length; i++)
            {
                result[i] = bQuotient * result[i - 1] + A0 * (input[i] - input[i - 1]);
            }

            return result;
        }

        /// <summary>
        /// 1. Ordnung; {Handbuch der Signalverarbeitung, S.760}
        /// b0 = 1 a1 = b1
        /// </summary>
        public static double[] LowPass1(double fk, double[] input)
        {
            Trace.WriteLine(string.Format("LowPass1(fk={0})", fk));
            if (fk <= 0.0 || fk > 0.5)
            {
                return input;
            }
            double bQuotient;
            if (fk == 0.5)
            {
                bQuotient = 0.0;
            }
            else
            {
                bQuotient = (1.0 - Math.Sin(2 * Math.PI * fk)) / Math.Cos(2 * Math.PI * fk);
            }
            // Same pole as HighPass1. With fk = 0.125, A0 = (1 - 0.4142) / 2 = 0.2929, and the DC
            // gain 2 * A0 / (1 - bQuotient) is 1, so a constant input settles at its own value.
            double A0 = (1.0 - bQuotient) * 0.5;

            var result = new double[input.Length];
            result[0] = A0 * input[0];
            for (int i = 1; i < input.Length; i++)
            {
                result[i] = bQuotient * result[i - 1] + A0 * (input[i] + input[i - 1]);
            }

            return result;
        }

        /// <summary>
        /// Filters forward, reverses, filters the reversed result and reverses back, so the phase
        /// shifts of the two passes cancel. If fk is out of range, LowPass1 returns its argument,
        /// so x is reversed twice in place and ends up unchanged.
        /// </summary>
        public static double[] LowPass1FiltFilt(double fk, double[] x)
        {
            var firstPass = swapOverwrite(LowPass1(fk, x));
            return swapOverwrite(LowPass1(fk, firstPass));
        }

        /// <summary>
        /// Reverses the array in place and returns the same instance; with an odd length the middle
        /// element stays where it is.
        /// </summary>
        public static double[] swapOverwrite(double[] inp)
        {
            for (int i = 0; i < inp.Length / 2; i++)
            {
                double h = inp[i];
                inp[i] = inp[inp.Length - i - 1];
                inp[inp.Length - i - 1] = h;
            }
            return inp;
        }

        /// <summary>
        /// MovingAverage
        /// Bemerkung: Gleichung 15.30 und 30.30 aus "The Scientist and Engineer's Guide to Digital Signal Processing"
        /// beachten ggf. ist anstatt (i - L) ein (i - L -1) besser geeignet.
        /// W/O Reference: y[0] = (1/L) * x[0]
        /// y[i] = y[i-1] + (1/L) * (x[i] - x[i-L]).
        /// </summary>
        public static double[] MovingAverage(int L, double[] input)
        {
            Trace.WriteLine(string.Format("Apply MovingAverage Filter(L={0})", L));
            // An L of at least the input length returns the input array itself.
            if (L >= input.Length)
            {
                return input;
            }

            var result = new double[input.Length];
            // The first L outputs are running sums divided by L, not averages of the samples so
            // far. For example, L = 3 over 3, 3, 3, 3 gives 1, 2, 3, 3.
            result[0] = input[0] / L;
            for (int i = 1; i < L; i++)
            {
                result[i] = result[i - 1] + input[i] / L;
            }
            for (int i = L; i < input.Length; i++)
            {
                result[i] = result[i - 1] + (input[i] - input[i - L]) / L;
            }
            return result;
        }

        public static double[] ApplyMovingAverageFilter(double[] source, int filterSize, double lookAheadFactor)
        {
            Trace.WriteLine(string.Format("ApplyMovingAverageFilter(filterSize={0}, lookAheadFactor={1})", filterSize, lookAheadFactor));
            if (filterSize <= 1)
            {
                return source;
            }
            
            var result = new double[source.Length];

	        int numberOfPoints = 0;
	        double runningSum = 0;

            // The start position sets how far the window reaches ahead. sourceIndex is rounded
            // from -lookAheadFactor * filterSize, with halves going to even (size 5 and factor 0.5
            // give -2), and is clamped to [-filterSize + 1, 0]. Size 4 and factor 0.5 give -2, so
            // result[i] averages source[i - 1] through source[i + 2]. Factor 0 gives a trailing
            // window and factor 1 a leading one.
            int sourceIndex = (int)Math.Round(-lookAheadFactor * filterSize);
            if (sourceIndex < -filterSize + 1) sourceIndex = -filterSize + 1;
            if (sourceIndex > 0) sourceIndex = 0;

	        int removeIndex = -filterSize;
	        int addIndex = 0;

            while (sourceIndex < source.Length)
	        {
                if (removeIndex >= 0)
		        {
                    runningSum -= source[removeIndex];
                    numberOfPoints--;
		        }

		        if (addIndex < source.Length)
		        {
                    runningSum += source[addIndex];
			        numberOfPoints ++;
		        }

		        if (sourceIndex >= 0)
		        {
                    result[sourceIndex] = runningSum/numberOfPoints;
		        }

		        removeIndex++;
		        sourceIndex++;
		        addIndex++;
	        }
            return result;
        }

        /// <summary>
        /// Differenzierung von x[n] dalvitix Zeitabständen delta
        /// </summary>
        public static double[] Differentiate(double delta, double[] input)
        {
            var result = new double[input.Length];
            result[0] = 0.0;
            for (int i = 1; i < input.Length; i++)
            {
                result[i] = input[i] - input[i - 1];
            }
            if ((delta != 1.0) && (delta != 0.0))
            {
                for (int i = 1; i < input.Length; i++)
                {
                    result[i] = result[i] / delta;
                }
            }
            return result;
        }

        /// <summary>
        /// Evaluates y[n] = sum over i &gt;= 1 of A[i] * y[n - i] plus sum over i &gt;= 0 of B[i] *
        /// x[n - i], with earlier values taken as zero; diff[0].A is never read.
        /// </summary>
        public static double[] ImpulsResponse(DifferentialPair[] diff, double[] input)
        {
            var result = new double[input.Length];
            for (int n = 0; n < input.Length; n++)
            {
                result[n] = 0.0;
                for (int i = 1; i < diff.Length; i++)
                {
                    int idx = n - i;
                    if ((idx >= 0) && (idx < input.Length))
                    {
                        result[n] += diff[i].A * result[idx];
                    }
                }
                for (int i = 0; i < diff.Length; i++)
                {
                    int idx = n - i;
                    if ((idx >= 0) && (idx < input.Length))
                    {
                        result[n] += diff[i].B * input[idx];
                    }
                }
                // If any output exceeds 10e9, that is 1e10, the whole call returns null instead of
                // an array.
                if (result[n] > 10e9)
                {
                    return null;
                }

            }
            return result;
        }

        /// <summary>
        /// Adds only positive noise in [0, NoisePercentage/100) to the first np samples. Later
        /// entries keep their input values, and np above the input length throws.
        /// </summary>
        public static double[] AddNoise(int np, double NoisePercentage, double[] input)
        {
            // A percentage of zero returns the input array itself; any other value works on a
            // clone and leaves the caller's array as it was.
            if (NoisePercentage == 0.0)
            {
                return input;
            }

            var result = (double[])input.Clone();
            double size = NoisePercentage / 100.0f;
            for (int i = 0; i < np; i++)
            {
                result[i] = input[i] + (size * Utils.Random.NextDouble());
            }
            return result;
        }
    }
}
