using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts a force in newtons to the mass in kilograms that weighs it (force / g); the mass
    /// converters then take it to the user's mass unit.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class CalculateFromForcetoMassToUserPreference : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return null; }

            if (value is double)
            {
                return (double)value / SiUnitsBase.GravitationalConstant;
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                return (double)value * SiUnitsBase.GravitationalConstant;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
