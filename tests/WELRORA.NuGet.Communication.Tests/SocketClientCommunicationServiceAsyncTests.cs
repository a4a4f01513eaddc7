/*
 * Drives the socket client against a TcpListener on loopback that acts as the device. Start
 * registers callbacks that push each received payload and each reported ConnectionState into
 * blocking collections, and the tests drain them with Loopback.Next, so every wait is bounded. The
 * frames seen on the wire start with a byte giving how many little-endian size bytes follow, then
 * the size, then a checksum that is the payload's byte sum mod 256, then the payload. Each test
 * cancels the token and stops the listener in finally so the client's connect loop ends.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.Communication.Models;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using Xunit;

namespace WELRORA.NuGet.Communication.Tests
{
    /// <summary>
    /// The auto-clamper link (094): the socket client frames what it sends and deframes what it
    /// reads. A TcpListener on 127.0.0.1 stands in for the device.
    /// </summary>
    public class SocketClientCommunicationServiceAsyncTests
    {
        private readonly TestLog _log = new TestLog();
        private readonly BlockingCollection<byte[]> _received = new BlockingCollection<byte[]>();
        private readonly BlockingCollection<ConnectionState> _states = new BlockingCollection<ConnectionState>();

        private ICommunicationServiceAsync Start(int port, CancellationToken token, Func<InitialDataExchangeRequest, Task<InitialDataExchangeResponse>> initialDataExchange = null)
        {
            ICommunicationServiceAsync service = new SocketClientCommunicationServiceAsync("127.0.0.1", port, 1024, 5);
            if (initialDataExchange != null)
            {
                // The exchange callback is registered only when a test supplies one, so the other
                // tests run without it.
                service.RegisterInitialDataExchangeAsync(initialDataExchange);
            }
            service.RegisterReceiverAsync(r => { _received.Add(r.ReceivedMessage); return Task.FromResult(new ReceiverResponse()); });
            service.RegisterConnectionStateAsync(r => { _states.Add(r.ConnectionState); return Task.FromResult(new ConnectionStateResponse()); });
            service.Initialize(true, token, _log, new MainExceptionHandlerInterceptor(_log));
            return service;
        }

        private static TcpClient Accept(TcpListener device)
        {
            var accept = device.AcceptTcpClientAsync();
            Assert.True(accept.Wait(Loopback.Timeout), "the client did not connect");
            // The read timeout makes test-side reads fail after Timeout instead of blocking when
            // the service sends nothing.
            accept.Result.GetStream().ReadTimeout = (int)Loopback.Timeout.TotalMilliseconds;
            return accept.Result;
        }

        private void WaitFor(ConnectionState state)
        {
            // Discards earlier states such as Connecting until the wanted one arrives; each take
            // waits at most Loopback.Timeout.
            while (Loopback.Next(_states) != state) { }
        }

        [Fact]
        public void FramedMessagesRoundTripOverLoopback()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var cts = new CancellationTokenSource();
            try
            {
                var service = Start(((IPEndPoint)device.LocalEndpoint).Port, cts.Token);
                using (var peer = Accept(device))
                {
                    WaitFor(ConnectionState.Connected);
                    // The service goes online just after it reports Connected.
                    Assert.True(SpinWait.SpinUntil(service.IsOnline, Loopback.Timeout));

                    // 300 bytes: size 0x012C in two little-endian bytes, checksum = sum mod 256.
                    var payload = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
                    var send = service.SendAsync(payload);
                    Assert.True(SpinWait.SpinUntil(() => send.IsCompleted, Loopback.Timeout));
                    // 304 bytes are a 4-byte header 02 2C 01 32 plus the 300-byte payload;
                    // 0+1+...+299 = 44850, and 44850 mod 256 = 50 = 0x32.
                    var frame = Loopback.ReadExactly(peer.GetStream(), 304);
                    Assert.Equal(new byte[] { 0x02, 0x2C, 0x01, 0x32 }, frame.Take(4).ToArray());
                    Assert.Equal(payload, frame.Skip(4).ToArray());

                    // The device echoes the frame split in two writes, the second write also
                    // carrying a whole short frame: both payloads arrive whole and in order.
                    var stream = peer.GetStream();
                    // Only the first 10 bytes go out, and the pause gives the client time to read
                    // them alone, so it must keep a partial frame until the rest arrives.
                    stream.Write(frame, 0, 10);
                    Thread.Sleep(200);
                    // The appended short frame is one size byte, size 2, checksum 0x41 + 0x42 =
                    // 0x83, then the payload 41 42.
                    var tail = frame.Skip(10).Concat(new byte[] { 0x01, 0x02, 0x83, 0x41, 0x42 }).ToArray();
                    stream.Write(tail, 0, tail.Length);

                    Assert.Equal(payload, Loopback.Next(_received));
                    Assert.Equal(new byte[] { 0x41, 0x42 }, Loopback.Next(_received));
                }
            }
            finally
            {
                cts.Cancel();
                device.Stop();
            }
        }

        [Fact]
        public void BrokenFramesAreRejectedAndTheLinkIsRenewed()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var cts = new CancellationTokenSource();
            try
            {
                var service = Start(((IPEndPoint)device.LocalEndpoint).Port, cts.Token);
                var brokenFrames = new[]
                {
                    new byte[] { 0x01, 0x02, 0x00, 0x41, 0x42 }, // wrong checksum
                    new byte[] { 0x05, 0x02, 0x00, 0x00, 0x00, 0x00, 0x83, 0x41, 0x42 }, // size longer than 32 bits
                };
                foreach (var broken in brokenFrames)
                {
                    // Each broken frame goes over a fresh link, because a rejected frame makes the
                    // service drop the link and connect again.
                    using (var peer = Accept(device))
                    {
                        WaitFor(ConnectionState.Connected);
                        peer.GetStream().Write(broken, 0, broken.Length);

                        // None after the write shows the service closed the link over the bad
                        // frame; the logged error carries the frame as BitConverter hex, for
                        // example 01-02-00-41-42.
                        WaitFor(ConnectionState.None);
                        Assert.Contains(_log.Errors.ToArray(), e => e.Contains(BitConverter.ToString(broken)));
                    }
                }
                // Neither broken frame reached the receiver callback.
                Assert.Empty(_received);
            }
            finally
            {
                cts.Cancel();
                device.Stop();
            }
        }

        /// <summary>A failed initial data exchange closes the new link and connects again.</summary>
        [Fact]
        public void AFailedInitialDataExchangeClosesTheLinkAndConnectsAgain()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var cts = new CancellationTokenSource();
            var exchanges = 0;
            try
            {
                var service = Start(((IPEndPoint)device.LocalEndpoint).Port, cts.Token, r =>
                {
                    // The callback runs on the service side, so the counter is changed with
                    // Interlocked; only the first exchange throws.
                    if (Interlocked.Increment(ref exchanges) == 1)
                    {
                        throw new InvalidOperationException("the device did not answer");
                    }
                    return Task.FromResult(new InitialDataExchangeResponse());
                });
                using (var first = Accept(device))
                {
                    WaitFor(ConnectionState.Connected);
                    // Connected comes before the exchange, and its failure then brings the state
                    // back to None.
                    WaitFor(ConnectionState.None);
                    // Read returning 0 means the service closed the first socket.
                    Assert.Equal(0, first.GetStream().Read(new byte[1], 0, 1));
                }
                using (Accept(device))
                {
                    WaitFor(ConnectionState.Connected);
                    Assert.True(SpinWait.SpinUntil(service.IsOnline, Loopback.Timeout));
                    // Two exchanges: the failed one on the first link and the one that brought the
                    // second link online.
                    Assert.Equal(2, exchanges);
                }
            }
            finally
            {
                cts.Cancel();
                device.Stop();
            }
        }

        /// <summary>Disposing a listening service closes its link instead of throwing.</summary>
        [Fact]
        public void DisposeWhileListeningClosesTheLink()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var cts = new CancellationTokenSource();
            try
            {
                var service = Start(((IPEndPoint)device.LocalEndpoint).Port, cts.Token);
                using (var peer = Accept(device))
                {
                    WaitFor(ConnectionState.Connected);
                    Assert.True(SpinWait.SpinUntil(service.IsOnline, Loopback.Timeout));

                    service.Dispose();
                    // A 0-byte read shows the link was closed, rather than the read timing out.
                    Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
                }
            }
            finally
            {
                cts.Cancel();
                device.Stop();
            }
        }

        [Fact]
        public void DisconnectKeepsTheLinkClosedUntilForceReconnect()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var cts = new CancellationTokenSource();
            try
            {
                var service = Start(((IPEndPoint)device.LocalEndpoint).Port, cts.Token);
                using (Accept(device))
                {
                    WaitFor(ConnectionState.Connected);
                    Assert.True(service.DisconnectAsync().Wait(Loopback.Timeout));
                    WaitFor(ConnectionState.None);
                    // The pause leaves time for a reconnect attempt; Pending false shows no
                    // connection was queued at the listener.
                    Thread.Sleep(500);
                    Assert.False(device.Pending());
                    Assert.False(service.IsOnline());
                }

                // ForceReconnectAsync alone brings the link back, so the listener gets a new
                // connection.
                Assert.True(service.ForceReconnectAsync().Wait(Loopback.Timeout));
                using (Accept(device))
                {
                    WaitFor(ConnectionState.Connected);
                    Assert.True(SpinWait.SpinUntil(service.IsOnline, Loopback.Timeout));
                }
            }
            finally
            {
                cts.Cancel();
                device.Stop();
            }
        }

        [Fact]
        public void RefusedConnectionIsReportedAndRetriedUntilCancelled()
        {
            var cts = new CancellationTokenSource();
            try
            {
                // FreePort leaves nothing listening, so every connect attempt is refused.
                var service = Start(Loopback.FreePort(), cts.Token);

                Assert.Equal(ConnectionState.Connecting, Loopback.Next(_states));
                // Two SocketException errors show the client kept retrying after the first
                // refusal.
                Assert.Contains(typeof(SocketException).FullName, Loopback.Next(_log.Errors));
                Assert.Contains(typeof(SocketException).FullName, Loopback.Next(_log.Errors));
                Assert.False(service.IsOnline());
            }
            finally
            {
                // No listener was started here, so only the token needs cancelling to end the
                // retries.
                cts.Cancel();
            }
        }
    }
}
