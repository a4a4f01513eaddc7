/*
 * Turns a sensor position into a display label made of the assembly name plus either its serial
 * number or a disabled marker, for a multi-value binding. It reads the position as a boxed int
 * from the first of exactly two values and uses it to index the ISensorAssembly array in the
 * second, without any database access. Labels look like "Name (serial)" or "Name (disabled text)".
 * Every path that cannot build one returns Resources.None in angle brackets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma.Converters
{
    /// <summary>This one converts the sensor position to the sensor name.</summary>
    public class SensorPositiontoSensorNameSerialNr : IMultiValueConverter
    {
        /// <summary>
        /// Using this function, the position by property 'StartPositionObjectToMeasure'
        /// is converted to the name and serial number of that sensor.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values != null && values.Length == 2)
                {
                    object position = values[0];

                    if (position is int)
                    {
                        int sensorPosition = (int)position;
                        ISensorAssembly[] boundCol = values[1] as ISensorAssembly[];
                        if (boundCol != null)
                        {
                            if (sensorPosition > -1 && sensorPosition < boundCol.Count())
                            {
                                ISensorAssembly assembly = boundCol[sensorPosition];
                                if (assembly != null)
                                {
                                    // A disabled assembly is labelled without querying its serial
                                    // number at all.
                                    if (assembly.Disabled)
                                        return assembly.Name + " (" + Resources.Disabled + ")";
                                    else
                                    {
                                        // A NoSensorInAssemblyException from reading the serial
                                        // number is swallowed here, so such an assembly ends with
                                        // the placeholder rather than reaching the outer handler.
                                        try
                                        {
                                            return string.Format("{0} ({1})", assembly.Name, assembly.GetSensorSerialNumber());
                                        }
                                        catch (WELRORA.SensorAssemblies.NoSensorInAssemblyException)
                                        {
                                            // Nothing needs to be done here.
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any other exception is handed to Utils.HandleException with false as its second
                // argument, and the converter still returns the placeholder, so the binding gets a
                // string instead of the exception.
                Utils.HandleException(exception, false);
            }

            return "<" + Resources.None + ">";
        }
        /// <summary>Not used, because not implemented.</summary>
        public object[] ConvertBack(object values, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
