using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace WELRORA.NuGet.Communication
{
    /// <summary>
    /// TCP client transport of the async service (CommunicationType.Socket_Client): connects to
    /// hostName:port, reads chunks of up to inBufferSize bytes and hands them to the deframing of
    /// the base class. A refused or failed connect is retried by the base class every
    /// ConnectionRetryPeriod; cancelling the token closes the socket and ends the loops.
    /// </summary>
    public class SocketClientCommunicationServiceAsync : CommunicationServiceBaseAsync
    {
        private readonly string _hostName;
        private readonly int _port;
        private readonly int _inBufferSize;
        private readonly int _numberOfSendsForManualFlush;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private TcpClient _tcpClient;
        private NetworkStream _stream;
        private int _numberOfSends;

        public SocketClientCommunicationServiceAsync(string hostName, int port, int inBufferSize, int numberOfSendsForManualFlush)
        {
            _hostName = hostName;
            _port = port;
            _inBufferSize = inBufferSize;
            _numberOfSendsForManualFlush = numberOfSendsForManualFlush;

            // Refused or unreachable peers are retried after the retry period, not at once.
            ConnectionErrorTypes.Add(typeof(SocketException));
        }

        public override CommunicationType GetCommunicationType()
        {
            return CommunicationType.Socket_Client;
        }

        protected override async Task ConnectAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var tcpClient = new TcpClient { NoDelay = true };
            try
            {
                using (cancellationToken.Register(() => tcpClient.Close()))
                {
                    await tcpClient.ConnectAsync(_hostName, _port).ConfigureAwait(false);
                }
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                tcpClient.Close();
                throw new OperationCanceledException(cancellationToken);
            }
            catch (Exception)
            {
                tcpClient.Close();
                throw;
            }

            Logger?.Logger.Information($"{GetType().Name}: connected to {_hostName}:{_port}");

            _numberOfSends = 0;
            _tcpClient = tcpClient;
            _stream = tcpClient.GetStream();
        }

        protected override async Task SendDataAsync(byte[] bytes)
        {
            var stream = _stream;
            if (stream == null)
            {
                throw new IOException($"{GetType().Name}: not connected to {_hostName}:{_port}");
            }

            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);

                if (_numberOfSendsForManualFlush > 0 && ++_numberOfSends % _numberOfSendsForManualFlush == 0)
                {
                    await stream.FlushAsync().ConfigureAwait(false);
                }
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Ends with OperationCanceledException when the token is cancelled, and with an
        /// IOException when the peer closes the connection (the base class then reconnects).
        /// </summary>
        protected override async Task ListenLoopAsync(CancellationToken token)
        {
            var stream = _stream;
            var tcpClient = _tcpClient;
            var buffer = new byte[_inBufferSize];

            // A read on a NetworkStream does not watch the token; closing the socket ends it.
            using (token.Register(() => tcpClient?.Close()))
            {
                while (true)
                {
                    int count;
                    try
                    {
                        count = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
                    }
                    catch (Exception) when (token.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(token);
                    }

                    if (count == 0)
                    {
                        throw new IOException($"{GetType().Name}: {_hostName}:{_port} has closed the connection");
                    }

                    var data = new byte[count];
                    Array.Copy(buffer, data, count);

                    await HandleReceivedMessageAsync(data).ConfigureAwait(false);
                }
            }
        }

        protected override Task CloseConnectionAsync()
        {
            var stream = _stream;
            var tcpClient = _tcpClient;
            _stream = null;
            _tcpClient = null;

            stream?.Dispose();
            tcpClient?.Close();

            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseConnectionAsync();
            }
        }
    }
}
