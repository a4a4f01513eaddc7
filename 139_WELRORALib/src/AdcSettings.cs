/*
 * ADC channel, gain factors and offset, read and written by SensorInfo within the head record;
 * calibration setup only reselects the channel.
 */
using System;

namespace WELRORA.Lib
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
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
        /// Set the parameters needed before starting the calibration process
        /// </summary>
        public void SetDefaultBeforeCalibration(int adcChannel)
        {
            // Truncates to the low eight bits in an unchecked context, so 257 becomes 1.
            AdcChannel = (byte)adcChannel;
        }
    }
}
