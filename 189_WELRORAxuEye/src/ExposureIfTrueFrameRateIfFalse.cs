/*
 * A WPF converter that turns a bool into a label: false gives "Framerate", and true, null or any
 * non-bool gives "Exposure". ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WELRORA.xuEye
{
	public class ExposureIfTrueFrameRateIfFalse : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || !(value.GetType() == typeof(bool)))
			{
				return "Exposure";
			}
			if (!(bool)value)
			{
				return "Framerate";
			}
			return "Exposure";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
