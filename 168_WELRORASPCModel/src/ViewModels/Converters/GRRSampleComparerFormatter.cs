/*
 * Multi-value converter that formats a double with a unit suffix and picks the unit from the
 * second bound value. Force gauge calibration methods get percentage formatting, and any other
 * second value gets force formatting.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.ViewModels.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class GRRSampleComparerFormatter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                if (values[0] is double rawvalue)
                {
                    // Only this type check selects percentage, so a null or unrelated second value
                    // still falls through to force formatting.
                    if (values[1] is IMethodForceGaugeCalibration)
                    {
                        FormatterPercentageToUserPreference formatter = new FormatterPercentageToUserPreference();
                        // The result is the formatted number, a space, then the preset's unit in
                        // brackets; a new formatter is created on every call.
                        return string.Format("{0} {1}", formatter.Convert(rawvalue, typeof(string), null, UnitPercentagePreset.Culture), UnitPercentagePreset.UnitInBrackets);
                    }
                    FormatterForceToUserPreference formatter2 = new FormatterForceToUserPreference();
                    return string.Format("{0} {1}", formatter2.Convert(rawvalue, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets);
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
