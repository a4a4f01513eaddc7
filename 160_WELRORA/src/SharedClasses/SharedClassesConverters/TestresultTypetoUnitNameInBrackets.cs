/*
 * Converts a TestResultType into its preset unit label in square brackets, such as "[ADC]" for a
 * dimensionless type. A null input yields Binding.DoNothing, while other input types or a failed
 * lookup yield DependencyProperty.UnsetValue.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.SharedClassesConverters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class TestresultTypetoUnitNameInBrackets : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return System.Windows.Data.Binding.DoNothing; }


            if (value.GetType() == typeof(TestResultType))
            {
                // An InvalidEnumArgumentException is reported as expected and other exceptions as
                // errors; both then fall through to UnsetValue.
                try
                {
                    string bracketeddefaultfailunit = "[" + UtilsUnitPresets.TestResultType2PresetUnit((TestResultType)value) + "]";
                    return bracketeddefaultfailunit;
                }
                catch(InvalidEnumArgumentException ex) { Utils.HandleExpectedException(ex, false, false); }
                catch (Exception ex) { Utils.HandleException(ex, false); }
            }

            return DependencyProperty.UnsetValue;
        }       

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Editing is not supported, so the binding never writes a value back.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
