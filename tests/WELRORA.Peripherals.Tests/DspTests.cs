using WELRORA.Dsp;
using Xunit;

namespace WELRORA.Peripherals.Tests
{
    public class DspTests
    {
        private static void Near(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[i], 4);
        }

        [Fact]
        public void FiltersAndSpectrumOfAMadeUpSignal()
        {
            // 2nd order Butterworth, cutoff fs/4: K = tan(pi/4) = 1, b = (1, 2, 1)/(2 + sqrt2),
            // a1 = 0, a2 = (2 - sqrt2)/(2 + sqrt2). Impulse response: b0, b1, b2 - a2*b0, -a2*b1.
            var butterworth = new LowPassButterworthFilter { order = 2, CutoffFrequency = 25 };
            double[] impulse = butterworth.Apply(new double[] { 1, 0, 0, 0 }, 100);
            Near(new[] { 0.29289, 0.58579, 0.24264, -0.10051 }, impulse.Take(4));

            // Window of 3 centred (look-ahead 1/3): the edges average the samples in range.
            var movingAverage = new MovingAverageFilter { filterSize = 3, lookAheadFactor = 1.0 / 3 };
            Near(new[] { 4.5, 6, 9, 10.5 }, movingAverage.Apply(new double[] { 3, 6, 9, 12 }, 100));

            // 1st order Butterworth at fs/4 is y[n] = (x[n] + x[n-1])/2; forward then backward it
            // spreads a pulse of 4 into 1, 2, 1 around the same sample (no delay).
            var filtFilt = new LowPassButterworthDirectForm2FiltFilt { order = 1, CutoffFrequency = 25 };
            Near(new double[] { 0, 1, 2, 1, 0 }, filtFilt.Apply(new double[] { 0, 0, 4, 0, 0 }, 100));

            // A cosine of 2 periods in 8 samples: |X[2]| = |X[6]| = N/2 = 4, all other bins 0.
            double[] spectrum = Spectrum.FFT(new double[] { 1, 0, -1, 0, 1, 0, -1, 0 });
            Near(new double[] { 0, 0, 4, 0, 0, 0, 4, 0 }, spectrum);
            Assert.Equal(2, DspFFT.DetermineFundamentalFrequency(spectrum));
        }

        [Fact]
        public void CutoffAboveHalfTheSampleFrequencyIsRefused()
        {
            var butterworth = new LowPassButterworthFilter { order = 2, CutoffFrequency = 60 };
            Assert.Throws<CutoffFrequencyTooLargeException>(() => butterworth.Apply(new double[] { 1, 2, 3 }, 100));
        }
    }

    internal static class ArrayExtensions
    {
        public static double[] Take(this double[] values, int count) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(values, count));
    }
}
