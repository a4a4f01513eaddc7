/*
 * Supports a joystick indicator by turning a bound value into an on/off flag and holding
 * orange/green color-and-tooltip pairs for the disabled and enabled states.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WELRORA.CoreCondorSigma
{
    class JoystickStateConverter
    {
        /// <summary>
        /// True only for a boxed bool that is true; null, false and any other type give false.
        /// </summary>
        protected static bool Value2MuState(object value)
        {
            if ((value != null) && (value.GetType() == typeof(bool)) && (bool)value == true)
            {
                return true;
            }
            return false;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Tells the binding to leave its source unchanged, so the indicator never writes back.
            return Binding.DoNothing;
        }


        /// <summary>
        /// Ordered disabled first, then enabled, matching false and true.
        /// </summary>
        protected static ColorText[] colorTexts = new ColorText[]
        {
            new ColorText { Color = Colors.Orange, Text = Resources.Joysticks_ToolTip_disabled },
            new ColorText { Color = Colors.Green, Text = Resources.Joysticks_ToolTip_enabled },
        };

    }
}
