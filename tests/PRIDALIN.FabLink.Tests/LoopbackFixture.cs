using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.VFLCommunication;
using Xunit;

namespace PRIDALIN.FabLink.Tests
{
    /// <summary>
    /// The FabLink client connected over WCF net.tcp on 127.0.0.1 to 003's own server half, which
    /// stands in for the FabLink server. One pair for all tests: the GEM300 managers are cached
    /// per process.
    /// </summary>
    public sealed class LoopbackFixture : IDisposable
    {
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        public LoopbackFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new VFLCommunicationServer();
            Assert.True(Server.Open(Port), "the server half did not open");
            Client = new VFLCommunicationClient(new LoggingListMessages());
            Assert.True(Client.Open("127.0.0.1", Port, 1000000), "the client did not connect");
            // The server binds the session on the client's first (one-way) Ping; until then it
            // drops what it sends.
            Assert.True(SpinWait.SpinUntil(() => Server.IsConnected, Timeout), "the server did not take the connection");
        }

        public int Port { get; }

        public VFLCommunicationServer Server { get; }

        public VFLCommunicationClient Client { get; }

        internal static T Next<T>(BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out var item, Timeout), "nothing arrived in time");
            return item;
        }

        /// <summary>The task's result, or a failed test when it takes longer than the timeout.</summary>
        internal static async Task<T> Within<T>(Task<T> task)
        {
            Assert.True(await Task.WhenAny(task, Task.Delay(Timeout)) == task, "no answer in time");
            return await task;
        }

        public void Dispose()
        {
            Client.Dispose();
            Server.Abort();
        }
    }
}
