using System;
using System.Globalization;
using System.Windows.Media;

namespace WELRORA.TableMapSetupWizard.Helper
{
    partial class JoystickStateConverterBrush
    {
        /// <summary>
        /// The joystick state (a bool, true when enabled) as the brush of its look: green enabled,
        /// orange disabled.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new SolidColorBrush(colorTexts[Value2MuState(value) ? 1 : 0].Color);
        }
    }
}
