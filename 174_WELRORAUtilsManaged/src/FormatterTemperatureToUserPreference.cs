using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a temperature in degrees Celsius to text in the user's temperature unit, with the format, culture and
    /// factor and offset from UnitTemperaturePreset.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterTemperatureToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitTemperaturePreset.Format, UnitTemperaturePreset.Culture, UnitTemperaturePreset.Factor, UnitTemperaturePreset.Offset);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitTemperaturePreset.Format, UnitTemperaturePreset.Culture, UnitTemperaturePreset.Factor, UnitTemperaturePreset.Offset);
        }
    }
}
