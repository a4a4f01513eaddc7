/*
 * Simulates GPIO outputs by storing the last value written to each pin, so reads return that
 * value.
 */
using System.Collections.Generic;
using WELRORA.NuGet.Gpio;

namespace WELRORA.Mock.CameraService.Services
{
    internal class MockGpioService : IMockGpioService
    {
        private Dictionary<int, bool> _pinValues;
        
        public void Initialize()
        {
            // Must run before SetOutput or GetOutput, which both use this dictionary.
            _pinValues = new Dictionary<int, bool>();
        }

        public void SetOutput(int pin, bool value)
        {
            _pinValues[pin] = value;
        }

        public bool GetOutput(int pin)
        {
            // A pin that was never set reads as false.
            return _pinValues.ContainsKey(pin) && _pinValues[pin];
        }
    }
}
