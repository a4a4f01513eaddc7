/*
 * Wraps a System.IO.Ports serial port as a communicator that hands incoming bytes over through the
 * ReceiverRequest of its base class. Initialize opens the port and subscribes to DataReceived. The
 * handler, which SerialPort raises on a secondary thread, reads the buffered bytes, logs them as
 * hex, stores them on ReceiverRequest and then sets Online from whether the port is still open.
 * Send writes bytes straight to the port, and Dispose detaches the handler before releasing the
 * port.
 */
using System;
using System.IO.Ports;
using System.Threading;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.Serial
{
    public class SerialCommunicationService : CommunicatorServiceBase, ICommunicator, IDisposable
    {
        private string _portName;
        private SerialPort _serialPort;
        private bool _disposed;

        public SerialCommunicationService(string port, IMainLoggerInterceptor log)
        {
            _portName = port;
            _log = log;
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            // Only the name and 500 ms read and write timeouts are set, so baud rate, parity and
            // the other settings keep SerialPort's defaults.
            _serialPort =
                new SerialPort()
                {
                    PortName = _portName,
                    ReadTimeout = 500,
                    WriteTimeout = 500
                };
            // If Open throws, for example because the port is missing or in use, Online stays
            // unchanged and no handler is attached.
            _serialPort.Open();
            Online = true;
            _serialPort.DataReceived += SerialPort_DataReceived;
        }

        public void RegisterReceiver(IReceiver receiver)
        {
        }

        public void Send(byte[] bytes)
        {
            // BitConverter.ToString logs the payload as dash-separated hex; for example {0x01,
            // 0xFF} becomes "01-FF".
            LogSend(BitConverter.ToString(bytes), this.GetType(), "Send");
            // Before Initialize the port is null, and the write is skipped without an error.
            _serialPort?.Write(bytes, 0, bytes.Length);
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var sp =(SerialPort)sender;

            // Eof events carry nothing to read here, so only Chars events are handled.
            if (e.EventType != SerialData.Chars)
                return;

            try
            {
                // BytesToRead is taken once, so bytes that arrive during the Read are left for a
                // later event.
                var numBytesRead = sp.BytesToRead;

                if (numBytesRead > 0)
                {
                    var bytes = new byte[numBytesRead];
                    sp.Read(bytes, 0, numBytesRead);

                    LogReceive(BitConverter.ToString(bytes), this.GetType(), "SerialPort_DataReceived");

                    // Each message gets a default token, which is never cancelled.
                    ReceiverRequest.CancellationToken = new CancellationToken();
                    ReceiverRequest.ReceivedMessage = bytes;
                }
            }
            catch (InvalidOperationException ex)
            {
                HandleException(ex);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // This runs after every event, so Online follows whether the port is still open.
            Online = sp.IsOpen;
        }

        /// <summary>
        /// _disposed is set only when disposing is true; the handler is detached first so the port
        /// no longer calls back into this object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _log.Logger.Debug(GetType().Name + ".Dispose");
            if (_disposed)
                return;

            if (disposing)
            {
                if (_serialPort != null)
                {
                    _serialPort.DataReceived -= SerialPort_DataReceived;
                }
                _serialPort?.Dispose();
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
