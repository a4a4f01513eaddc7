/*
 * Picks a brush for a bound value by comparing it with three bound limits, tested from the highest
 * limit down. Below or at the first limit gives light green, then yellow, orange and red above the
 * third.
 */
namespace WELRORA.AssemblyLauncher
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    public class ValueToBrushConverter : System.Windows.Data.IMultiValueConverter
    {
        private readonly Brush brushWhenLowerThanValue1;
        private readonly Brush brushWhenGreaterThanValue1;
        private readonly Brush brushWhenGreaterThanValue2;
        private readonly Brush brushWhenGreaterThanValue3;


        public ValueToBrushConverter()
        {
            brushWhenLowerThanValue1 = Brushes.LightGreen;
            brushWhenGreaterThanValue1 = Brushes.Yellow;
            brushWhenGreaterThanValue2 = Brushes.Orange;
            brushWhenGreaterThanValue3 = Brushes.Red;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) {
                return Binding.DoNothing;
            }
            // Fewer than four inputs leaves the target unchanged; the order is value, then the
            // first, second and third limits.
            if (values.Length < 4) {
                return Binding.DoNothing;
            }

            // Each input is unboxed as double, so bound values must already be doubles.
            double value = (double)values[0];
            double value1 = (double)values[1];
            double value2 = (double)values[2];
            double value3 = (double)values[3];

            // Comparisons are strict: with limits 1300, 1700 and 2500, a value of 2000 is orange
            // and exactly 1700 is yellow.
            if (value > value3) {
                return brushWhenGreaterThanValue3;
            }
            if (value > value2) {
                return brushWhenGreaterThanValue2;
            }
            if (value > value1) {
                return brushWhenGreaterThanValue1;
            }

            return brushWhenLowerThanValue1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; nothing is written back to the sources.
            return null;
        }
    }
}
