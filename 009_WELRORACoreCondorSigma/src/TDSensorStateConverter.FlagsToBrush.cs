using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// converter class to determine the color of the eye ball
    /// </summary>
    public class TDSensorStateConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects at least four bound flags; the highest index that is set decides the brush, so
        /// the order of checks is the priority order.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values == null)
                {
                    return Binding.DoNothing;
                }

                // Non-bool entries, including null, count as false rather than as an error.
                if ((values[3] is bool) && (bool)values[3])
                {
                    return Brushes.DarkRed; //red for sensor box > sensor head communication problem
                }

                if ((values[2] is bool) && (bool)values[2])
                {
                    return Brushes.Red; //red for wedge lost
                }

                if ((values[1] is bool) && (bool)values[1])
                {
                    return Brushes.DarkOrange; //orange for NI slip detection
                }

                if ((values[0] is bool) && (bool)values[0])
                {
                    return Brushes.Yellow; //yellow for heuristic slip detection
                }

                return Brushes.Green; // green if everything fine
            }
            catch (InvalidCastException ce)
            {
                Utils.HandleException(ce, false);
                // Only the first three entries are logged after a cast error.
                for (int i = 0; i < 3; i++)
                {
                    object o = values[i];
                    if (o != null)
                    {
                        Trace.WriteLine(String.Format("type of values[{0}] = {1}", i, o.GetType().FullName));
                    }
                }

                Trace.Flush();
            }

            // Reached only after an InvalidCastException; black marks a conversion failure.
            return Brushes.Black;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
