using WELRORA.Wpf.ControlLibrary;
using Xunit;

namespace WELRORA.Wpf.ControlLibrary.Tests
{
    // The bar and line charts space their gridlines by these two rules (WPF itself does not load
    // under Mono, so the rules are tested beneath the controls).
    public class ChartDrawingUtilsTests
    {
        [Theory]
        [InlineData(37, 50)]
        [InlineData(8, 10)]
        [InlineData(0.3, 0.2)]
        [InlineData(140, 100)]
        public void GridlineStepIsRoundedTo_1_2_5_TimesPowerOfTen(double optimal, double expected)
        {
            Assert.Equal(expected, ChartDrawingUtils.Closest_1_2_5_Pow10(optimal), 9);
        }

        [Theory]
        [InlineData(1234, 3, "F0")]
        [InlineData(0.05, 3, "F4")]
        [InlineData(20, 1, "F0")]
        [InlineData(0.2, 1, "F1")]
        public void LabelDecimalsGiveTheLargestValueItsSignificantDigits(double max, int digits, string expected)
        {
            Assert.Equal(expected, ChartDrawingUtils.MaxDisplayValueToFormatString(max, digits));
        }
    }
}
