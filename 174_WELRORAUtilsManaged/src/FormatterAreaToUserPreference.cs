using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts an area in SI units (square metres) to text in the square of the user's length
    /// unit, with the format and culture from UnitLengthPreset.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterAreaToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitLengthPreset.Format, UnitLengthPreset.Culture, UnitLengthPreset.Factor * UnitLengthPreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitLengthPreset.Format, UnitLengthPreset.Culture, UnitLengthPreset.Factor * UnitLengthPreset.Factor);
        }
    }
}
