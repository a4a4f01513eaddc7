/*
 * Runs a named-pipe server that serves one client at a time and delivers received data through
 * CommunicatorServiceBase's handler slots rather than through an IReceiver. Initialize creates the
 * pipe and starts a task that runs ListenLoop until disposal. The loop waits for a client, reads
 * until that client disconnects, then waits again. Each chunk is placed in the shared
 * ReceiverRequest with the loop's token before the synchronous receiver handler is called. Online
 * goes through the base setter, so the online-state handler hears of each connect, disconnect and
 * Send outcome.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.NamedPipe
{
    public class NamedPipeServerCommunicatorService : CommunicatorServiceBase, ICommunicatorServiceBase, ICommunicator, IDisposable
    {
        private NamedPipeServerStream _stream;                

        public NamedPipeServerCommunicatorService(string pipeName, int inBufferSize, int outBufferSize, IMainLoggerInterceptor log)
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

            Task.Factory.StartNew(() =>
            {
                // The task has no try/catch, so an exception that ListenLoop does not catch ends
                // listening for good.
                while (!_disposed)
                {
                    ListenLoop(cancellationToken);
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void ListenLoop(CancellationToken cancellationToken)
        {
            do
            {
                try
                {
                    ReportProgress("Wait for connection");
                    
                    if(_stream != null)
                    {
                        // Blocks the background thread until a client connects.
                        _stream.WaitForConnection();
                        ReportProgress("Connected");
                        Online = true;
                        _log.Logger.Information($" TransmissionMode = {_stream.TransmissionMode}");
                        _log.Logger.Information($" ReadMode         = {_stream.ReadMode}");

                        byte[] buffer = new byte[_inBufferSize];

                        while (true)
                        {
                            int readBytes = _stream.Read(buffer, 0, buffer.Length);

                            // A read of 0 bytes means the client closed its end: the pipe is
                            // disconnected, Online goes false, and the thread blocks until the
                            // next client connects.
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
                                // Example: with _inBufferSize 1024, a 3000-byte message arrives as
                                // 1024, 1024 and 952 bytes, and each is sent to the handler as a
                                // separate request.
                                byte[] readBuffer = new byte[readBytes];
                                Array.Copy(buffer, readBuffer, readBytes);
                                // The shared request is overwritten on every read, so a handler
                                // that keeps data should keep the array, which is new each time.
                                ReceiverRequest.ReceivedMessage = readBuffer;
                                ReceiverRequest.CancellationToken = cancellationToken;
                                _receiverHandler?.Invoke(ReceiverRequest);
                            }

                            if (readBytes > 0 && NamedPipeTransmission.Mode == PipeTransmissionMode.Message && !_stream.IsMessageComplete)
                            {
                                continue;
                            }
                        }
                    }
                    
                }
                catch (ObjectDisposedException disposedException)
                {
                    // Disposal ends ListenLoop; the task loop then stops once _disposed is set.
                    HandleException(disposedException);
                    break;
                }
                catch (System.IO.IOException ioException)
                {
                    // After logging, the pipe is disconnected and, after a 500 ms pause, the loop
                    // waits for a new client; the InvalidOperationException that Disconnect throws
                    // when no client is attached is ignored.
                    ReportProgress(ioException.Message + ": Waiting for renewed connection (not yet tested)");
                    HandleException(ioException);
                    Online = false;
                    try
                    {
                        _stream?.Disconnect();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                }
            } while (!_disposed);
        }

        public void RegisterReceiver(IReceiver receiver)
        {            
        }

        public void Send(byte[] bytes)
        {
            try
            {
                // Before Initialize nothing is written and Online keeps its current value.
                if(_stream != null)
                {
                    _stream.Write(bytes, 0, bytes.Length);
                    Online = true;
                }                
            }
            catch (InvalidOperationException)
            {
                Online = false;
            }
            catch (System.IO.IOException)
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

        private static PipeSecurity GetPipeSecurity()
        {
            PipeSecurity pipeSecurity = new PipeSecurity();
            IdentityReference identity = new SecurityIdentifier("S-1-1-0");

            pipeSecurity.AddAccessRule(new PipeAccessRule(identity, PipeAccessRights.ReadWrite, AccessControlType.Allow));

            return pipeSecurity;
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
