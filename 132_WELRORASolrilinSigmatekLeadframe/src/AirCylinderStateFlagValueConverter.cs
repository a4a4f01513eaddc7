using System;
using System.Globalization;
using System.Windows.Data;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	/// <summary>
	/// Maps one tAirCylinderState flag, given as ConverterParameter, to a bool for a check box.
	/// </summary>
	public class AirCylinderStateFlagValueConverter : IValueConverter
	{
		private tAirCylinderState target;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			tAirCylinderState testValue = (tAirCylinderState)parameter;
			// The last converted value is kept so ConvertBack can toggle the flag in it; one
			// instance shared by several bindings mixes their values.
			target = (tAirCylinderState)value;
			return (testValue & target) != 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Sets or clears the flag from value, e.g. state 0b0101 with parameter
			// 0b0100 and value false gives 0b0001.
			if ((bool)value)
				target |= ((tAirCylinderState)parameter);
			else
				target &= ~((tAirCylinderState)parameter);
			return target;
		}
	}
}
