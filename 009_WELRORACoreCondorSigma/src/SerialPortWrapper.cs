/*
 * Wraps a System.IO.Ports.SerialPort for a device the messages call the Sigma. The constructor
 * checks that the system lists the port, opens it with 500 ms timeouts and hooks the port's
 * receive event. WriteFile sends one message of at most maxSizeMessage bytes and retries on write
 * timeouts. After repeated failures it sets a flag that makes every later write return without
 * sending. Incoming bytes are read on the serial event thread and forwarded unchanged as
 * DataReceived events, and Dispose closes the port, restoring base-stream finalization if the
 * close has not finished shortly after.
 */
#region -- Using statements --

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using DataReceivedEventArgs = WELRORA.UtilsManaged.DataReceivedEventArgs;

#endregion

namespace WELRORA.CoreCondorSigma
{
    internal class SerialPortWrapper : IReadFileWriteFileAsync, IDataSender, IDisposable
    {
        /// <summary>
        /// Runs once before the type is first used, and only traces the port names the system
        /// reports.
        /// </summary>
        static SerialPortWrapper()
        {
            var builder = new StringBuilder();
            builder.Append("The system reports the following COMPorts: ");
            int count = 0;
            foreach (string portName in SerialPort.GetPortNames())
            {
                // count++ != 0 is false only for the first name, so separators fall between names
                // and none comes first.
                if (count++ != 0)
                    builder.Append(", ");
                builder.Append(portName);
            }
            Trace.WriteLine(builder.ToString());
        }

        public SerialPortWrapper(string port, int maxSizeMessage, int? readBufferSize = null)
        {
            // Checked before creating the SerialPort, so a missing port gets its own message
            // rather than the IOException message below.
            if (!Exists(port))
                throw new SerialPortException(string.Format("Tester not connected or misconfigured (Usb cable not connected, port '{0}' not found)", port));

            this.maxSizeMessage = maxSizeMessage;
            serialPort = new SerialPort
            {
                PortName = port,
                ReadTimeout = 500,
                WriteTimeout = 500
            };
            // When null, the SerialPort keeps its default read buffer size.
            if (readBufferSize != null)
                serialPort.ReadBufferSize = readBufferSize.Value;

            // Subscribed before Open, so the handler is in place when the first bytes arrive.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);
            try
            {
                serialPort.Open();
                // Finalization of the base stream is turned off here; Dispose turns it back on
                // only when the port is still open after Close was started.
                GC.SuppressFinalize(serialPort.BaseStream);
            }
            catch (System.IO.IOException exc)
            {
                throw new SerialPortException(string.Format("Maybe another (instance of this) application has already opened serial port {0}. If everything else fails, reboot.", port), exc);
            }
        }

        internal SerialPort serialPort;
        private readonly int maxSizeMessage;

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        /// <summary>
        /// Set on the third timeout of a single write; once true, WriteFile returns without sending
        /// for the life of this object.
        /// </summary>
        bool seriousCommunicationProblems;

        public void WriteFile(byte[] bytes)
        {
            if (!serialPort.IsOpen)  // is never open in simulation
                return;
            if (seriousCommunicationProblems)
                return;
            // Oversized messages are rejected before any write attempt.
            if (bytes.Length > maxSizeMessage)
                throw new SerialPortException(string.Format("Trying to send {0} bytes to the Sigma. The max nr of bytes in this channel is {1}", bytes.Length, maxSizeMessage));

            // Counts timeouts: the first and second sleep 0.5 s and retry, the third makes count 3
            // > 2 and throws, so a fully failing send takes about 3 × 500 ms timeouts plus 1 s of
            // sleep. Exceptions other than TimeoutException propagate unchanged.
            int count = 0;
            while (true)
            {
                try
                {
                    serialPort.Write(bytes, 0, bytes.Length);
                    break;
                }
                catch (TimeoutException exc)
                {
                    if (++count > 2)
                    {
                        seriousCommunicationProblems = true;
                        throw new CoreCondorSigmaException("Serious communication problem with Sigma. Please reset the Sigma and restart this application.", ApplicationErrors.SerialCommunicationProblem, exc);
                    }
                    float waitTimeSeconds = 0.5f;
                    Thread.Sleep(TimeSpan.FromSeconds(waitTimeSeconds));
                    Utils.HandleExpectedException(new CoreCondorSigmaException("Hickup in communication to Sigma, retrying", ApplicationErrors.SerialCommunicationProblem, exc));
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Try again after {0} [s]", waitTimeSeconds));
                }
            }
        }

        static bool Exists(string port)
        {
            // Case-insensitive, so "com3" matches a listed "COM3".
            var ordinal_ic = StringComparer.OrdinalIgnoreCase;
            string[] portNames = SerialPort.GetPortNames(); // Gets an array of serial port names for the current computer.
            foreach (string portName in portNames)
                if (ordinal_ic.Equals(port, portName))
                    return true;
            return false;
        }

        /// <summary>
        /// Builds one comma-separated line of the given port's buffer sizes and timeouts.
        /// </summary>
        private static string PropertiesToString(SerialPort serialPort)
        {
            var builder = new StringBuilder();
            builder.AppendFormat("ReadBufferSize = {0}, ", serialPort.ReadBufferSize);
            builder.AppendFormat("WriteBufferSize = {0}, ", serialPort.WriteBufferSize);
            builder.AppendFormat("WriteTimeout = {0}, ", serialPort.WriteTimeout);
            builder.AppendFormat("ReadTimeout = {0}", serialPort.ReadTimeout);
            return builder.ToString();
        }

        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // events run on a separate thread, not i.e. Dispatcher
            var serialPort = (SerialPort)sender;
            // Only SerialData.Chars is handled; other event types fall through the switch and are
            // ignored.
            switch (e.EventType)
            {
                case SerialData.Chars:
                    {
                        try
                        {
                            //Any number of bytes can have arrived

                            int bytesCount = serialPort.BytesToRead; // there may be thread synchronization problems here.
                            if (bytesCount > 0)
                            {
                                var buffer = new byte[bytesCount];
                                // Read may return fewer bytes than BytesToRead reported, so the
                                // buffer is trimmed: 10 reported and 7 read gives a 7-byte array.
                                int readCount = serialPort.Read(buffer, 0, bytesCount);
                                if (readCount < bytesCount)
                                    Array.Resize(ref buffer, readCount);

                                // Subscribers are invoked on this serial event thread, with the
                                // bytes in arrival order for this read.
                                if (DataReceived != null)
                                    DataReceived(this, new DataReceivedEventArgs(buffer));
                            }
                        }
                        catch (InvalidOperationException exc)  // occurred when quit application while it is connected to Sigma(in sigma mode)
                        {
                            Utils.HandleExpectedException(exc);
                        }
                        catch (Exception exc)
                        {
                            // Unexpected exceptions go to Utils.HandleException instead of
                            // propagating out of the event handler.
                            Utils.HandleException(exc);
                        }
                    }

                    break;
            }
        }

        #region Handle disposing

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (_disposed)
                return;

            // With disposing false nothing is closed; only the flag below is set.
            if (disposing)
            {
                // Free any other managed objects here.
                try
                {
                    if (serialPort.IsOpen)
                    {
                        // Close is handed to TaskServices.RunTask, and after a 100 ms wait IsOpen
                        // is checked again to see whether it finished.
                        TaskServices.RunTask("SerialPortWrapper.Dispose, close serial port", () =>
                        {
                            serialPort.Close();
                            Trace.WriteLine(Utils.Timestamp + " Close serial port succeeded");
                            // use SuppressFinalize from the constructor and ReRegisterForFinalize when Close() throws an exception.
                        });
                        Thread.Sleep(100);
                        if (serialPort.IsOpen)
                        {
                            Trace.WriteLine(Utils.Timestamp + " Close serial port not succeeded, reregister for finalize");
                            // Still open, so finalization of the base stream, suppressed in the
                            // constructor, is restored so it can still be finalized later.
                            GC.ReRegisterForFinalize(serialPort.BaseStream);
                        }
                    }
                }
                catch (System.IO.IOException exc)
                {
                    Utils.HandleExpectedException(exc);
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            }

            // Set even when the close failed or was still pending, so later Dispose calls never
            // retry it.
            _disposed = true;
        }

        private bool _disposed;

        #endregion

    }
}
