using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.SharedClassesConverters
{    
    /// <summary>
    /// Multivalue convertor that needs multibinding for double and TestResultType in machine user preference culture and format,
    /// because series 1000 measurement type can hit different units:
    /// ULF
    /// LF
    /// SYNC_GAIN etc.    
    /// </summary>
    public class FormatterTestresultUserPreference : IMultiValueConverter
    {
        /// <summary>
        /// Remembered from the last successful Convert so ConvertBack formats with the same unit.
        /// If one instance serves several bindings, ConvertBack uses whichever type was converted
        /// last.
        /// </summary>
        TestResultType type;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null) return System.Windows.Data.Binding.DoNothing;
            
            // Requires exactly two values, a double then a TestResultType, by exact type. Anything
            // else, such as an int value, returns UnsetValue.
            if (values.Count() == 2 && values[0] != null && values[1] != null &&
                    values[0].GetType() == typeof(double) && 
                    values[1].GetType() == typeof(TestResultType))
            {            
                try
                {
                    type = (TestResultType)values[1];
                    // We must have correct unit, and correct value display.
                    UtilsUnitPresets.TestResultType2Strings(type, out var format, out var presetCulture, out var factor);
                    return UtilsManaged.FormattingConverterHelper.Convert((double)values[0], targetType, format, presetCulture, factor);
                }
                catch (Exception ex) { Utils.HandleException(ex, false); }
            }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {            
            object[] ret = new object[2];
            if (value != null && value.GetType() == typeof(string))
            {
                string tobecleed = (string)value;

                UtilsUnitPresets.TestResultType2Strings(type, out var format, out var presetCulture, out var factor);
                // We must have correct unit, and correct value display.
                ret[0] = UtilsManaged.FormattingConverterHelper.ConvertBack(tobecleed, targetTypes[0], format, presetCulture, factor);
                // Returns the remembered type so the second binding receives it unchanged.
                ret[1] = type;
                return ret;
            }
            // Non-string input returns null.
            return null; // default behaviour of convertback is same. 
        }
    }
}
