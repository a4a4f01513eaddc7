using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace WELRORA.WaferMapImportKlarf
{
    /// <summary>
    /// Convert from available height to scale factor width by trial and error to make scale bar fit on canvas
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class AvailableHeightToInitialContentScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null height leaves the target unchanged instead of producing a scale.
            if (value == null) return Binding.DoNothing;

            var availableHeight = (double)value;

            // Fixed divisor found by trial so the scale bar fits; 600 units of available height
            // give a scale of 0.2.
            return availableHeight / 3000.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; nothing is converted back.
            return null;
        }
    }
}
