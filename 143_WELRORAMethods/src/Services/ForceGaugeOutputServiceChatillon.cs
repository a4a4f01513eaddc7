/*
 * Runs a force gauge over a serial port with single-character commands: "Z" nulls it and "X"
 * requests one reading. Both operations run on a background task started through TaskServices.
 * Each task builds a port from the supplied settings, opens it, and closes it in a finally block.
 * Measuring repeats write, blocking ReadLine and parse until the token is cancelled. Each reply is
 * appended to the caller's list, and its formatted value is pushed to the optional monitor.
 * Cancelling closes the port, which ends a blocked read. The exception that follows is swallowed
 * only while cancellation is requested.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using WELRORA.Methods.Model;
using WELRORA.Methods.UIServices;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Methods.Services
{
	public class ForceGaugeOutputServiceChatillon : IForceGaugeOutputService
	{
		/// <summary>
		/// Each command is written as a bare character with no line terminator.
		/// </summary>
		private const string NullString = "Z";
		private const string MeasurementString = "X";
		public void PerformForceGaugeNulling(ISerialPortSettings serialportsettings)
		{
			TaskServices.RunTask(String.Empty, () =>
			{
				SerialPort port = new SerialPort();
				port.PortName = serialportsettings.ComPort;
				port.BaudRate = serialportsettings.BaudRate;
				port.DataBits = serialportsettings.DataBits;
				port.StopBits = serialportsettings.StopBits;
				port.Parity = serialportsettings.Parity;

				using (var serialPort = port)
				{
					serialPort.Open();

					try
					{
						if (serialPort.IsOpen)
						{
							serialPort.Write(NullString);
							// Waits 10 ms after the write, before the finally block closes the
							// port.
							Thread.Sleep(10);
						}
					}
					finally
					{
						serialPort.Close();
					}
				}
			});
		}

		public void PerformForceGaugeMeasurements(ISerialPortSettings serialportsettings, ForceGaugeMonitorService monitorforcegauge, CancellationToken cancelationtoken, List<ForceGaugeMeasurements> forcegaugemeasurements, EnUnitQuantity unit)
		{
			// Created on the calling thread and captured by the background task for formatting
			// every reading.
			FormatterForceToUserPreference formatterForce = new FormatterForceToUserPreference();
			TaskServices.RunTask(String.Empty, () =>
			{
				SerialPort port = new SerialPort();
				port.PortName = serialportsettings.ComPort;
				port.BaudRate = serialportsettings.BaudRate;
				port.DataBits = serialportsettings.DataBits;
				port.StopBits = serialportsettings.StopBits;
				port.Parity = serialportsettings.Parity;


				using (var serialPort = port)
				{
					serialPort.Open();

					try
					{
						// Closing the port on cancellation ends a pending read.
						using (cancelationtoken.Register(() => serialPort.Close()))
						if (serialPort.IsOpen)
						{
							DateTime measurementend = DateTime.Now;
							monitorforcegauge?.Measuring(true);
							// Cancellation is checked before both the write and the read, so a
							// cancel between the two steps skips the remaining step. Each
							// completed read adds exactly one entry.
							do
							{
								// request measurement value from device
								if (!cancelationtoken.IsCancellationRequested)
								{
									serialPort.Write(MeasurementString);
								}
								// The start time is taken after the request is written, so
								// Milliseconds covers waiting for and reading the reply.
								DateTime measurementstart = DateTime.Now;
								// receive measurement value from device
								if (!cancelationtoken.IsCancellationRequested)
								{
									// Blocks until a full line arrives or the port is closed on
									// cancellation.
									string buffer = serialPort.ReadLine();

									measurementend = DateTime.Now;

									ForceGaugeMeasurements measurements = new ForceGaugeMeasurements
									{
										Start = measurementstart,
										End = measurementend
									};
									measurements.SetMeasurement(buffer);

									forcegaugemeasurements.Add(measurements);
									// The display text is the newton value converted by the force
									// formatter in the preset culture, followed by the bracketed
									// preset unit.
									monitorforcegauge?.UpdateForceGaugeValues(String.Format("{0} {1}", formatterForce.Convert(measurements.MeasurementInNewton, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets));
								}
							} while (!cancelationtoken.IsCancellationRequested);
						}
					}
					catch (Exception) when (cancelationtoken.IsCancellationRequested)
					{
					}
					finally
					{
						// Runs after normal exit, after a swallowed cancellation, or with an
						// exception still propagating. The monitor then leaves measuring state.
						serialPort.Close();
						monitorforcegauge?.Measuring(false);
					}
				}
			});
		}
	}
}
