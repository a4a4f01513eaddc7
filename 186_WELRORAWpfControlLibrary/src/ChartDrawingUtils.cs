/*
 * Helpers for chart axes. One picks a round step size from the series 1, 2 and 5 times a power of
 * ten. The other builds a fixed-point format string from the largest value to be shown.
 */
using System;

namespace WELRORA.Wpf.ControlLibrary
{
    public static class ChartDrawingUtils
    {
        public static double Closest_1_2_5_Pow10(double optimalValue)
        {
            double[] numbers = { 1, 2, 5 };
            return ClosestValueInListTimesBaseToInteger(optimalValue, numbers, 10);
        }

        private static double ClosestValueInListTimesBaseToInteger(double optimalValue, double[] numbers, double baseValue)
        {
            // This is the power of ten at or below the input, so 37 and 80 both give 10. The input
            // must be positive for the logarithm to be finite.
            double baseValueToPower = Math.Pow(baseValue, Math.Floor(Math.Log(optimalValue) / Math.Log(baseValue)));
            double closestDiff = baseValue * baseValue * baseValueToPower;
            double closest = 0;

            double smallestNumber = baseValue * baseValue;

            foreach (double number in numbers)
            {
                //find closest diff
                double diff = Math.Abs(optimalValue - number * baseValueToPower);
                if (diff < closestDiff)
                {
                    closestDiff = diff;
                    closest = number * baseValueToPower;
                }

                if (number < smallestNumber)
                {
                    smallestNumber = number;
                }
            }

            // The smallest factor of the next decade is also tried. For 80 the candidates 10, 20
            // and 50 give a best of 50, off by 30. Then 100 is off by only 20 and wins, while 37
            // keeps 50.
            if (Math.Abs(optimalValue - smallestNumber * baseValue * baseValueToPower) < Math.Abs(optimalValue - closest))
            {
                closest = smallestNumber * baseValue * baseValueToPower;
            }
            return closest;
        }

        public static string MaxDisplayValueToFormatString(double maxDisplayValue, int significantDigits)
        {
            // For 37 with 3 significant digits, floor(log10 37) = 1, so 3 - 1 - 1 = 1 and the
            // result is "F1". For 0.05 this gives -2 and "F4", and 1234 gives -1, which is clamped
            // to "F0".
            int decimalPoints = (int)Math.Floor(Math.Log10(maxDisplayValue));
            int temp = significantDigits - decimalPoints - 1;
            if (temp < 0)
            {
                temp = 0;
            }
            return "F" + temp.ToString();
        }

    }
}
