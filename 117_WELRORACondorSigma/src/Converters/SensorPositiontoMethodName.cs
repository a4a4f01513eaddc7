/*
 * Maps a sensor position to the method name of that sensor's setting for a multi-value binding.
 * The first of exactly two bound values is the position as a boxed int, and the second is an
 * ISensorAssembly array. The assembly at that index is resolved to its sensor setting through the
 * repository taken from the Context singleton. The setting's method number is then resolved to a
 * method record. Any missing link yields Resources.None wrapped in angle brackets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WELRORA.SigmaInterfaces;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma.Converters
{
    /// <summary>This one converts the sensor position to the method name.</summary>
    public class SensorPositiontoMethodName : IMultiValueConverter
    {
        /// <summary>Access to database functions is needed for conversion.</summary>
        private readonly ITesterRepository repository = Context.GetInstance().TesterRepository;

        /// <summary>
        /// Using this function, the position by property 'StartPositionObjectToMeasure'
        /// is converted to the method name of that sensor in database.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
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
                        // Only indexes 0 through length minus one are read, so a position of 2 in
                        // a two-element array falls through to the placeholder rather than
                        // throwing.
                        if (sensorPosition > -1 && sensorPosition < boundCol.Count())
                        {
                            ISensorAssembly assembly = boundCol[sensorPosition];
                            // Disabled assemblies show the placeholder instead of a method, unlike
                            // the form-name converter, which still resolves them.
                            if (assembly != null && !assembly.Disabled)
                            {
                                SSET_SensorSetting sensorSetting = repository.GetSensorSetting(assembly);

                                if (sensorSetting != null)
                                {
                                    if (sensorSetting.SSET_MethodNr.HasValue)
                                    {
                                        METH_Methods method = repository.TryGetMethodByNumber(sensorSetting.SSET_MethodNr.Value, true);
                                        if (method != null)
                                        {
                                            return method.METH_MethodName;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Produces the same angle-bracketed text as the string concatenation used by the
            // sibling converters.
            return string.Format("<{0}>", Resources.None);
        }
        /// <summary>Not used, because not implemented.</summary>
        public object[] ConvertBack(object values, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
