/*
 * Lets WPF bindings show a double as text and read such text back. Both directions go through
 * FormattingConverterHelper with the format, culture and factor read from UnitCustomPreset on each
 * call, so a change to that preset shows at the next conversion. The culture the binding passes in
 * is not used.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a custom result value to text in the user's unit, with the format, culture and
    /// factor from UnitCustomPreset.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterCustomToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            // Only a boxed double passes this exact type test. An int or float gets UnsetValue, so
            // the binding receives no value.
            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, UnitCustomPreset.Format, UnitCustomPreset.Culture, UnitCustomPreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitCustomPreset.Format, UnitCustomPreset.Culture, UnitCustomPreset.Factor);
        }
    }
}
