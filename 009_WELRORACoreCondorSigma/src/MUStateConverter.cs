/*
 * Classifies a measurement-unit binding value into one of a fixed set of head states for display.
 * Derived converters map that state to a tooltip text, and colorTexts holds a color and text for
 * each state in the same order as the enum. Adding a state means adding an entry at the same
 * position to keep the two lists aligned.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// see 
    /// http://msdn.microsoft.com/library/system.windows.data.ivalueconverter.aspx and
    /// http://msdn.microsoft.com/library/system.windows.valueconversionattribute.aspx
    /// </summary>
    class MUStateConverter
    {
        /// <summary>
        /// Members count up from First with no gaps, giving 0 to 6 in the same order as the
        /// colorTexts entries below.
        /// </summary>
        protected enum MuState
        {
            First = 0,

            Unknown = First + 0,        // brush == black, must be the first item
            HeadNotMounted = First + 1, // brush == red
            BootLoader = First + 2,     // brush == brown
            MustBeHomed = First + 3,    // brush == green-yellow
            Ok = First + 4,             // brush == green
            NoSensors = First + 5,      // brush == orange
            NoSensorSelected = First + 6, // brush == orange

        }


        /// <summary>
        /// Checks run in a fixed order, and the first match wins. Null gives HeadNotMounted. A
        /// command parser that is not a measurement unit gives BootLoader, and any other foreign
        /// type gives Unknown. A unit that needs homing reports MustBeHomed even when it has no
        /// sensor selected.
        /// </summary>
        protected static MuState Value2MuState(object value)
        {
            if (value == null)
            {
                return MuState.HeadNotMounted;
            }

            // The pattern binds mu only when value is a measurement unit; every other path returns
            // inside this block, so mu is assigned below.
            if (!(value is IMeasurementUnit mu))
            {
                if (value is IMuCommandParser)
                {
                    return MuState.BootLoader;
                }

                return MuState.Unknown;
            }

            if (mu.MustBeHomed)
            {
                return MuState.MustBeHomed;
            }

            ISensorAssembly sa = mu.ActiveSensorAssembly;
            // Having no active assembly and having an assembly without a sensor both count as no
            // sensor selected.
            if ((sa == null) || (sa.Sensor == null))
            {
                return MuState.NoSensorSelected;
            }

            return MuState.Ok;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Leaves the source unchanged when the target is edited.
            return Binding.DoNothing;
        }

        /// <summary>
        /// One entry per MuState in enum order; both orange entries are kept so that positions
        /// still line up.
        /// </summary>
        protected static ColorText[] colorTexts = new ColorText[]
        {
            new ColorText { Color = System.Windows.Media.Colors.Black, Text = Resources.Head_ToolTip_in_unknown_state },
            new ColorText
            {
                Color = System.Windows.Media.Colors.Red, Text = Resources.Head_ToolTip_not_mounted_or_just_not_detected
            },
            new ColorText { Color = System.Windows.Media.Colors.Brown, Text = Resources.Head_ToolTip_in_bootloader_mode },
            new ColorText { Color = System.Windows.Media.Colors.YellowGreen, Text = Resources.Head_ToolTip_must_be_homed },
            new ColorText { Color = System.Windows.Media.Colors.Green, Text = Resources.Head_ToolTip_Ok },
            new ColorText { Color = System.Windows.Media.Colors.Orange, Text = Resources.Head_ToolTip_has_no_sensors_available },
            new ColorText { Color = System.Windows.Media.Colors.Orange, Text = Resources.Head_ToolTip_has_no_sensor_selected },
        };
    }
}
