using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a percentage value to text with the format, culture and factor from
    /// UnitPercentagePreset, so every bound percentage follows the user's choice of unit.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterPercentageToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitPercentagePreset.Format, UnitPercentagePreset.Culture, UnitPercentagePreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitPercentagePreset.Format, UnitPercentagePreset.Culture, UnitPercentagePreset.Factor);
        }
    }
}
