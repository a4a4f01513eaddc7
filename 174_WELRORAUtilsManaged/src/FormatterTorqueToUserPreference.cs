using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a torque in SI units to text in the user's unit, with the format, culture and
    /// factor from UnitTorquePreset.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterTorqueToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitTorquePreset.Format, UnitTorquePreset.Culture, UnitTorquePreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitTorquePreset.Format, UnitTorquePreset.Culture, UnitTorquePreset.Factor);
        }
    }
}
