/*
 * Small helpers that keep the loopback tests bounded: each wait or read either succeeds within
 * Timeout or fails an assertion instead of hanging.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace WELRORA.NuGet.Communication.Tests
{
    /// <summary>Helpers shared by the loopback tests: free ports, bounded waits, exact reads.</summary>
    internal static class Loopback
    {
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        internal static int FreePort()
        {
            // Port 0 lets the system choose a free port; after Stop nothing listens there, so a
            // connect to it is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static T Next<T>(BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out var item, Timeout), "nothing arrived in time");
            return item;
        }

        internal static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            var read = 0;
            // Read may return fewer bytes than asked, so it loops; a 0 means the peer closed
            // before count bytes came.
            while (read < count)
            {
                var n = stream.Read(data, read, count - read);
                Assert.True(n > 0, "peer closed early");
                read += n;
            }
            return data;
        }
    }
}
