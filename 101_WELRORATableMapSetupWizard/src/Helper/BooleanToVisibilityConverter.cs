/*
 * Maps a bound boolean to WPF visibility for data binding, and back again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace WELRORA.TableMapSetupWizard.Helper
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            // A null source leaves the target unchanged instead of failing the cast.
            if (value == null)
                return Binding.DoNothing;

            // False gives Hidden rather than Collapsed, so the element keeps its layout space.
            return ((bool)value) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Only Visible converts back to true; Hidden and Collapsed both give false.
            return ((Visibility)value == Visibility.Visible);
        }
    }
}
