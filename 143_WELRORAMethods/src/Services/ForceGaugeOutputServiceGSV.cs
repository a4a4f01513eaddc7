/*
 * Runs a force gauge through native functions in MEGSV.dll and uses only the COM port number from
 * the settings. Activate turns the port name into a channel number, activates that channel, and
 * runs the given action only when activation succeeds. Nulling calls GSVsetZero on a background
 * task. Measuring polls GSVread until the token is cancelled. Each new value is scaled by the
 * device norm value and the selected unit, added to the caller's list, and shown on the optional
 * monitor. The finally block clears the measuring state and releases the channel.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using WELRORA.Methods.Model;
using WELRORA.Methods.UIServices;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Methods.Services
{
	public class ForceGaugeOutputServiceGSV : IForceGaugeOutputService
	{
		[DllImport("MEGSV.dll")]
		static extern int GSVactivate(int no, long buffersize);

		[DllImport("MEGSV.dll")]
		static extern void GSVrelease(int no);

		[DllImport("MEGSV.dll")]
		static extern int GSVsetZero(int no);

		[DllImport("MEGSV.dll")]
		static extern double GSVDispGetNorm(int no);

		[DllImport("MEGSV.dll")]
		static extern int GSVread(int no, ref double ad);

		private bool Activate(string comPort, Action<int> continueWith)
		{
			int port;
			// Example: "COM3" becomes 3. A name that leaves no integer once "COM" is removed makes
			// Activate return false, and nothing is sent.
			if (!Int32.TryParse(comPort.Replace("COM", ""), out port))
			{
				return false;
			}
			// A failed activation returns false and continueWith does not run.
			if (GSVactivate(port, 1) < 0)
			{
				return false;
			}
			continueWith(port);
			return true;
		}

		public void PerformForceGaugeNulling(ISerialPortSettings serialportsettings)
		{
			TaskServices.RunTask(String.Empty, () =>
			{
				this.Activate(serialportsettings.ComPort, (comPort) =>
				{
					GSVsetZero(comPort);
				});
			});
		}

		public void PerformForceGaugeMeasurements(ISerialPortSettings serialportsettings, ForceGaugeMonitorService monitorforcegauge, CancellationToken cancelationtoken, List<ForceGaugeMeasurements> forcegaugemeasurements, EnUnitQuantity unit)
		{
			FormatterForceToUserPreference formatterForce = new FormatterForceToUserPreference();
			TaskServices.RunTask(String.Empty, () =>
			{
				this.Activate(serialportsettings.ComPort, (comPort) =>
				{
					try
					{
						// Read once before the loop and applied to every sample of this session.
						double GSVcalibration = GSVDispGetNorm(comPort);

						DateTime measurementend = DateTime.Now;
						monitorforcegauge?.Measuring(true);

						do
						{
							double readValue = 0;
							if(GSVread(comPort, ref readValue) == 1) // Returns 1 if there is a new value available from GSV.
							{
								// Start and end are taken back to back after the read, so
								// Milliseconds is close to zero for these entries.
								DateTime measurementstart = DateTime.Now;

								// receive measurement value from device
								measurementend = DateTime.Now;


								double unitFactor;
								// Only kN and kgf are accepted. Any other unit throws on the first
								// new sample, and the finally block still releases the channel.
								switch(unit)
								{
									case EnUnitQuantity.KiloNewton:
										unitFactor = 0.001;
										break;
									case EnUnitQuantity.KilogramForce:
										unitFactor = 1.0 / SiUnitsBase.NewtonPerKilogramForce;
										break;
									default:
										throw new ArgumentException("Unit must be kN or kgf");
								}

								// Example: readValue 0.5 with norm 2 in kN gives 0.5 * 2 / 0.001 =
								// 1000 N. In kgf the product is divided by
								// 1/NewtonPerKilogramForce, which multiplies it by that constant.
								double measurementNewton = readValue * GSVcalibration / unitFactor; // Take the unit used for performing the calibration into account.
								ForceGaugeMeasurements measurements = new ForceGaugeMeasurements
								{
									Start = measurementstart,
									End = measurementend,
									MeasurementInNewton = measurementNewton
								};

								forcegaugemeasurements.Add(measurements);
								monitorforcegauge?.UpdateForceGaugeValues(String.Format("{0} {1}", formatterForce.Convert(measurements.MeasurementInNewton, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets));
							}
						} while (!cancelationtoken.IsCancellationRequested);
					}
					finally
					{
						monitorforcegauge?.Measuring(false);
						GSVrelease(comPort);
					}
				});
			});
		}
	}
}
