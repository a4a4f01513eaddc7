/*
 * Defines an exception type used for UI error reporting, and a serializable holder of ADC settings
 * whose constructor supplies default channel, gain and offset values.
 */
using System;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    public class SensorInfoDataStructTooOldException : ExceptionForUI
    {
        public SensorInfoDataStructTooOldException(string msg)
            : base(msg)
        {
        }
    }

    [Serializable]
    public class AdcSettings
    {
        public AdcSettings()
        {
            AdcChannel = 1;
            GainFactorMultiplier = 11;
            GainFactorDivider = 5;
            OffsetDif = 1150976;
        }
        public byte AdcChannel { get; set; }
        public byte GainFactorMultiplier { get; set; }
        public byte GainFactorDivider { get; set; }
        public long OffsetDif { get; set; }

        /// <summary>
        /// Only the channel changes; gain and offset keep their current values. The int is
        /// truncated to a byte, so 257 becomes 1.
        /// </summary>
        public void SetDefaultBeforeCalibration(int adcChannel)
        {
            AdcChannel = (byte)adcChannel;
        }
    }
}
