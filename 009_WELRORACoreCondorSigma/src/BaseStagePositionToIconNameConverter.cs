/*
 * Turns a bound StagePosition into a relative icon path under a "Resources" folder, with
 * subclasses supplying only the file name; a null value or any other type leaves the binding
 * target unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
	[ValueConversion(typeof(StagePosition), typeof(string))]
	public abstract class BaseStagePositionToIconNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return Binding.DoNothing;
			}

			if (!(value is StagePosition))
			{
				return Binding.DoNothing;
			}

			var stagePosition = (StagePosition) value;

			var iconName = StagePositionToIconName(stagePosition);
			// The returned path uses the platform separator, e.g. "tool.png" becomes
			// "Resources\tool.png" on Windows.
			return Path.Combine("Resources", iconName);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		public abstract string StagePositionToIconName(StagePosition stagePosition);
	}
}
