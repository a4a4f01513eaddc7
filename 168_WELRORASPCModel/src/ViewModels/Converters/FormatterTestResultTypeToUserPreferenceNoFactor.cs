/*
 * Multi-value converter that formats a double as a test result using the user's unit preferences
 * for a given TestResultType. It expects exactly two values: the raw value first, then the result
 * type.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.ViewModels.Converters
{
    [ValueConversion(typeof(string), typeof(object[]))]
    public class FormatterTestResultTypeToUserPreferenceNoFactor : IMultiValueConverter
    {
        private void SetFormatterForResultType(TestResultType type)
        {
            TestResultUnitSettings.SetUserUnitforTestResult(type);
            formatter = new FormatterNoFactorCurrentTestresultUserPreference();
        }

        private IValueConverter formatter;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                if (values[0] is double rawValue)
                {
                    if (values[1] is TestResultType type)
                    {
                        // The shared current result type is switched and the formatter rebuilt
                        // only on the first call or when the requested type differs from the one
                        // currently set.
                        if (TestResultUnitSettings.GetCurrentTestresultType() != type || formatter == null)
                        {
                            SetFormatterForResultType(type);
                        }
                        // The binding's culture is ignored, and the preset's culture is used
                        // instead.
                        return formatter.Convert(rawValue, typeof(string), null, UnitCurrentTestResultPreset.Culture);
                    }
                }
            }
            // Any other input, such as three values or a first value that is not a double, yields
            // null.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
