/*
 * Converts a bool to a selection index for binding: true gives 0 and false gives 1. Converting
 * back, 0 gives true and any other int gives false. Casting a value that is not a bool or int
 * throws.
 */
using System;
using System.Windows.Data;

namespace WELRORA.SharedClasses.AutogradingSettings
{
    public class BoolToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            bool radioChecked = (bool)value;
            return radioChecked ? 0 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return (int)value == 0;
        }
    }
}
