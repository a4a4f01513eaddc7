/*
 * Binding converter that shows a force double as text using UnitForcePreset's accurate format,
 * culture and factor, and parses it back. Both directions go through FormattingConverterHelper and
 * ignore the binding's own culture and parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// As <see cref="FormatterForceToUserPreference"/>, with the accurate number of decimals of
    /// UnitForcePreset (for reports and traces).
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class AccurateFormatterForceToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source shows as empty text instead of failing the binding.
            if (value == null) { return string.Empty; }

            // Exact type match, so a boxed int or float is not formatted and falls through to
            // UnsetValue.
            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitForcePreset.AccurateFormat, UnitForcePreset.Culture, UnitForcePreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-string value reaches the helper as null.
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitForcePreset.AccurateFormat, UnitForcePreset.Culture, UnitForcePreset.Factor);
        }
    }
}
