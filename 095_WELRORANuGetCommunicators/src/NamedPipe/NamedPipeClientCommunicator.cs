/*
 * Connects as a client to a named pipe and runs a background loop that reads incoming data and
 * passes each chunk to the registered IReceiver. Initialize opens the connection and starts the
 * loop. RegisterReceiver should run first, because the loop takes the receiver once, when its task
 * starts. Send writes bytes on the caller's thread through the same stream. Online is raised when
 * a read returns and dropped after each chunk or on failure, and every change is reported to the
 * receiver. Dispose closes the stream and sets the flag that ends the loop.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.NamedPipe
{
    public class NamedPipeClientCommunicator : BindableBase, ICommunicator, IDisposable
    {
        private readonly string _computer;
        private readonly string _pipeName;
        private readonly int _inBufferSize;
        private readonly IMainLoggerInterceptor _log;
        private NamedPipeClientStream _stream;
        private IReceiver _receiver;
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
                    // The receiver is notified only on a change; with no receiver registered, only
                    // PropertyChanged is raised.
                    _receiver?.OnlineStateChanged(this, _online);
                }
            }
        }

        public NamedPipeClientCommunicator(string computer, string pipeName, int inBufferSize, IMainLoggerInterceptor log)
        {
            _computer = computer;
            _pipeName = pipeName;
            _inBufferSize = inBufferSize;
            _log = log;
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            _stream = new NamedPipeClientStream(_computer, _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

            // Connect waits at most 500 ms for the server; if none answers, it throws
            // TimeoutException out of Initialize and no loop is started.
            _stream.Connect((int)TimeSpan.FromSeconds(0.5).TotalMilliseconds);
            _stream.ReadMode = NamedPipeTransmission.Mode;

            // LongRunning gives the blocking read loop its own thread; any exception that leaves
            // the loop, including the rethrown cancellation, is logged here and ends the task.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ListenLoop(_receiver, cancellationToken);
                }
                catch (Exception ex)
                {
                    _log.Logger.Error(ex.Message);
                    _log.Logger.Error(ex.StackTrace);
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void RegisterReceiver(IReceiver receiver)
        {
            _receiver = receiver;
        }

        public void Send(byte[] bytes)
        {
            LogSend(BitConverter.ToString(bytes), GetType(), nameof(Send));

            try
            {
                // Before Initialize the stream is null and the write is skipped; a failed write is
                // logged and marks the communicator offline.
                _stream?.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                Online = false;
            }
        }

        public void Send(System.Collections.Generic.List<byte> bytes)
        {
            Send(bytes.ToArray());
        }

        private void ListenLoop(IReceiver dataReceiver, CancellationToken cancellationToken)
        {
            _log.Logger.Information("Awaiting incoming data");

            while (!_disposed)
            {
                try
                {
                    // Example: with _inBufferSize 1024 and 5 bytes arriving, Read returns 5 and
                    // readBytes holds just those 5 bytes.
                    byte[] receivedBuffer = new byte[_inBufferSize];
                    int numberOfBytesRead = _stream.Read(receivedBuffer, 0, receivedBuffer.Length);
                    Online = true;
                    
                    byte[] readBytes = new byte[numberOfBytesRead];
                    Array.Copy(receivedBuffer, readBytes, readBytes.Length);
                    LogReceive(BitConverter.ToString(readBytes), GetType(), nameof(ListenLoop));

                    // Read returns 0 when the server has closed its end, so the loop stops for
                    // good.
                    if (numberOfBytesRead == 0)
                    {
                        _log.Logger.Information("0 bytes returned");
                        Online = false;
                        break;
                    }

                    dataReceiver.Receive(this, readBytes, cancellationToken);
                    // The check comes after delivery, so a chunk that was already read still
                    // reaches the receiver before cancellation ends the loop.
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (ObjectDisposedException disposedException)
                {                    
                    HandleException(disposedException);
                    break;
                }
                catch (OperationCanceledException)
                {
                    Online = false;
                    throw;
                }
                catch (Exception exception)
                {
                    HandleException(exception);
                }

                // This line runs after every delivered chunk and every logged error, so Online
                // drops to false between reads; the 500 ms wait ends early if cancellation is
                // signalled.
                Online = false;
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
            }

            _log.Logger.Information($" ReadIncomingData has ended (gracefully)");
        }

        #region IDisposable
        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            _log.Logger.Debug(GetType().Name + ".Dispose");

            // Only the disposing path sets _disposed, which the listen loop checks before each
            // read.
            if (!_disposed)
            {
                if (disposing)
                {
                    _stream?.Dispose();
                    _disposed = true;
                }
            }
        }
        #endregion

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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
