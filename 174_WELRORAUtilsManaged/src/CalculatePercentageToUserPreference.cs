/*
 * Binding converter between a fraction and its percentage as text. It calls
 * FormattingConverterHelper with no format string and a factor of 100, using the binding's culture
 * or the invariant culture when none is given.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a factor to its percentage as text (0.9 gives "90") in the given culture, and back.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class CalculatePercentageToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null shows as empty text.
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                // Factor 100 scales 0.9 to 90 before it is turned into text.
                return FormattingConverterHelper.Convert((double)value, targetType, null, culture ?? CultureInfo.InvariantCulture, 100);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same factor of 100 goes back to the helper when parsing; a non-string arrives as
            // null.
            return FormattingConverterHelper.ConvertBack(value as string, targetType, null, culture ?? CultureInfo.InvariantCulture, 100);
        }
    }
}
