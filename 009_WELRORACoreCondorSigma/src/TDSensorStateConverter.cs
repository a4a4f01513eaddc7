/*
 * Picks a status brush from four bound booleans, checked from values[3] down to values[0] so that
 * the highest-index true flag wins: dark red, red, dark orange, then yellow, and green when none
 * is set.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
	public class TDSensorStateConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (values == null)
				{
					return Binding.DoNothing;
				}

				// Each element is tested with is bool before unboxing, so null or any non-bool
				// value counts as false instead of throwing.
				if (values[3] is bool && (bool)values[3])
				{
					return Brushes.DarkRed;
				}
				if (values[2] is bool && (bool)values[2])
				{
					return Brushes.Red;
				}
				if (values[1] is bool && (bool)values[1])
				{
					return Brushes.DarkOrange;
				}
				if (values[0] is bool && (bool)values[0])
				{
					return Brushes.Yellow;
				}
				return Brushes.Green;
			}
			catch (InvalidCastException ex)
			{
				Utils.HandleException(ex, false);
				for (int Index = 0; Index < 3; Index++)
				{
					object value = values[Index];
					if (value != null)
					{
						Trace.WriteLine($"type of values[{Index}] = {value.GetType().FullName}");
					}
				}
				Trace.Flush();
			}

			// Black is returned only after the catch block has run.
			return Brushes.Black;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// not used.
			return null;
		}
	}
}
