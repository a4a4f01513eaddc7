using System;
using System.Globalization;
using System.Windows.Data;

namespace WELRORA.FrontEnd {

    /// <summary>
    /// Converts a desired zero DAC value (relative to VRef) together with VRef
    /// into volts, and volts entered by the user back into the relative value.
    /// </summary>
    public class FormatterDesiredZeroDacVRef : IMultiValueConverter {

        /// <summary>
        /// Remembered from the last Convert call, because ConvertBack receives only the edited
        /// text.
        /// </summary>
        double vRef;

        public object Convert (object[] values, Type targetType, object parameter, CultureInfo culture) {
            // Both inputs must be boxed doubles. Any other type, such as a float, leaves the
            // target unchanged.
            if (values != null && values.Length == 2 && values[0] != null && values[1] != null
                && values[0].GetType() == typeof(double) && values[1].GetType() == typeof(double)) {
                double desiredZeroDac = (double)values[0];
                vRef = (double)values[1];
                // For example, a relative zero of 0.4 with a VRef of 2.5 is shown as 1.0 V.
                return desiredZeroDac * vRef;
            }
            return Binding.DoNothing;
        }

        public object[] ConvertBack (object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            if (value != null) {
                var result = new object[2];
                double volts;
                // Parsing uses the binding culture, so the decimal separator follows the user's
                // locale.
                if (double.TryParse((string)value, NumberStyles.Float, culture, out volts)) {
                    // Relies on the vRef stored by a previous Convert call; before that it is 0,
                    // and the division yields infinity.
                    result[0] = volts / vRef;
                    result[1] = vRef;
                    return result;
                }
            }
            // Returning null means neither source value is updated.
            return null;
        }
    }
}
