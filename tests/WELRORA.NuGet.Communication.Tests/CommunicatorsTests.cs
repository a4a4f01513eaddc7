/*
 * Tests run the communicators over loopback. The peers are a TCP client service and a TCP
 * listener, a bare TCP client, and a named pipe server and client pair. Each peer gets a receiver
 * or callbacks that push data, online changes and connection states into blocking collections, and
 * the test thread takes from those collections to follow what the communicators' own threads did.
 * Each test picks its own port or pipe name. The order is always: register the receivers, call
 * Initialize, wait for online, then Send.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.Communicators.NamedPipe;
using WELRORA.NuGet.Communicators.TCP;
using Xunit;

namespace WELRORA.NuGet.Communication.Tests
{
    /// <summary>
    /// The communicators of 095 over loopback: the TCP client service as the device services
    /// resolve it (ICommunicatorServiceBase), the TCP listener and the named pipes as the peers.
    /// </summary>
    public class CommunicatorsTests
    {
        /// <summary>
        /// Shared by every communicator in the class; the refused-connection test reads its Errors
        /// collection to find the failure that Initialize did not throw.
        /// </summary>
        private readonly TestLog _log = new TestLog();

        /// <summary>An IReceiver that keeps what arrives, each online change and each connection state.</summary>
        private sealed class Receiver : IReceiver, ISupportsChangeConnectionState
        {
            /// <summary>
            /// Blocking collections let the communicator's threads add while the test thread takes
            /// in arrival order.
            /// </summary>
            public readonly BlockingCollection<byte[]> Data = new BlockingCollection<byte[]>();
            public readonly BlockingCollection<bool> Online = new BlockingCollection<bool>();
            public readonly BlockingCollection<ConnectionState> States = new BlockingCollection<ConnectionState>();

            /// <summary>
            /// Reached through ISupportsChangeConnectionState, which is how the bare
            /// TcpClientCommunicator in the cancel test reports Connecting.
            /// </summary>
            public void ChangeConnectionState(ConnectionState connectionState) => States.Add(connectionState);

            public void Receive(ICommunicator communicator, byte[] data, CancellationToken cancellationToken) => Data.Add(data);

            public void OnlineStateChanged(ICommunicator communicator, bool online) => Online.Add(online);
        }

        /// <summary>
        /// Wires the service's three callbacks into the caller's collections.
        /// RegisterConnectionState is called on the class, while the online and receive
        /// registrations go through ICommunicatorServiceBase. Every callback returns an empty
        /// response object.
        /// </summary>
        private TcpClientCommunicatorService Client(int port, BlockingCollection<ConnectionState> states, BlockingCollection<bool> online, BlockingCollection<byte[]> received)
        {
            var client = new TcpClientCommunicatorService("sensor", "127.0.0.1", port, 1024, _log);
            client.RegisterConnectionState(r => { states.Add(r.ConnectionState); return new ConnectionStateResponse(); });
            ICommunicatorServiceBase communicator = client;
            communicator.RegisterOnlineState(r => { online.Add(r.OnlineState); return new OnlineStateResponse(); });
            // The receive callback is asynchronous and answers with a completed task, so the
            // message is already in the collection when the callback returns.
            communicator.RegisterAsyncReceiver(r => { received.Add(r.ReceivedMessage); return Task.FromResult(new ReceiverResponse()); });
            return client;
        }

        [Fact]
        public void TcpClientServiceAndTcpListenerExchangeMessages()
        {
            var port = Loopback.FreePort();
            var device = new Receiver();
            var states = new BlockingCollection<ConnectionState>();
            var online = new BlockingCollection<bool>();
            var received = new BlockingCollection<byte[]>();
            using (var listener = new TcpListenerCommunicator("device", false, "127.0.0.1", port, 1024, _log))
            using (var client = Client(port, states, online, received))
            {
                // The receiver is registered before Initialize, so nothing the listener reads or
                // reports is missed.
                listener.RegisterReceiver(device);
                listener.Initialize(CancellationToken.None);
                ICommunicatorServiceBase communicator = client;
                communicator.Initialize(CancellationToken.None);

                // Both ends must report online before the connection states are examined.
                Assert.True(Loopback.Next(online));
                Assert.True(Loopback.Next(device.Online));
                // Connecting on each attempt (the listener may not be up yet), then Connected.
                Assert.Equal(ConnectionState.Connecting, Loopback.Next(states));
                ConnectionState state;
                // Skips any further Connecting reports from repeated attempts until another state
                // arrives, which must be Connected.
                while ((state = Loopback.Next(states)) == ConnectionState.Connecting) { }
                Assert.Equal(ConnectionState.Connected, state);

                // The client service's bytes arrive unchanged in the listener's receiver, line
                // ending included.
                communicator.Send(Encoding.ASCII.GetBytes("M0\r\n"));
                Assert.Equal("M0\r\n", Encoding.ASCII.GetString(Loopback.Next(device.Data)));

                // The reverse direction goes through the asynchronous receive callback registered
                // in Client.
                listener.Send(Encoding.ASCII.GetBytes("M0,+00012345\r\n"));
                Assert.Equal("M0,+00012345\r\n", Encoding.ASCII.GetString(Loopback.Next(received)));
            }
        }

        [Fact]
        public void RefusedTcpConnectionIsReportedNotThrown()
        {
            var states = new BlockingCollection<ConnectionState>();
            var online = new BlockingCollection<bool>();
            // No server is started on this port, so every connect attempt is refused.
            using (var client = Client(Loopback.FreePort(), states, online, new BlockingCollection<byte[]>()))
            {
                ((ICommunicatorServiceBase)client).Initialize(CancellationToken.None);

                Assert.Equal(ConnectionState.Connecting, Loopback.Next(states));
                // The refusal appears as a logged error containing "refused", not as an exception
                // from Initialize.
                Assert.Contains("refused", Loopback.Next(_log.Errors), StringComparison.OrdinalIgnoreCase);
                Assert.False(client.Online);
            }
        }

        [Fact]
        public void TcpClientStopsRetryingWhenItsTokenIsCancelled()
        {
            var port = Loopback.FreePort();
            var receiver = new Receiver();
            using (var cancel = new CancellationTokenSource())
            using (var client = new TcpClientCommunicator("sensor", "127.0.0.1", port, 1024, _log))
            {
                client.RegisterReceiver(receiver);
                // Initialize starts the retry loop under this token; the first Connecting proves
                // the loop is running before it is cancelled.
                client.Initialize(cancel.Token);
                Assert.Equal(ConnectionState.Connecting, Loopback.Next(receiver.States));
                cancel.Cancel();
                // Gives the loop time to see the cancellation before a server exists that it could
                // reach.
                Thread.Sleep(200);

                // The server comes up after the cancel: a stopped loop never connects to it.
                var server = new TcpListener(IPAddress.Loopback, port);
                server.Start();
                Thread.Sleep(1500);
                // Pending stays false through the 1.5 second wait only if no connection attempt
                // reached the server after the cancel.
                Assert.False(server.Pending());
                server.Stop();
            }
        }

        /// <summary>
        /// When the peer ends its session the listener closes the accepted socket, so the peer
        /// sees the end of the stream.
        /// </summary>
        [Fact]
        public void TcpListenersCloseTheSessionThePeerEnded()
        {
            var port = Loopback.FreePort();
            using (var service = new TcpListenerCommunicatorService("device", false, "127.0.0.1", port, 1024, _log))
            {
                // The same end-of-session check runs against the listener service and then against
                // the bare listener, each on a fresh port.
                service.Initialize(CancellationToken.None);
                AssertSessionIsClosedWhenThePeerEndsIt(port);
            }
            port = Loopback.FreePort();
            using (var listener = new TcpListenerCommunicator("device", false, "127.0.0.1", port, 1024, _log))
            {
                listener.RegisterReceiver(new Receiver());
                listener.Initialize(CancellationToken.None);
                AssertSessionIsClosedWhenThePeerEndsIt(port);
            }
        }

        private static void AssertSessionIsClosedWhenThePeerEndsIt(int port)
        {
            TcpClient peer = null;
            // Retries the connect every 50 ms until the listener accepts or the timeout passes;
            // each refused client is closed before a new one is made.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                peer = new TcpClient();
                try { peer.Connect(IPAddress.Loopback, port); return true; }
                catch (SocketException) { peer.Close(); Thread.Sleep(50); return false; }
            }, Loopback.Timeout), "the listener did not accept");
            using (peer)
            {
                // Ends only the sending side, so the peer can still read whatever the listener
                // does with the session.
                peer.Client.Shutdown(SocketShutdown.Send);
                peer.ReceiveTimeout = (int)Loopback.Timeout.TotalMilliseconds;
                // A read of 0 bytes means the listener closed the socket. If the socket is never
                // closed, the receive timeout makes the read throw instead of blocking the test.
                Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
            }
        }

        /// <summary>A client whose server closes the pipe ends its loop offline.</summary>
        [Fact]
        public void NamedPipeClientGoesOfflineWhenTheServerCloses()
        {
            var pipeName = "welrora-test-" + Guid.NewGuid().ToString("N");
            var serverSide = new Receiver();
            var clientSide = new Receiver();
            // Not in a using block because it is disposed halfway through the test.
            var server = new NamedPipeServerCommunicator(pipeName, 1024, 1024, _log);
            using (var client = new NamedPipeClientCommunicator(".", pipeName, 1024, _log))
            {
                server.RegisterReceiver(serverSide);
                server.Initialize(CancellationToken.None);
                client.RegisterReceiver(clientSide);
                client.Initialize(CancellationToken.None);
                // The client side's online state is not awaited before the server is closed; only
                // the server's is.
                Assert.True(Loopback.Next(serverSide.Online));

                server.Dispose();

                // The read that returns no bytes reports online; the ended loop then reports offline.
                Assert.True(Loopback.Next(clientSide.Online));
                Assert.False(Loopback.Next(clientSide.Online));
                // The property agrees with the last reported state once the loop has ended.
                Assert.False(client.Online);
            }
        }

        [Fact]
        public void NamedPipeServerAndClientExchangeMessages()
        {
            var pipeName = "welrora-test-" + Guid.NewGuid().ToString("N");
            var serverSide = new Receiver();
            var clientSide = new Receiver();
            using (var server = new NamedPipeServerCommunicator(pipeName, 1024, 1024, _log))
            using (var client = new NamedPipeClientCommunicator(".", pipeName, 1024, _log))
            {
                server.RegisterReceiver(serverSide);
                server.Initialize(CancellationToken.None);
                client.RegisterReceiver(clientSide);
                client.Initialize(CancellationToken.None);

                // Sending starts only after the server reports its peer online.
                Assert.True(Loopback.Next(serverSide.Online));

                client.Send(new byte[] { 0x10, 0x20, 0x30 });
                Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, Loopback.Next(serverSide.Data));

                server.Send(new byte[] { 0x40, 0x50 });
                Assert.Equal(new byte[] { 0x40, 0x50 }, Loopback.Next(clientSide.Data));
                // The client side's online report is taken only after its first data has arrived.
                Assert.True(Loopback.Next(clientSide.Online));
            }
        }
    }
}
