/*
 * Converts between an ENFiducialresults value and a bool for WPF bindings. A control bound with
 * one enum value as its parameter shows true when the bound result equals that parameter. When the
 * control is set back to true, that parameter value is written to the source.
 */
using System;
using System.Windows.Data;
using WELRORA.BridgeInterfaces;

namespace WELRORA.AutomationImpl
{
    [ValueConversion(typeof(ENFiducialresults), typeof(Boolean))]
    public class FiducialLocatorToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            // The type check is exact, so a value of any other type, including a plain integer,
            // makes the binding keep its current target value.
            if (value == null || value.GetType() != typeof(ENFiducialresults))
            {
                return Binding.DoNothing;
            }

            if (parameter == null || parameter.GetType() != typeof(ENFiducialresults))
            {
                return Binding.DoNothing;
            }

            ENFiducialresults val = (ENFiducialresults)value;
            ENFiducialresults para = (ENFiducialresults)parameter;
            if (val == para)
            {
                return true;
            }

            return false;
            

        }

        /// <summary>
        /// Only true writes back. False returns Binding.DoNothing, so a control turning off leaves
        /// the source unchanged instead of clearing it.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(Boolean))
            {
                return Binding.DoNothing;
            }

            if (parameter == null || parameter.GetType() != typeof(ENFiducialresults))
            {
                return Binding.DoNothing;
            }

            Boolean val = (Boolean)value;
            ENFiducialresults para = (ENFiducialresults)parameter;
            if (val == true)
            {
                return para;
            }
            return Binding.DoNothing;

        }
    }
}
