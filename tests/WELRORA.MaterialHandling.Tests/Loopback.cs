/*
 * Helpers shared by the loopback tests. Loopback bounds every wait, starts background threads and
 * reads exact byte counts. LinePeer is a fake device on an ephemeral loopback port that accepts
 * one client, splits the incoming ASCII text into lines at a terminator and writes back whatever
 * its reply function returns.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>Bounded waits shared by the loopback tests.</summary>
    internal static class Loopback
    {
        /// <summary>
        /// Every bounded wait in these tests uses this cap, so a hung service fails the test after
        /// 30 seconds.
        /// </summary>
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The static constructor runs once, before the first use of any Loopback member, so the
        /// thread minimum is raised before a test starts waiting.
        /// </summary>
        static Loopback()
        {
            // The services under test block pool threads while they wait for replies; enough
            // threads keep their listeners from queueing behind them.
            ThreadPool.SetMinThreads(32, 32);
        }

        /// <summary>
        /// An empty take fails the test with a message instead of blocking forever.
        /// </summary>
        internal static T Next<T>(BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out var item, Timeout), "nothing arrived in time");
            return item;
        }

        internal static void Start(ThreadStart body)
        {
            // The thread is a background thread, so a serve loop still blocked in Accept or Read
            // does not keep the test process alive.
            new Thread(body) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so the method loops until count bytes
        /// have arrived. A return of 0 means the peer closed, which fails the test. A count of 0
        /// returns an empty array without reading.
        /// </summary>
        internal static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(data, read, count - read);
                Assert.True(n > 0, "peer closed early");
                read += n;
            }
            return data;
        }
    }

    /// <summary>
    /// A device that speaks a line protocol on 127.0.0.1: it accepts one client and answers every
    /// line it receives with what the reply function gives (nothing for null).
    /// </summary>
    internal sealed class LinePeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string _terminator;
        private readonly Func<string, string> _reply;
        /// <summary>
        /// _client is set on the serve thread and closed in Dispose. Closing it ends the blocked
        /// Read.
        /// </summary>
        private TcpClient _client;

        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

        public LinePeer(string terminator, Func<string, string> reply)
        {
            _terminator = terminator;
            _reply = reply;
            // The listener is started before the serve thread, so Port is valid as soon as the
            // constructor returns. A client that connects before Accept runs is queued.
            _listener.Start();
            Loopback.Start(Serve);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void Serve()
        {
            try
            {
                _client = _listener.AcceptTcpClient();
                var stream = _client.GetStream();
                var pending = new StringBuilder();
                var buffer = new byte[1024];
                int n;
                // The loop ends when Read returns 0, which happens when the client closes the
                // connection.
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    int end;
                    // One read can hold several lines or only part of one. Given "A\rB", the peer
                    // answers A and keeps "B" in pending until its terminator arrives.
                    while ((end = pending.ToString().IndexOf(_terminator, StringComparison.Ordinal)) >= 0)
                    {
                        var line = pending.ToString(0, end);
                        pending.Remove(0, end + _terminator.Length);
                        Received.Add(line);
                        var answer = _reply(line);
                        // A null answer writes nothing. This is how a test makes the client wait
                        // in vain.
                        if (answer != null)
                        {
                            var bytes = Encoding.ASCII.GetBytes(answer + _terminator);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the test ended the connection
            }
        }

        /// <summary>
        /// _client is null if no one ever connected. Stopping the listener makes a pending Accept
        /// throw, and the catch ends Serve.
        /// </summary>
        public void Dispose()
        {
            _client?.Close();
            _listener.Stop();
        }
    }
}
