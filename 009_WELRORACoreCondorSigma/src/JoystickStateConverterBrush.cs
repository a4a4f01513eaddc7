using System;
using System.Globalization;
using System.Windows.Media;

namespace WELRORA.CoreCondorSigma
{
    internal partial class JoystickStateConverterBrush
    {
        /// <summary>
        /// Green when the joysticks are enabled, orange otherwise (the colours of colorTexts, like
        /// the tool tip of JoystickStateConverterText).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new SolidColorBrush(colorTexts[Value2MuState(value) ? 1 : 0].Color);
        }
    }
}
