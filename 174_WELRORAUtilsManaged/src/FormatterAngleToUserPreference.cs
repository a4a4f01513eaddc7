using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts an angle in degrees to text in the user's angle unit, with the format, culture and
    /// factor from UnitAnglePreset.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterAngleToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitAnglePreset.Format, UnitAnglePreset.Culture, UnitAnglePreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitAnglePreset.Format, UnitAnglePreset.Culture, UnitAnglePreset.Factor);
        }
    }
}
