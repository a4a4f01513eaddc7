/*
 * WPF value converter that hands a bound double, the binding's string parameter, the culture and
 * the fixed factor constant to FormattingConverterHelper in both directions.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using WELRORA.UtilsManaged;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
	[ValueConversion(typeof(double), typeof(string))]
	public class FormattingConverterMeterToInternalUnit : IValueConverter
	{
		private const double factor = 100000000;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return Binding.DoNothing;

			// Unboxing cast: a value that is not a boxed double, such as a boxed int, throws
			// InvalidCastException, and a non-string parameter arrives as null.
			return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
		}
	}
}
