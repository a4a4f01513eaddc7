/*
 * Maps a force reading, passed in as a boxed double, to one of four fixed brushes for a one-way
 * WPF binding. The brush depends on where the value sits in the range 0 to maxForceCount. Values
 * near either end of the range get red, and only a narrow band around the middle gets green.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WELRORA.CoreCondorSigma
{
	[ValueConversion(typeof(double), typeof(Brush))]
	public class FormatterForceToBrush : IValueConverter
	{
		const double maxForceCount = 8388607;

		readonly Brush brushSafe = new SolidColorBrush(Colors.LightGreen);
		readonly Brush brushCollisionDetect = new SolidColorBrush(Colors.Yellow);
		readonly Brush brushToolProtect = new SolidColorBrush(Colors.Orange);
		readonly Brush brushSensorOverload = new SolidColorBrush(Colors.Red);

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is null)
			{
				return Binding.DoNothing;
			}

			double forceToTest = (double)value;

			// The bands are tested from the outside inward, and the first match wins. At or below
			// 5% or at or above 95% of maxForceCount gives red. Then 10% or 90% gives orange, and
			// 45% or 55% gives yellow. Only values strictly between 45% and 55% reach green.
			if (forceToTest <= 0.05 * maxForceCount || forceToTest >= 0.95 * maxForceCount)
			{
				return brushSensorOverload;
			}

			if (forceToTest <= 0.10 * maxForceCount || forceToTest >= 0.90 * maxForceCount)
			{
				return brushToolProtect;
			}

			if (forceToTest <= 0.45 * maxForceCount || forceToTest >= 0.55 * maxForceCount)
			{
				return brushCollisionDetect;
			}
			else
			{
				return brushSafe;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back is not supported, so this always returns null.
			return null;
		}
	}
}
