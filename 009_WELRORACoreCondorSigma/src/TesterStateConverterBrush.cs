/*
 * Chooses the color of the tester status brush from a flags value. The first matching flag in a
 * fixed priority order decides the color, and green is used when none match.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    class TesterStateConverterBrush : TesterStateConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes directly, so a null value or a value of another type makes this cast throw.
            TesterState testerState = (TesterState)value;
            Color color = Colors.Green;
            
            // Each test needs all bits of the flag to be set. Because the first match wins, a
            // state carrying both NotProgrammed and MustBeHomed shows orange, not yellow-green.
            if ((testerState & TesterState.CommunicationErrorNoChannel) == TesterState.CommunicationErrorNoChannel)
            {
                color = Colors.Red;
            }
            else
            if ((testerState & TesterState.CommunicationErrorNoDataFromDsp) == TesterState.CommunicationErrorNoDataFromDsp)
            {
                color = Colors.Yellow;
            }
            else
            if ((testerState & TesterState.NotProgrammed) == TesterState.NotProgrammed)
            {
                color = Colors.Orange;
            }
            else
            if ((testerState & TesterState.Aborted) == TesterState.Aborted)
            {
                color = Colors.Orange;
            }
            else
            if ((testerState & TesterState.ConfigurationInvalid) == TesterState.ConfigurationInvalid)
            {
                color = Colors.Orange;
            }
            else
            if ((testerState & TesterState.OneOrMoreAxesNotReferenced) == TesterState.OneOrMoreAxesNotReferenced)
            {
                color = Colors.Orange;
            }
            else
            if ((testerState & TesterState.MustBeHomed) == TesterState.MustBeHomed)
            {
                color = Colors.YellowGreen;
            }

            // A new brush is built on each call from the chosen color.
            return new SolidColorBrush(color);
        }
    }
}
