/*
 * Holds the shared parts of a WPF converter from an axis state to a brush: a check that reads the
 * bound value as a flag, a two-entry colour table, and a ConvertBack that never writes back to the
 * source.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class AxisStateVirtualConverter
    {
        /// <summary>
        /// Returns true only for a boxed bool true; null, a string "true" or any other type gives
        /// false.
        /// </summary>
        protected static bool Value2AxisStateVirtual(object value)
        {
            if (value != null)
            {
                if (value.GetType() == typeof(bool))
                {
                    if ((bool)value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        protected static Color[] colors = new Color[]
        { 
            Colors.Orange,
            Colors.LightGray
        };
    }

    [ValueConversion(typeof(string), typeof(System.Windows.Media.Brush))]
    public partial class AxisStateConverterBrush : AxisStateVirtualConverter, IValueConverter
    {
    }
}
