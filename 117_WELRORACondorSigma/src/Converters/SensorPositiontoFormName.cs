/*
 * Maps a sensor position to the form name stored for that sensor's setting, for use in a
 * multi-value binding. Convert expects exactly two bound values: the position as a boxed int and
 * an ISensorAssembly array. It takes the assembly at that index and asks the repository, taken
 * from the Context singleton when the converter is created, for its sensor setting. It then looks
 * up the form by the setting's form number. Whenever a step yields nothing, the text of
 * Resources.None wrapped in angle brackets is returned instead.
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
    /// <summary>This one converts the sensor position to the form name.</summary>
    public class SensorPositiontoFormName : IMultiValueConverter
    {
        /// <summary>Access to database functions is needed for conversion.</summary>
        private readonly ITesterRepository repository = Context.GetInstance().TesterRepository;

        /// <summary>
        /// Using this function, the position by property 'StartPositionObjectToMeasure'
        /// is converted to the form name of that sensor in database.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                object position = values[0];

                // A position of any other type, such as a boxed long or a string, is not unboxed
                // and ends with the placeholder.
                if (position is int)
                {
                    int sensorPosition = (int)position;
                    ISensorAssembly[] boundCol = values[1] as ISensorAssembly[];
                    if (boundCol != null)
                    {
                        // Valid indexes run from 0 to length minus one: with four assemblies,
                        // positions 0 to 3 resolve, while -1 or 4 fall through to the placeholder
                        // without throwing.
                        if (sensorPosition > -1 && sensorPosition < boundCol.Count())
                        {
                            ISensorAssembly assembly = boundCol[sensorPosition];
                            if (assembly != null)
                            {
                                SSET_SensorSetting sensorSetting = repository.GetSensorSetting(assembly);

                                if (sensorSetting != null)
                                {
                                    // A setting without a form number has no form to show, so it
                                    // also gets the placeholder.
                                    if (sensorSetting.SSET_FormNr.HasValue)
                                    {
                                        FORM_Forms form = repository.TryGetFormNr(sensorSetting.SSET_FormNr.Value);
                                        if (form != null)
                                        {
                                            return form.FORM_Name;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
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
