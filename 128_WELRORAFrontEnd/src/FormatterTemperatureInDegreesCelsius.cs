/*
 * Turns a raw temperature reading, bound together with a temperature converter, into degrees
 * Celsius for display. It is one-way: edits never flow back to the sources.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.SigmaInterfaces;

namespace WELRORA.FrontEnd {

    /// <summary>
    /// Converts a temperature in AD counts into degrees Celsius using the
    /// temperature converter passed as second value.
    /// </summary>
    public class FormatterTemperatureInDegreesCelsius : IMultiValueConverter {

        public object Convert (object[] values, Type targetType, object parameter, CultureInfo culture) {
            if (values != null && values.Length == 2 && values[0] != null && values[1] != null
                && values[0].GetType() == typeof(ushort)) {
                ushort tInADCounts = (ushort)values[0];
                // The end-of-table marker 0x7fff is not a temperature, so it is left undisplayed
                // instead of being converted.
                if (tInADCounts != TempCoefficient.MarkerEndOfLookupTable) {
                    var temperatureConverter = values[1] as ITemperatureConverter;
                    if (temperatureConverter != null) {
                        try {
                            return temperatureConverter.ADCountsToDegreesCelsius(tInADCounts);
                        } catch (BogusTemperatureMeasurementException) {
                            // A reading the converter rejects leaves the target unchanged rather
                            // than breaking the binding.
                            return Binding.DoNothing;
                        }
                    }
                }
            }
            return Binding.DoNothing;
        }

        public object[] ConvertBack (object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
