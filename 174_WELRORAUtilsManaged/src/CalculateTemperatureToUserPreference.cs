using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a temperature in degrees Celsius to the number shown in the user's unit (factor from UnitTemperaturePreset), for calculations and
    /// charts; the Formatter converters give the same value as text.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class CalculateTemperatureToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return null; }

            if (value is double)
            {
                return UnitTemperaturePreset.Factor * (double)value + UnitTemperaturePreset.Offset;
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                return ((double)value - UnitTemperaturePreset.Offset) / UnitTemperaturePreset.Factor;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
