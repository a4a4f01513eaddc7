/*
 * AddNoise with a first argument of 2 changes only the first two samples, each raised by at most
 * 0.1; the later samples come back unchanged.
 */
using WELRORA.Dsp;
using Xunit;

namespace WELRORA.Peripherals.Tests
{
    public class DspFiltersTests
    {
        [Fact]
        public void AddNoiseKeepsTheSamplesPastTheNoisyOnes()
        {
            double[] result = DspFilters.AddNoise(2, 10, new double[] { 1, 2, 3, 4 });

            Assert.InRange(result[0], 1, 1.1);
            Assert.InRange(result[1], 2, 2.1);
            Assert.Equal(new double[] { 3, 4 }, new[] { result[2], result[3] });
        }
    }
}
