/*
 * Drives an LED dimmer chip through an I²C service, with channels 0 and 1 each mapped to its own
 * brightness register. Create probes the address by writing a test byte to register 4 and reading
 * it back, and returns null when the byte does not come back. Initialize writes three
 * configuration bytes. After that, Dim turns a 0..1 factor into a byte and writes it to the
 * channel's register.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using uEye.Defines;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.xuEye
{
	public class DimmerWithPCA9633LedDriver : IDimmer
	{
		public DimmerWithPCA9633LedDriver(II2CService iI2CService, int addressDevice)
		{
			this.iI2CService = iI2CService;
			this.addressDevice = addressDevice;
		}

		public static DimmerWithPCA9633LedDriver Create(II2CService i2CService, int addressDevice)
		{
			if (DimmerWithPCA9633LedDriver.HasDevice(i2CService, addressDevice))
			{
				return new DimmerWithPCA9633LedDriver(i2CService, addressDevice);
			}
			return null;
		}

		private static bool HasDevice(II2CService i2CService, int addressDevice)
		{
			bool deviceFound = false;
			try
			{
				i2CService.Write(addressDevice, registerAddressCheckDimmability, new byte[] { 170 });
				// The device counts as found only if the read returns the same byte that was
				// written.
				deviceFound = i2CService.Read(addressDevice, registerAddressCheckDimmability)[0] == 170;
			}
			catch (StatusErrorException ex) when (ex.Status == Status.IoRequestFailed)
			{
				Utils.HandleExpectedException(ex, false, false);
			}
			catch (StatusErrorException ex)
			{
				Utils.HandleException(ex, false);
			}
			Trace.WriteLine(string.Format("{0}.HasDevice({1}) = {2} (I²C device not available)", typeof(DimmerWithPCA9633LedDriver).Name, addressDevice, deviceFound));
			return deviceFound;
		}

		public void Initialize()
		{
			Utils45.LogFunctionCall(this, "Initialize");
			this.iI2CService.Write(this.addressDevice, 0, new byte[1]);
			this.iI2CService.Write(this.addressDevice, 1, new byte[] { 20 });
			this.iI2CService.Write(this.addressDevice, 8, new byte[] { 170 });
		}

		private static int ChannelToRegisterAddress(int channel)
		{
			if (channel == 0)
			{
				return registerAddressDimmerDome;
			}
			// Any channel other than 0 or 1 throws ArgumentException.
			if (channel != 1)
			{
				throw new ArgumentException(string.Format("{0} = {1}", "channel", channel));
			}
			return registerAddressDimmerCoaxial;
		}

		public void Dim(int channel, double factor)
		{
			Utils45.LogFunctionCall(string.Format(CultureInfo.InvariantCulture, "{0}: {1}, {2}: {3:F3}", new object[] { "channel", channel, "factor", factor }), "Dim");
			// Example: factor 0.5 gives Math.Round(127.5) = 128; factor 1.2 gives 306, clamped to
			// 255; factor -0.1 gives -26, clamped to 0.
			int brightness = (int)Math.Round(factor * 255.0);
			brightness = Math.Max(0, brightness);
			brightness = Math.Min(brightness, byte.MaxValue);
			this.iI2CService.Write(this.addressDevice, DimmerWithPCA9633LedDriver.ChannelToRegisterAddress(channel), new byte[] { (byte)brightness });
		}

		private const int registerAddressDimmerDome = 2;

		private const int registerAddressDimmerCoaxial = 3;

		private const int registerAddressCheckDimmability = 4;

		private II2CService iI2CService;

		private int addressDevice;
	}
}
