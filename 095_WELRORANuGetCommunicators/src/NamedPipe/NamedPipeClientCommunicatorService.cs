/*
 * Acts as the client side of a named pipe and delivers received data through the handler slots of
 * CommunicatorServiceBase instead of through an IReceiver. Initialize connects and starts a
 * background read loop. Each chunk is placed in the shared ReceiverRequest with the loop's
 * cancellation token and passed to the synchronous receiver handler. Online changes go through the
 * base setter, so the registered online-state handler is told of each one. Send writes on the
 * caller's thread and marks the service offline if the write fails.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communicators.NamedPipe
{
    public class NamedPipeClientCommunicatorService : CommunicatorServiceBase, ICommunicatorServiceBase, ICommunicator, IDisposable
    {
        private NamedPipeClientStream _stream;

        public NamedPipeClientCommunicatorService(string computer, string pipeName, int inBufferSize, IMainLoggerInterceptor log)
        {
            _computer = computer;
            _pipeName = pipeName;
            _inBufferSize = inBufferSize;
            _log = log;
        }        

        public void Initialize(CancellationToken cancellationToken)
        {
            _stream = new NamedPipeClientStream(_computer, _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            // Connect waits at most 500 ms; if no server answers, TimeoutException leaves
            // Initialize before the loop starts.
            _stream.Connect((int)TimeSpan.FromSeconds(0.5).TotalMilliseconds);
            _stream.ReadMode = NamedPipeTransmission.Mode;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    ListenLoop(cancellationToken);
                }
                catch (Exception ex)
                {
                    // Errors are written in the framed log format; a cancellation rethrown by the
                    // loop also ends up here.
                    HandleException(ex);
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void ListenLoop(CancellationToken cancellationToken)
        {
            _log.Logger.Information("Awaiting incoming data");

            while (!_disposed)
            {
                try
                {
                    byte[] receivedBuffer = new byte[_inBufferSize];
                    // A null stream counts as 0 bytes read, which ends the loop below.
                    int numberOfBytesRead = _stream != null ? _stream.Read(receivedBuffer, 0, receivedBuffer.Length) : 0;
                    Online = true;

                    byte[] readBytes = new byte[numberOfBytesRead];
                    Array.Copy(receivedBuffer, readBytes, readBytes.Length);
                    LogReceive(BitConverter.ToString(readBytes), GetType(), nameof(ListenLoop));

                    if (numberOfBytesRead == 0)
                    {
                        _log.Logger.Information("0 bytes returned");
                        Online = false;
                        break;
                    }

                    // The request object is shared and overwritten on every read, while readBytes
                    // is a new array each time, so a handler may keep the array but not the
                    // request.
                    ReceiverRequest.ReceivedMessage = readBytes;
                    ReceiverRequest.CancellationToken = cancellationToken;
                    // With no handler registered the chunk is dropped; the handler's response is
                    // not used.
                    _receiverHandler?.Invoke(ReceiverRequest);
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

                // Online drops after each chunk and each logged error, so the online handler sees
                // a true/false pair per message; the 500 ms pause ends early on cancellation.
                Online = false;
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
            }

            _log.Logger.Information($" ReadIncomingData has ended (gracefully)");
        }

        public void RegisterReceiver(IReceiver receiver)
        {            
        }

        public void Send(byte[] bytes)
        {
            LogSend(BitConverter.ToString(bytes), GetType(), nameof(Send));

            try
            {
                // Before Initialize _stream is null and nothing is written.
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

        #region IDisposable
        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            _log.Logger.Debug(GetType().Name + ".Dispose");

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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
