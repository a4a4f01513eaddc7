/*
 * Maps one tSystemOutputs flag, given as the converter parameter, to a Boolean and back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.UtilsManaged;
using WELRORA.SigmaTek.Base;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    [ValueConversion(typeof(tSystemOutputs), typeof(Boolean))]
    public class SystemOutputsFlagValueConverter : IValueConverter
    {
        tSystemOutputs target;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Do the conversion from tSystemOutputs to Boolean
            tSystemOutputs parameterTyped = (tSystemOutputs)parameter;
            target = (tSystemOutputs)value;
            // Returns true when any parameter bit is set in the value; for example, a value with
            // bits 0 and 2 and a parameter of bit 2 gives true. The value is also kept in target.
            return (parameterTyped & target) != 0;
        }

        /// <summary>
        /// Toggles the parameter bits in the last converted value; the incoming Boolean is not
        /// read.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //// Do the conversion from Boolean to tSystemOutputs
            target ^=  (tSystemOutputs)parameter;
            return target;
        }
    }
}
