/*
 * Turns the bound measurement-unit value into a tooltip string, using the shared classification
 * and then picking the matching resource text for each state.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.CoreCondorSigma
{
    class MUStateConverterText: MUStateConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, a null value is classified as HeadNotMounted and yields the not-mounted
            // text.
            MuState muState = Value2MuState(value);
            switch (muState)
            {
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
                // Covers Unknown and any state not listed above.
                default:
                    return Resources.Head_ToolTip_in_unknown_state;
            }
        }
    }
    
}
