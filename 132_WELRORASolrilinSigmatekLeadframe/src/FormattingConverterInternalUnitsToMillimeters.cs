using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.UtilsManaged;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Converts a value of an integer in 100 um to a formatted mm string.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class FormattingConverterInternalUnitsToMillimeters : IValueConverter
    {
        /// <summary>
        /// The conversion factor to convert from the bound property to the displayed property
        /// </summary>
        /// <remarks>
        /// Set to 0.1, since value is one in 100 um and needs to be in mm
        /// </remarks>
        private const double factor = 0.1;

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DoNothing leaves the target unchanged instead of showing an empty or zero value
            // while the source is still unset.
            if (value == null)
            {
                return System.Windows.Data.Binding.DoNothing;
            }

            // The unboxing cast requires a boxed int and throws for any other type. With a factor
            // of 0.1, 125 is shown as 12.5 mm.
            return FormattingConverterHelper.Convert((int)value, targetType, parameter as string, culture, FormattingConverterInternalUnitsToMillimeters.factor);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => (int)System.Math.Round(FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, FormattingConverterInternalUnitsToMillimeters.factor));
    }
}
