using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a length in SI units to text with the format, culture and factor from UnitLengthPreset, so every
    /// bound length follows the user's choice of unit.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterLengthToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitLengthPreset.Format, UnitLengthPreset.Culture, UnitLengthPreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitLengthPreset.Format, UnitLengthPreset.Culture, UnitLengthPreset.Factor);
        }
    }
}
