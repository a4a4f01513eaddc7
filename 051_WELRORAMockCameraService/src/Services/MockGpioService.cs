using System.Collections.Generic;
using WELRORA.NuGet.Gpio;

namespace WELRORA.Mock.CameraService.Services
{
	/// <include file="../Common/DocsCommon.xml" path='docs/interfaces/inst[@name="IGpioHandler"]/doc/*' />
	internal class MockGpioService : IMockGpioService
	{
		/// <summary>
		/// List of pins and its values.
		/// </summary>
		private Dictionary<int, bool> _pinValues;

		/// <inheritdoc cref="IGpioHandler.Initialize" />
		public void Initialize()
		{
			// Must run before SetOutput or GetOutput. Calling it again clears all pins.
			_pinValues = new Dictionary<int, bool>();
		}

		/// <inheritdoc cref="IGpioHandler.SetOutput(int, bool)" />
		public void SetOutput(int pin, bool value)
		{
			_pinValues[pin] = value;
		}

		/// <inheritdoc cref="IGpioHandler.GetOutput(int)" />
		public bool GetOutput(int pin)
		{
			// A pin that was never set reads as false.
			return _pinValues.ContainsKey(pin) && _pinValues[pin];
		}
	}
}
