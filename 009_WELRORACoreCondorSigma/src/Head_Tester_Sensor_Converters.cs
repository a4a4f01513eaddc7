/*
 * WPF converters that turn tester state, measurement-unit objects, wafer-loader flags, joystick
 * flags and threshold values into tooltip text or brushes for status indicators. A text converter
 * and a brush converter for the same source share a base class, which supplies the state decision
 * and a ConvertBack that writes nothing back. The measurement-unit pair maps the bound object to a
 * MuState and indexes a color table with it, so the enum and the table must keep the same order.
 * Tester state is a flags value: the text lists every set flag on its own line, while the brush
 * takes the first match in a fixed priority.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Pairs a color with tooltip text for the lookup tables below; MUStateConverterText returns
	/// its strings from Resources directly rather than from Text.
	/// </summary>
	internal class ColorText
	{
		public Color Color;
		public string Text;
	}

	/// <summary>
	/// Chooses one of four brushes by comparing values[0] against three thresholds given in
	/// values[1] to values[3].
	/// </summary>
	public class ValueToBrushConverter : IMultiValueConverter
	{
		private Brush brushWhenLowerThanValue1;

		private Brush brushWhenGreaterThanValue1;

		private Brush brushWhenGreaterThanValue2;

		private Brush brushWhenGreaterThanValue3;

		public ValueToBrushConverter()
		{
			// Setup defaults

			brushWhenLowerThanValue1    = Brushes.LightGreen;
			brushWhenGreaterThanValue1  = Brushes.Yellow;
			brushWhenGreaterThanValue2  = Brushes.Orange;
			brushWhenGreaterThanValue3  = Brushes.Red;
		}

		/// <summary>
		/// With fewer than four bound values the target is left unchanged. Each value is unboxed as
		/// a double, so the sources must supply doubles.
		/// </summary>
		public object Convert(object[] values, System.Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
		{
            if (values == null)
            {
                return Binding.DoNothing;
            }

            if (values.Length < 4)
            {
                return Binding.DoNothing;
            }

            // Get the value and the reference values

            double value = (double)values[0];
            double ref1  = (double)values[1];
            double ref2  = (double)values[2];
            double ref3  = (double)values[3];

            // Now output the color matching the value

            if (value > ref3)
            {
                return brushWhenGreaterThanValue3;
            }
            else if (value > ref2)
            {
                return brushWhenGreaterThanValue2;
            }
            else if (value > ref1)
            {
                return brushWhenGreaterThanValue1;
            }
            else
            {
                return brushWhenLowerThanValue1;
            }
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}

	/// <summary>
	/// Shared ConvertBack for the tester converters, which returns DoNothing so the source is never
	/// written.
	/// </summary>
	internal class TesterStateConverter
	{
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}

	[ValueConversion(typeof(TesterState), typeof(string))]
	internal class TesterStateConverterText : TesterStateConverter, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return Binding.DoNothing;
			}

			var ts = (TesterState)value;
			// Ok is matched as an exact value. Otherwise each set flag appends its text, preceded
			// by a line break once text exists, so NotProgrammed | MustBeHomed gives two lines.
			if (ts == TesterState.Ok)
			{
				return Resources.Tester_ToolTip_Ok;
			}
			var tt = new StringBuilder();
			if ((ts & TesterState.CommunicationErrorNoChannel) == TesterState.CommunicationErrorNoChannel)
			{
				if (tt.Length > 0)
				{
					tt.AppendLine();
				}
				tt.Append(Resources.Tester_ToolTip_disconnected);
			}
			if ((ts & TesterState.NotProgrammed) == TesterState.NotProgrammed)
			{
				if (tt.Length > 0)
				{
					tt.AppendLine();
				}
				tt.Append(Resources.Tester_ToolTip_not_yet_programmed);
			}
			if ((ts & TesterState.Aborted) == TesterState.Aborted)
			{
				if (tt.Length > 0)
				{
					tt.AppendLine();
				}
				tt.Append(Resources.Tester_ToolTip_aborted);
			}
			if ((ts & TesterState.ConfigurationInvalid) == TesterState.ConfigurationInvalid)
			{
				if (tt.Length > 0)
				{
					tt.AppendLine();
				}
				tt.Append(Resources.Tester_ToolTip_configuration_invalid);
			}
			if ((ts & TesterState.OneOrMoreAxesNotReferenced) == TesterState.OneOrMoreAxesNotReferenced)
			{
				if (tt.Length > 0)
				{
					tt.AppendLine();
				}
				tt.Append(Resources.Tester_ToolTip_one_or_more_axes_not_referenced);
			}
			if ((ts & TesterState.MustBeHomed) == TesterState.MustBeHomed)
			{
				if (tt.Length > 0)
				{
					tt.AppendLine();
				}
				tt.Append(Resources.Tester_ToolTip_must_be_homed);
			}
			if ((ts & TesterState.CommunicationErrorNoDataFromDsp) == TesterState.CommunicationErrorNoDataFromDsp)
			{
				if (tt.Length > 0)
				{
					tt.AppendLine("");
				}
				// This message is a literal string, not a resource.
				tt.Append("Not receiving data from Sigma");
			}
			return tt.ToString();
		}
	}

	internal class TesterStateConverterBrush : TesterStateConverter, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Flags are checked in priority order and the first match decides the color: no
			// channel is red, no DSP data is yellow, the programming, abort, configuration and
			// reference flags are orange, and homing is yellow-green. With none of these flags set
			// the brush stays green, and Aborted | MustBeHomed gives orange.
			var ts = (TesterState)value;
			Color c = Colors.Green;
			if ((ts & TesterState.CommunicationErrorNoChannel) == TesterState.CommunicationErrorNoChannel)
			{
				c = Colors.Red;
			}
			else if ((ts & TesterState.CommunicationErrorNoDataFromDsp) == TesterState.CommunicationErrorNoDataFromDsp)
			{
				c = Colors.Yellow;
			}
			else if ((ts & TesterState.NotProgrammed) == TesterState.NotProgrammed)
			{
				c = Colors.Orange;
			}
			else if ((ts & TesterState.Aborted) == TesterState.Aborted)
			{
				c = Colors.Orange;
			}
			else if ((ts & TesterState.ConfigurationInvalid) == TesterState.ConfigurationInvalid)
			{
				c = Colors.Orange;
			}
			else if ((ts & TesterState.OneOrMoreAxesNotReferenced) == TesterState.OneOrMoreAxesNotReferenced)
			{
				c = Colors.Orange;
			}
			else if ((ts & TesterState.MustBeHomed) == TesterState.MustBeHomed)
			{
				c = Colors.YellowGreen;
			}
			return new SolidColorBrush(c);
		}
	}

	internal class MUStateConverter
	{
		/// <summary>
		/// Values run from 0 to 6, with First as an alias of Unknown, and match the seven
		/// colorTexts entries by position.
		/// </summary>
		protected enum MuState
		{
			First = Unknown,
			Unknown = 0,
			HeadNotMounted = 1,
			BootLoader = 2,
			MustBeHomed = 3,
			Ok = 4,
			NoSensors = 5,
			NoSensorSelected = 6
		}

		/// <summary>
		/// A null value means no head is mounted. A command parser that is not a measurement unit
		/// means boot loader, and any other object is Unknown. For a unit, needing homing outranks
		/// a missing sensor assembly or sensor. NoSensors is never produced here.
		/// </summary>
		protected static MuState Value2MuState(object value)
		{
			if (value == null)
			{
				return MuState.HeadNotMounted;
			}
			var mu = value as IMeasurementUnit;
			if (mu == null)
			{
				if (value is IMuCommandParser)
				{
					return MuState.BootLoader; // Head is in boot loader
				}
				return MuState.Unknown;
			}
			if (mu.MustBeHomed)
			{
				return MuState.MustBeHomed;
			}
			var sa = mu.ActiveSensorAssembly;
			if (sa == null || sa.Sensor == null)
			{
				return MuState.NoSensorSelected;
			}
			return MuState.Ok;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		/// <summary>
		/// Indexed by MuState minus First, so the entries must follow the enum order, from Unknown
		/// at 0 to NoSensorSelected at 6.
		/// </summary>
		protected static ColorText[] colorTexts = new ColorText[]
												  {
													  new ColorText {Color = Colors.Black, Text = Resources.Head_ToolTip_in_unknown_state},
													  new ColorText {Color = Colors.Red, Text = Resources.Head_ToolTip_not_mounted_or_just_not_detected},
													  new ColorText {Color = Colors.Brown, Text = Resources.Head_ToolTip_in_bootloader_mode},
													  new ColorText {Color = Colors.YellowGreen, Text = Resources.Head_ToolTip_must_be_homed},
													  new ColorText {Color = Colors.Green, Text = Resources.Head_ToolTip_Ok},
													  new ColorText {Color = Colors.Orange, Text = Resources.Head_ToolTip_has_no_sensors_available},
													  new ColorText {Color = Colors.Orange, Text = Resources.Head_ToolTip_has_no_sensor_selected}
												  };
	}

	internal class MUStateConverterText : MUStateConverter, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			switch (Value2MuState(value))
			{
				case MuState.Unknown:
					return Resources.Head_ToolTip_in_unknown_state;
				case MuState.HeadNotMounted:
					return Resources.Head_ToolTip_not_mounted_or_just_not_detected;
				case MuState.BootLoader:
					return Resources.Head_ToolTip_in_bootloader_mode;
				case MuState.MustBeHomed:
					return Resources.Head_ToolTip_must_be_homed;
				case MuState.Ok:
					return Resources.Head_ToolTip_Ok;
				case MuState.NoSensors:
					return Resources.Head_ToolTip_has_no_sensors_available;
				case MuState.NoSensorSelected:
					return Resources.Head_ToolTip_has_no_sensor_selected;
			}
			// Reached only for a state outside the listed cases.
			return Resources.Head_ToolTip_in_unknown_state;
		}
	}

	internal class MUStateConverterBrush : MUStateConverter, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			MuState ms = Value2MuState(value);
			// Subtracting First gives a zero-based index: MustBeHomed (3) minus Unknown (0)
			// selects YellowGreen.
			var color = colorTexts[ms - MuState.First].Color;

			return new SolidColorBrush(color);
		}
	}

	public class MultiWaferLoaderStateBaseConverter
	{
		/// <summary>
		/// values[0] is read only when it is a bool, so any other value leaves connected false.
		/// values[1] is cast directly; a boxed value of another type throws InvalidCastException,
		/// which is handled and leaves onlineRemote false.
		/// </summary>
		protected void GetBooleans(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture,
		out bool connected, out bool onlineRemote)
		{
			connected = false;
			onlineRemote = false;
			try
			{
				if (values[0] is bool)
				{
					connected = (bool) values[0];
				}
				onlineRemote = (bool) values[1];
			}
			catch (InvalidCastException ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// not used.
			return null;
		}
	}

	public class MultiWaferLoaderStateToColorConverter : MultiWaferLoaderStateBaseConverter, IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values == null)
			{
				return Binding.DoNothing;
			}

			GetBooleans(values, targetType, parameter, culture, out bool connected, out bool onlineRemote);

			// Online remote outranks the connection flag and gives dark orange; otherwise the
			// brush is light goldenrod when connected and light gray when not.
			if (onlineRemote)
			{
				return Brushes.DarkOrange;
			}
			return connected ? Brushes.LightGoldenrodYellow : Brushes.LightGray;
		}
	}

	public class MultiWaferLoaderStateToTextConverter : MultiWaferLoaderStateBaseConverter, IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values == null)
			{
				return Binding.DoNothing;
			}

			GetBooleans(values, targetType, parameter, culture, out bool connected, out bool onlineRemote);

			// Uses the same precedence as the color converter: remote first, then connected,
			// otherwise "Offline".
			return onlineRemote ? "Online Remote" : connected ? "Online local" : "Offline";
		}
	}

	internal class JoystickStateConverter
	{
		/// <summary>
		/// Returns true only for a boxed bool that is true; null, false and any other type count as
		/// disabled.
		/// </summary>
		protected static bool Value2MuState(object value)
		{
			if (value != null
				&& value.GetType() == typeof(bool))
			{
				if ((bool)value)
				{
					return true;
				}
			}
			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		/// <summary>
		/// Entry 0 holds the disabled pair and entry 1 the enabled pair.
		/// </summary>
		protected static ColorText[] colorTexts = new ColorText[]
												  {
													  new ColorText {Color = Colors.Orange, Text = Resources.Joysticks_ToolTip_disabled},
													  new ColorText {Color = Colors.Green, Text = Resources.Joysticks_ToolTip_enabled}
												  };
	}

	internal class JoystickStateConverterText : JoystickStateConverter, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (Value2MuState(value))
			{
				return Resources.Joysticks_ToolTip_enabled;
			}
			else
			{
				return Resources.Joysticks_ToolTip_disabled;
			}
		}
	}

	internal partial class JoystickStateConverterBrush : JoystickStateConverter, IValueConverter
	{
	}
}
