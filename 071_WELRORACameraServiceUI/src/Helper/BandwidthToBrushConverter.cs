using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WELRORA.CameraService.UI.Helper
{
    /// <summary>
    /// Converts a the effective bandwidth into a brush color.
    /// </summary>
    public class BandwidthToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Converts a effective bandwidth in percent to a color cue. 
        /// Does the displayed framerate exceed 100%?
        /// </summary>
        /// <param name="value">The bandwidth in percent.</param>
        /// <param name="targetType">Usually a brush.</param>
        /// <param name="parameter">N/A.</param>
        /// <param name="culture">N/A.</param>
        /// <returns>The corresponding brush.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double bandwidth;
            if (value is double)
            {
                bandwidth = (double)value;
            }
            else
            {
                // Non-double input leaves the target unchanged instead of showing a colour.
                return Binding.DoNothing;
            }

            // Exactly 100 still shows green; only values above it turn red.
            if (bandwidth > 100)
            {
                return new SolidColorBrush(Colors.Red); 
            }

            return new SolidColorBrush(Colors.Green);
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The brush.</param>
        /// <param name="targetType">N/A.</param>
        /// <param name="parameter">N/A.</param>
        /// <param name="culture">N/A.</param>
        /// <returns>Nothing, always throws.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
