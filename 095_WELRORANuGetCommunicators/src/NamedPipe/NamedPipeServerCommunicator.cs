/*
 * Serves one named-pipe client at a time, reading on a background thread and handing each chunk to
 * the registered IReceiver. Initialize creates the pipe and starts a task that runs ListenLoop
 * until the object is disposed. The loop waits for a client, reads until that client disconnects,
 * then waits for the next one. Send writes to whichever client is connected and uses the outcome
 * to set Online. Online changes are reported to the receiver, and Dispose closes the pipe and sets
 * the flag that both loops check.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.NamedPipe
{
    public class NamedPipeServerCommunicator : BindableBase, ICommunicator, IDisposable
    {
        private string _lastMessage;
        private readonly string _pipeName;
        private readonly int _inBufferSize;
        private readonly int _outBufferSize;
        private readonly IMainLoggerInterceptor _log;
        private NamedPipeServerStream _stream;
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
                    _receiver?.OnlineStateChanged(this, _online);
                }
            }
        }

        public NamedPipeServerCommunicator(string pipeName, int inBufferSize, int outBufferSize, IMainLoggerInterceptor log)
        {
            _pipeName = pipeName;
            _inBufferSize = inBufferSize;
            _outBufferSize = outBufferSize;
            _log = log;
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            // The instance limit of 1 means only one server instance of this pipe name can exist
            // at a time.
            _stream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, NamedPipeTransmission.Mode, PipeOptions.Asynchronous, _inBufferSize, _outBufferSize);

            // The task has no try/catch, so an exception that ListenLoop does not catch ends the
            // task and listening stops.
            Task.Factory.StartNew(() =>
            {
                while (!_disposed)
                {
                    // The receiver is read when ListenLoop is called, so RegisterReceiver should
                    // run before Initialize.
                    ListenLoop(_receiver, cancellationToken);
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void RegisterReceiver(IReceiver receiver)
        {
            _receiver = receiver;
        }

        public void Send(byte[] bytes)
        {
            try
            {
                // Write throws InvalidOperationException before a client has connected and
                // IOException once the client has gone; both only mark the communicator offline,
                // without logging.
                _stream.Write(bytes, 0, bytes.Length);
                Online = true;
            }
            catch(InvalidOperationException)
            {
                Online = false;
            }
            catch(System.IO.IOException)
            {
                Online = false;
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
            do
            {                
                try
                {
                    ReportProgress("Wait for connection");                    
                    // Blocks the background thread until a client connects.
                    _stream.WaitForConnection();
                    ReportProgress("Connected");
                    Online = true;
                    _log.Logger.Information($" TransmissionMode = {_stream.TransmissionMode}");
                    _log.Logger.Information($" ReadMode         = {_stream.ReadMode}");

                    byte[] buffer = new byte[_inBufferSize];

                    // The inner loop is left only through an exception; a client closing its end
                    // is handled inside it.
                    while (true)
                    {
                        int readBytes = _stream.Read(buffer, 0, buffer.Length);

                        // A read of 0 bytes means the client closed the pipe: the server
                        // disconnects and blocks until a new client connects, reusing the same
                        // buffer.
                        if (readBytes == 0)
                        {                            
                            _stream.Disconnect();
                            Online = false;
                            ReportProgress("Wait for renewed connection");                           
                            _stream.WaitForConnection();
                            ReportProgress("Connected");
                            _log.Logger.Information("--------------------------------------------" + Environment.NewLine);
                            Online = true;
                        }
                        else
                        {
                            // Example: with _inBufferSize 1024, a 3000-byte message in message
                            // mode arrives as reads of 1024, 1024 and 952 bytes, and each is
                            // handed to the receiver as its own array.
                            byte[] readBuffer = new byte[readBytes];
                            Array.Copy(buffer, readBuffer, readBytes);
                            dataReceiver.Receive(this, readBuffer, cancellationToken);
                        }
                        
                        if (readBytes > 0 && NamedPipeTransmission.Mode == PipeTransmissionMode.Message && !_stream.IsMessageComplete)
                        {
                            continue;
                        }
                    }
                }
                catch (ObjectDisposedException disposedException)
                {                    
                    // Disposal ends ListenLoop; the outer task loop then stops once _disposed is
                    // set.
                    HandleException(disposedException);
                    break;
                }
                catch (System.IO.IOException ioException)
                {
                    // A broken connection is logged, the pipe is disconnected, and after a 500 ms
                    // pause the loop returns to waiting for a client.
                    ReportProgress(ioException.Message + ": Waiting for renewed connection (not yet tested)");
                    HandleException(ioException);
                    Online = false;
                    try
                    {
                        _stream.Disconnect();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                }
            } while (!_disposed);
        }

        private void ReportProgress(string message)
        {
            // Consecutive identical messages are logged once, and the {0,3} placeholder prints the
            // literal 0, as in "Progress:   0% Connected".
            if (_lastMessage != message)
            {
                _log.Logger.Information($"Progress: {0,3}% {message}");                
            }

            _lastMessage = message;
        }

        private static PipeSecurity GetPipeSecurity()
        {
            PipeSecurity pipeSecurity = new PipeSecurity();
            IdentityReference identity = new SecurityIdentifier("S-1-1-0");

            pipeSecurity.AddAccessRule(new PipeAccessRule(identity, PipeAccessRights.ReadWrite, AccessControlType.Allow));

            return pipeSecurity;
        }

        private void HandleException(Exception ex)
        {
            string exceptionOutput = "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";
            exceptionOutput = exceptionOutput + ex.Message + "\n";
            exceptionOutput = exceptionOutput + ex.StackTrace + "\n";
            exceptionOutput += "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-\n";

            _log.Logger.Error(exceptionOutput);
        }

        #region IDisposable
        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            _log.Logger.Debug(GetType().Name + ".Dispose");

            if (!_disposed)
            {
                // Only the disposing path sets _disposed, which ends both listen loops at their
                // next check.
                if (disposing)
                {
                    _stream?.Dispose();
                    _disposed = true;
                }
            }
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
