using System;
using System.Globalization;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Shows a bool as one of two values, e.g. a warning brush for true and a transparent one for
    /// false. Anything but true gives the false value.
    /// </summary>
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }
        public T FalseValue { get; set; }

        public BoolToValueConverter(T trueValue, T falseValue)
        {
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueValue);
        }
    }
}
