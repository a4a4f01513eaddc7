/*
 * Turns a disposition value that arrives as a byte into the name of the matching
 * ENResultCodeActions member, for one-way binding.
 */
using System;
using System.Windows.Data;

namespace WELRORA.ResultCodesCore
{
    /// <summary>
    /// Convert result code action to text description of the action.
    /// </summary>
    public class ResultcodeActiontoActionDescription : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only boxed bytes are converted; a boxed enum or int gives an empty string, and a
            // byte matching no single member, such as 3, gives null.
            if (value != null && value.GetType() == typeof(byte))
            {
                return Enum.GetName(typeof(ENResultCodeActions), (byte)value);
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion Methods
    }
}
