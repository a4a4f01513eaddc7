using System;
using WELRORA.NuGet.I2C;

namespace WELRORA.Lights.DimmableLightDriver.ServiceUI
{
    /// <summary>
    /// An LED driver on a camera's I2C bus that dims its channels by PWM.
    /// </summary>
    public interface II2CLedDriverServiceUi
    {
        void Initialize(int deviceAddress, II2CProtocolService i2CProtocolService);

        /// <summary>
        /// Sets a channel's brightness from 0 (off) to 1 (full); values outside are clamped.
        /// Returns whether the driver took it.
        /// </summary>
        bool SetBrightness(int channel, double brightnessFactor);
    }

    /// <summary>
    /// A PCA9633 LED driver: Initialize wakes the chip (register 0), sets its output mode
    /// (register 1) and puts every output under PWM control (register 8); channel 0 dims with
    /// register 2, channel 1 with register 3.
    /// </summary>
    public class I2CLedDriverServiceUi : II2CLedDriverServiceUi
    {
        private const int RegisterMode1 = 0;
        private const int RegisterMode2 = 1;
        private const int RegisterPwmChannel0 = 2;
        private const int RegisterLedOutput = 8;
        private const byte Mode2OutputsInvertedTotemPole = 20;
        private const byte LedOutputAllPwm = 170;

        private II2CProtocolService _i2C;
        private int _deviceAddress;

        public void Initialize(int deviceAddress, II2CProtocolService i2CProtocolService)
        {
            _deviceAddress = deviceAddress;
            _i2C = i2CProtocolService;
            _i2C.Write(_deviceAddress, RegisterMode1, new byte[] { 0 });
            _i2C.Write(_deviceAddress, RegisterMode2, new byte[] { Mode2OutputsInvertedTotemPole });
            _i2C.Write(_deviceAddress, RegisterLedOutput, new byte[] { LedOutputAllPwm });
        }

        public bool SetBrightness(int channel, double brightnessFactor)
        {
            if (channel < 0 || channel > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(channel), channel, "The driver has channels 0 and 1.");
            }

            // 0..1 maps to a PWM byte, e.g. 0.45 gives 115.
            int pwm = Math.Max(0, Math.Min(byte.MaxValue, (int)Math.Round(brightnessFactor * byte.MaxValue)));
            return _i2C.Write(_deviceAddress, RegisterPwmChannel0 + channel, new[] { (byte)pwm });
        }
    }
}
