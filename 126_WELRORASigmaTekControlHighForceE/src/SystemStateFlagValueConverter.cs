/*
 * Maps one tSystemState flag, given as the converter parameter, to a Boolean and back; the
 * converted value is kept in target for ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.UtilsManaged;
using WELRORA.SigmaTek.Base;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    [ValueConversion(typeof(tSystemState), typeof(Boolean))]
    public class SystemStateFlagValueConverter : IValueConverter
    {
        tSystemState target;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Do the conversion from tSystemState to Boolean
            try
            {
                var parameterTyped = (tSystemState)parameter;
                target = (tSystemState)value;
                // Any shared bit gives true; when the parameter or value is a boxed value of
                // another type, the InvalidCastException is reported and Binding.DoNothing leaves
                // the target unchanged.
                return (parameterTyped & target) != 0;
            }
            catch (InvalidCastException exc)
            {
                Utils.HandleException(exc, false);
            }
            return Binding.DoNothing;
        }

        /// <summary>
        /// Toggles the parameter bits in the last converted value; the incoming Boolean is not
        /// read.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //// Do the conversion from Boolean to tSystemState
            target ^= (tSystemState)parameter;
            return target;
        }
    }
}
