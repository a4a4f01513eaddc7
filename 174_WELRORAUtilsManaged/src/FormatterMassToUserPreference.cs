using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a mass in SI units to text with the format, culture and factor from UnitMassPreset, so every
    /// bound mass follows the user's choice of unit.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterMassToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitMassPreset.Format, UnitMassPreset.Culture, UnitMassPreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitMassPreset.Format, UnitMassPreset.Culture, UnitMassPreset.Factor);
        }
    }
}
