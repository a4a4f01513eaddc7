/*
 * Two one-way WPF binding converters turn a raw integer tool-protection limit into display text
 * and a brush. Both test the same four raw values, so OFF shows red, MAX orange and MIN blue. One
 * further value shows as its number in yellow, and any other value shows as its number in green.
 */
namespace WELRORA.CondorDevices
{
	using System;
	using System.Windows.Data;
	using System.Globalization;
	using System.Windows.Media;

	[ValueConversion(typeof(int), typeof(string))]
	public class RawToolProtectionLimitConverterToText : IValueConverter
	{
		public object Convert(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			// The bound value must be a boxed int; null or any other type makes this cast throw.
			var toolLimit = (int)value;

			if (toolLimit == 32767)
				return toolLimit.ToString(culture);
			if (toolLimit == 65280)
				return "OFF";
			if (toolLimit == 32512)
				return "MAX";
			if (toolLimit == 1023)
				return "MIN";

			return toolLimit.ToString(culture);
		}
		public object ConvertBack(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			// Returning null means the converter supports only source-to-target binding.
			return null;
		}
	}
	[ValueConversion(typeof(int), typeof(Brush))]
	public class RawToolProtectionLimitConverterToColor : IValueConverter
	{
		public object Convert(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			var toolLimit = (int)value;

			if (toolLimit == 32767)
				return new SolidColorBrush(Colors.Yellow);
			if (toolLimit == 65280)
				return new SolidColorBrush(Colors.Red);
			if (toolLimit == 32512)
				return new SolidColorBrush(Colors.Orange);
			if (toolLimit == 1023)
				return new SolidColorBrush(Colors.Blue);

			return new SolidColorBrush(Colors.Green);
		}
		public object ConvertBack(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
