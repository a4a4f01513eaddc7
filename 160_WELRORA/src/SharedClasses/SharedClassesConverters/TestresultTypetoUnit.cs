/*
 * Converts a TestResultType binding value into its preset unit text through UtilsUnitPresets;
 * conversion back is not supported.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.SharedClassesConverters
{
	[ValueConversion(typeof(object), typeof(string))]
	public class TestresultTypetoUnit : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			// A null value leaves the target unchanged instead of clearing it.
			if (value == null)
			{
				return Binding.DoNothing;
			}
			// Requires an exact TestResultType; any other type, or a lookup that throws, ends at
			// UnsetValue so the binding falls back to its default.
			if (value.GetType() == typeof(TestResultType))
			{
				try
				{
					return UtilsUnitPresets.TestResultType2PresetUnit((TestResultType)value);
				}
				catch (InvalidEnumArgumentException e)
				{
					Utils.HandleExpectedException(e, false);
				}
				catch (Exception e)
				{
					Utils.HandleException(e);
				}
			}
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
