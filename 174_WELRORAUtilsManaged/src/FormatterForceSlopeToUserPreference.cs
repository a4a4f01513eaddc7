using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a force slope in SI units to text in the user's unit, with the format, culture and
    /// factor from UnitForceSlopePreset.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterForceSlopeToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitForceSlopePreset.Format, UnitForceSlopePreset.Culture, UnitForceSlopePreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitForceSlopePreset.Format, UnitForceSlopePreset.Culture, UnitForceSlopePreset.Factor);
        }
    }
}
