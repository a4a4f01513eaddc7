/*
 * Picks one of four brushes by comparing a value against three thresholds in a multi-binding.
 * Higher bands are tested first, so the thresholds are expected in ascending order.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WELRORA.CoreCondorSigma
{
    // see http://stackoverflow.com/a/6205078
    public class ValueToBrushConverter : IMultiValueConverter
    {
        /// <summary>
        /// Fixed in the constructor: light green, yellow, orange and red, from the lowest band to
        /// the highest.
        /// </summary>
        private Brush brushWhenLowerThanValue1;
        private Brush brushWhenGreaterThanValue1;
        private Brush brushWhenGreaterThanValue2;
        private Brush brushWhenGreaterThanValue3;

        public ValueToBrushConverter()
        {
            brushWhenLowerThanValue1 = Brushes.LightGreen;
            brushWhenGreaterThanValue1 = Brushes.Yellow;
            brushWhenGreaterThanValue2 = Brushes.Orange;
            brushWhenGreaterThanValue3 = Brushes.Red;
        }

        /// <summary>
        /// Expects values[0] to be the value and values[1..3] the thresholds, all boxed doubles; a
        /// boxed int or null makes the casts throw. The comparisons are strict, so a value equal to
        /// a threshold stays in the lower band. For example, value 5 with thresholds 1, 3 and 10
        /// gives orange, and value 3 gives yellow.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return Binding.DoNothing;
            }

            // Fewer than four bound values leaves the target unchanged.
            if (values.Length < 4)
            {
                return Binding.DoNothing;
            }

            double value = (double) values[0];
            double valueToCompare1 = (double) values[1];
            double valueToCompare2 = (double) values[2];
            double valueToCompare3 = (double) values[3];

            if (value > valueToCompare3)
            {
                return brushWhenGreaterThanValue3;
            }

            if (value > valueToCompare2)
            {
                return brushWhenGreaterThanValue2;
            }

            if (value > valueToCompare1)
            {
                return brushWhenGreaterThanValue1;
            }

            return brushWhenLowerThanValue1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Provides no values to the sources, so the brush is display-only.
            return null;
        }
    }
}
