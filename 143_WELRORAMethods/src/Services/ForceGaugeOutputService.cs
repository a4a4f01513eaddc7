/*
 * Talks to a force gauge over a serial port built from caller-supplied settings, with each
 * operation's port work wrapped in a delegate passed to TaskServices.RunTask. Nulling writes one
 * command and closes the port. Measuring repeats a cycle until the token is cancelled: write the
 * command, read one reply line, timestamp it, append it to the caller's list and push a formatted
 * force text to the optional monitor. Cancellation also closes the port, which ends a blocking
 * read.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;
using WELRORA.Protocol.Methods;
using WELRORA.MotionManager.ElementDriver.Methods;
using WELRORA.MotionManager.Protocol.Methods;
using WELRORA.MotionManager.PositionController.Service;
using WELRORA.MotionManager.ElementDriver.Service;
using WELRORA.CalibrationChecking.Services;
using WELRORA.SigmaInterfaces.GApi.Protocol.SigmaIF;
using WELRORA.Wpf.MVVM;
using WELRORA.Methods.Model;
using WELRORA.UtilsManaged;


namespace WELRORA.Methods.Services
{
    public class ForceGaugeOutputService
    {
        /// <summary>
        /// Nothing is read back; the gauge's reply, if any, is ignored.
        /// </summary>
        public void PerformForceGaugeNulling (ISerialPortSettings serialportsettings, string sendstring)
        {
            TaskServices.RunTask("", () => 
            {
                SerialPort port = new SerialPort();             
                port.PortName = serialportsettings.ComPort;
                port.BaudRate = serialportsettings.BaudRate;
                port.DataBits = serialportsettings.DataBits;
                port.StopBits = serialportsettings.StopBits;
                port.Parity = serialportsettings.Parity;

                // The using block disposes the port even when Open throws, so a busy or missing
                // COM port never stays held.
                using (port)
                {
                    port.Open();

                    try
                    {
                        if (port.IsOpen)
                        {
                            port.Write(sendstring);
                            // Gives the command 10 ms to leave the output buffer before the
                            // finally block closes the port.
                            Thread.Sleep(10);
                        }
                    }
                    finally
                    {
                        port.Close();
                    }
                }                
            });
        }

        /// <summary>
        /// The formatters are created once per call and shared by every loop iteration inside the
        /// delegate.
        /// </summary>
        public void PerformForceGaugeMeasurements(ISerialPortSettings serialportsettings, string sendstring, UIServices.ForceGaugeMonitorService monitorforcegauge, CancellationToken cancelationtoken, List<ForceGaugeMeasurements> forcegaugemeasurements)
        {
            FormatterForceToUserPreference formattertoforce = new FormatterForceToUserPreference();
            FormatterADCToUserPreference formattertoADC = new FormatterADCToUserPreference();

            TaskServices.RunTask("", () =>
            {
                SerialPort port = new SerialPort();
                port.PortName = serialportsettings.ComPort;
                port.BaudRate = serialportsettings.BaudRate;
                port.DataBits = serialportsettings.DataBits;
                port.StopBits = serialportsettings.StopBits;
                port.Parity = serialportsettings.Parity;

                // If the token is already cancelled, Register runs Close at once on the unopened
                // port; Open then proceeds, but both checks in the loop skip work and the do-while
                // exits after one pass.
                using (cancelationtoken.Register(() => port.Close()))
                using (port)
                {
                    port.Open();

                    try
                    {
                        if (port.IsOpen)
                        {
                            // Start is taken after the write and End after the reply, so each
                            // record spans roughly one gauge response.
                            DateTime endtime = DateTime.Now;
                            // With a null monitor every monitor call is skipped and only the list
                            // is filled.
                            monitorforcegauge?.Measuring(true);

                            do
                            {
                                DateTime starttime;
                                ForceGaugeMeasurements measurements;

                                // Cancellation is checked before the write and again before the
                                // read, so a cancel between them skips the read that would block.
                                if (!cancelationtoken.IsCancellationRequested)
                                {
                                    port.Write(sendstring);
                                }

                                starttime = DateTime.Now;

                                if (!(cancelationtoken.IsCancellationRequested))
                                {
                                    // ReadLine blocks until the port's NewLine arrives or
                                    // ReadTimeout expires; cancelling closes the port, which ends
                                    // a read still waiting on a silent gauge.
                                    string data = port.ReadLine();
                                    endtime = DateTime.Now;

                                    measurements = new ForceGaugeMeasurements()
                                    {
                                        Start = starttime,
                                        End = endtime,
                                        RawMeasurement = data
                                    };
                                    // The caller's list is appended from inside the delegate, one
                                    // entry per reply line in arrival order.
                                    forcegaugemeasurements.Add(measurements);

                                    // Produces the force in the user's unit and culture, followed
                                    // by that unit in brackets.
                                    string forcemeasurement = string.Format("{0} {1}", formattertoforce.Convert(measurements.MeasurementInNewton, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets);

                                    monitorforcegauge?.UpdateForceGaugeValues(forcemeasurement);
                                }


                            } while (!cancelationtoken.IsCancellationRequested);
                        }
                    }
                    finally
                    {
                        // Runs even when ReadLine throws after a timeout or a cancellation-driven
                        // close, so the monitor always leaves measuring mode.
                        port.Close();
                        monitorforcegauge?.Measuring(false);
                    }
                }
            });
        }
    }

}
