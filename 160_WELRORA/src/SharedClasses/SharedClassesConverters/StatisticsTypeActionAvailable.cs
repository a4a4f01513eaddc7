using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses.SharedClassesConverters
{
	public class StatisticsTypeActionAvailable : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			//NOTE: if statistics parameter is Value (a single result, no statistics) then go with the typical color
			if(values != null && values.Count() == 2 && values[0].GetType() == typeof(ENActions) && values[1].GetType() == typeof(StatisticsType))
			{
				if ((StatisticsType)values[1] == StatisticsType.Value )
					return Brushes.Black;
				ENActions action = (ENActions)values[0];
				// Reject and ForceRemark are greyed out only when a statistics type other than
				// Value is set.
				if (action == ENActions.Reject || action == ENActions.ForceRemark)
					return Brushes.LightGray;
			}
			return Brushes.Black;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way converter; ConvertBack returns null.
			return null;
		}
	}
}
