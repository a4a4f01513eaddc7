/*
 * Converts meter values to micron text for binding and back. Both directions hand the work to a
 * shared formatting helper, passing the string parameter, the culture and a fixed factor.
 */
using System;
using System.Windows.Data;
using WELRORA.UtilsManaged;


namespace WELRORA.TableMapSetupWizard.Helper
{
    [ValueConversion(typeof(double), typeof(String))]
	public class ConverterMetersToMicrons : IValueConverter
	{
		/// <summary>
		/// One meter holds 1e6 microns.
		/// </summary>
		private const double factor = 1e6;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            // Null is skipped before the double cast, which would otherwise throw.
            if (value == null)
                return Binding.DoNothing;

			return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
		}
	}
}
