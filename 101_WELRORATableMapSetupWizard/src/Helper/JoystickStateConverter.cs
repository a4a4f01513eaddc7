using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WELRORA.TableMapSetupWizard.Helper
{
    class ColorText
    {
        public Color Color;
        public string Text;
    }

    class JoystickStateConverter
    {
        /// <summary>
        /// Index 0 is the disabled look (orange), index 1 the enabled look (green).
        /// </summary>
        protected static ColorText[] colorTexts = {
            new ColorText { Color = Colors.Orange, Text = Resources.Joysticks_ToolTip_disabled },
            new ColorText { Color = Colors.Green,Text = Resources.Joysticks_ToolTip_enabled },
        };
        /// <summary>
        /// Convert any expression that can be interpreted as a bool value to a bool, returning false when value==null
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static bool Value2MuState(Object value)
        {
            // Only a boxed bool true gives true; a string "True", a number or null gives false.
            if ((value != null) && (value.GetType() == typeof(bool)) && ((bool)value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Zero conversion back
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Binding.DoNothing leaves the source unchanged, so a binding through this converter
            // never writes back.
            return Binding.DoNothing;
        }
    }

    partial class JoystickStateConverterBrush : JoystickStateConverter, IValueConverter
    {
    }
}
