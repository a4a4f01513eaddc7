/*
 * Wraps a serial port whose driver events deliver incoming bytes to the registered IReceiver.
 * Initialize opens the port with 500 ms read and write timeouts and then subscribes to
 * DataReceived. That handler reads whatever is buffered and forwards it to the receiver. Send
 * writes on the caller's thread. Online changes are raised as PropertyChanged and reported to the
 * receiver.
 */
using System;
using System.IO.Ports;
using System.Threading;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.Serial
{
    public class SerialCommunication : BindableBase, ICommunicator
    {
        private SerialPort _serialPort;
        private readonly string _port;
        private IReceiver _receiver;
        private readonly IMainLoggerInterceptor _log;
        private bool _online;

        public bool Online
        {
            get => _online;
            private set
            {
                if (_online != value)
                {
                    _online = value;
                    RaisePropertyChanged(nameof(Online));
                    _receiver?.OnlineStateChanged(this, _online);
                }
            }
        }

        /// <summary>
        /// Leaves _port and _log null.
        /// </summary>
        public SerialCommunication()
        {            
        }

        public SerialCommunication(string port, IMainLoggerInterceptor log)
        {            
            _port = port;
            _log = log;
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            _serialPort = new SerialPort()
            {
                PortName = _port,
                ReadTimeout = 500,
                WriteTimeout = 500
            };

            // Open throws if the port cannot be opened; in that case Online stays false and no
            // handler is attached.
            _serialPort.Open();
            Online = true;
            // Subscribing after Open and after Online is set means no data event can arrive before
            // Online is true.
            _serialPort.DataReceived += SerialPort_DataReceived;
        }

        /// <summary>
        /// SerialPort raises DataReceived on a secondary thread, so the receiver is called off the
        /// caller's thread.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serialPort = (SerialPort)sender;

            // Only character events are handled; end-of-file notifications are ignored.
            if (e.EventType == SerialData.Chars)
            {
                try
                {
                    // The buffer is sized to the bytes waiting at this moment; for example, 12
                    // waiting bytes give a 12-byte array.
                    int numberOfBytes = serialPort.BytesToRead;
                    
                    if (numberOfBytes > 0)
                    {
                        byte[] receiveBuffer = new byte[numberOfBytes];
                        
                        serialPort.Read(receiveBuffer, 0, numberOfBytes);
                        LogReceive(BitConverter.ToString(receiveBuffer), GetType(), nameof(SerialPort_DataReceived));

                        // No cancellation token exists on this path, so the receiver gets the
                        // default token, CancellationToken.None.
                        _receiver?.Receive(this, receiveBuffer, default);
                    }
                }
                catch(InvalidOperationException operationException)
                {                    
                    HandleException(operationException);                    
                }
                catch(Exception exception)
                {
                    HandleException(exception);
                }

                // Runs after every Chars event, successful or not, so Online follows whether the
                // port is still open.
                Online = serialPort.IsOpen;
            }
        }

        public void Send(byte[] bytes)
        {
            LogSend(BitConverter.ToString(bytes), GetType(), nameof(Send));

            // Before Initialize nothing is written; Send catches nothing, so a write that exceeds
            // the 500 ms timeout throws TimeoutException to the caller.
            _serialPort?.Write(bytes, 0, bytes.Length);
        }

        public void RegisterReceiver(IReceiver receiver)
        {
            _receiver = receiver;
        }

        private void HandleException(Exception ex)
        {
            string exceptionOutput = "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";
            exceptionOutput = exceptionOutput + ex.Message + "\n";                
            exceptionOutput = exceptionOutput + ex.StackTrace + "\n";
            exceptionOutput += "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";

            _log.Logger.Error(exceptionOutput);            
        }

        private void LogReceive(string parameters, Type type, string name)
        {
            _log.Logger.Information($" < {type.Name}.{name}({parameters})");
        }

        private void LogSend(string parameters, Type type, string name)
        {
            _log.Logger.Information($" > {type.Name}.{name}({parameters})");
        }
    }
}
