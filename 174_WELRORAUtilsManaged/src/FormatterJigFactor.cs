using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a jig factor (a plain ratio without unit, e.g. the lever of a calibration jig) to
    /// text with up to four decimals, and back.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterJigFactor : IValueConverter
    {
        private const string format = "{0:0.####}";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return string.Empty; }

            if (value.GetType() == typeof(double))
            {
                return FormattingConverterHelper.Convert((double)value, targetType, format, culture, 1.0);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, format, culture, 1.0);
        }
    }
}
