using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a time in seconds to the number shown in the user's unit (factor from UnitTimePreset), for calculations and
    /// charts; the Formatter converters give the same value as text.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class CalculateTimeToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return null; }

            if (value is double)
            {
                return UnitTimePreset.Factor * (double)value;
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                return ((double)value) / UnitTimePreset.Factor;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
