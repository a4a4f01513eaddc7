/*
 * Colors an SPC measurement result by checking it against SPC warning limits held in a static
 * field that every converter instance shares. SetSPCWarnings must be called with the current
 * method before binding. Until then, and for calibration methods, every result maps to a
 * transparent brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.ViewModels.Converters
{
    [ValueConversion(typeof(ISPCMeasurementResult), typeof(SolidColorBrush))]
    public class ISPCMeasurementResultToBackGroundColor : IValueConverter
    {
        static private SPCWarnings _warnings;

        public static void SetSPCWarnings(IMethod method)
        {
            if (method is IMethodCalibration)
            {
                _warnings = null;
                return;
            }

            // Methods that are not calibration methods are cast to IBasicMethod to read their
            // warning settings.
            _warnings = ((IBasicMethod)method).SPCWarnings;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ISPCMeasurementResult result && _warnings != null)
            {
                // ResultNr is cast directly to the TestResultType enum, so its numbers must match
                // that enum's values.
                TestResultType measurementResultType = (TestResultType) result.ResultNr;
                // Fail is checked before warning, so a value that meets both gets the fail brush,
                // which is parsed from a fixed hex string on each call.
                if (_warnings.CheckIfValueIsFail(result.Result, result.Correlation, measurementResultType, StatisticsType.Value))
                {
                    return new BrushConverter().ConvertFrom("#FFBD2A33") as SolidColorBrush;
                }
                else if (_warnings.CheckIfValueIsWarning(result.Result, result.Correlation, measurementResultType, StatisticsType.Value))
                {
                    return System.Windows.Media.Brushes.Orange;
                }
            }
            return System.Windows.Media.Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing leaves the source unchanged when the target value changes.
            return Binding.DoNothing;
        }
    }
}
