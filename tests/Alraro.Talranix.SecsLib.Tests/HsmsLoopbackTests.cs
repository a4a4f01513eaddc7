/*
 * Runs HsmsMessageTransfer over real TCP sockets on the loopback address. The first test pairs a
 * passive and an active transfer on one port and checks that an S1F1 from the active end comes
 * back as an S1F2. The other two tests play the passive peer by hand with a TcpListener. One
 * leaves the link unselected to inspect the header of a queued message. The other writes raw HSMS
 * frames to check that an unsolicited reply is dropped while the S1F1 after it is delivered.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Communication;
using Alraro.Talranix.SecsLib.Communication.Hsms;
using Alraro.Talranix.SecsLib.Communication.Hsms.Enums;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Items;
using Xunit;

namespace Alraro.Talranix.SecsLib.Tests
{
    public class HsmsLoopbackTests : IDisposable
    {
        private static CommunicationSettings Settings(ConnectMode mode, int port)
        {
            var settings = new CommunicationSettings { CommType = SecsCommType.Hsms };
            settings.HsmsParam.ConnectMd = mode;
            settings.HsmsParam.LocalPort = port;
            settings.HsmsParam.RemoteIp = "127.0.0.1";
            settings.HsmsParam.RemotePort = port;
            // A connect that comes before the passive end listens is retried after T5.
            settings.HsmsParam.SeperationsTo = 1000;
            return settings;
        }

        [Fact]
        public void Passive_and_active_ends_connect_select_and_exchange_S1F1_S1F2()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped right away
            // so that the passive transfer can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var passive = new HsmsMessageTransfer(Settings(ConnectMode.PASSIVE, port));
            var active = new HsmsMessageTransfer(Settings(ConnectMode.ACTIVE, port));
            var connected = new ManualResetEventSlim();
            var replied = new ManualResetEventSlim();
            Transaction answered = null;

            // S1F1 reaches the passive end only once both ends are selected; it answers S1F2.
            passive.MessageReceivedEvent += (s, e) =>
            {
                // Only S1F1 is answered. The reply is attached to the received transaction and
                // sent on it, so it answers that request rather than starting a new one.
                if (e.Transaction.Primary.IsMessage(1, 1))
                {
                    e.Transaction.AddSecondary(OnLineDataMessage.Create("MDLN", "1.0"));
                    passive.SendMessage(e.Transaction);
                }
            };
            active.ConnectEvent += (s, e) => connected.Set();
            active.MessageReceivedEvent += (s, e) => { answered = e.Transaction; replied.Set(); };

            try
            {
                passive.EnableCommunication();
                active.EnableCommunication();

                // The 20-second limit leaves room for several connect attempts, spaced 1000 ms
                // apart by the T5 setting, in case the active end tries before the passive end
                // listens.
                Assert.True(connected.Wait(TimeSpan.FromSeconds(20)), "no TCP connection");
                // Sending right after the TCP connect is allowed: as the second test shows, the
                // transfer holds a primary in its queue until the link is selected.
                active.SendMessage(new Transaction(MessageIdentifier.SecsCommunication, AreYouThereRequestMessage.Create(), active));

                Assert.True(replied.Wait(TimeSpan.FromSeconds(15)), "no S1F2 reply");
                // IsType fails unless the reply is exactly an OnLineDataMessage. It is found as
                // the Secondary of the delivered transaction, so it was matched to the S1F1
                // request.
                var reply = Assert.IsType<OnLineDataMessage>(answered.Secondary);
                // Both ends run as equipment here, so the reply reads as if from a host (Mdln is
                // null for those): the model name is taken from the item.
                Assert.Equal("MDLN", ((AsciiItem)((ListItem)reply.Item)[0]).Value);
            }
            finally
            {
                active.Dispose();
                passive.Dispose();
            }
        }

        [Fact]
        public void A_primary_queued_behind_another_carries_its_own_header()
        {
            // Unlike in the first test, the listener stays open here and serves as the passive
            // peer that the active transfer connects to.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var active = new HsmsMessageTransfer(Settings(ConnectMode.ACTIVE, port));
            var connected = new ManualResetEventSlim();
            active.ConnectEvent += (s, e) => connected.Set();

            try
            {
                active.EnableCommunication();
                // Disposing the accepted client when the block ends closes the peer side of the
                // socket before the transfer is disposed.
                using (listener.AcceptTcpClient())
                {
                    Assert.True(connected.Wait(TimeSpan.FromSeconds(20)), "no TCP connection");
                    // The peer never answers Select.req, so both primaries stay queued.
                    var first = new Transaction(MessageIdentifier.SecsCommunication, AreYouThereRequestMessage.Create(), active);
                    var second = new Transaction(MessageIdentifier.SecsCommunication, AreYouThereRequestMessage.Create(), active);
                    active.SendMessage(first);
                    active.SendMessage(second);

                    // HSMS puts the system bytes in the last four of the ten header bytes, most
                    // significant first. For example, id 0x00000102 must appear as 0,0,1,2 in
                    // bytes 6 to 9. Sequence equality also requires Data to be exactly ten bytes.
                    // Checking the second transaction shows that it got its own id and not the
                    // first one's.
                    uint id = second.TransactionId.TransactionId;
                    Assert.Equal(new[] { (byte)(id >> 24), (byte)(id >> 16), (byte)(id >> 8), (byte)id }, second.MessageHeader.Data.Skip(6));
                }
            }
            finally
            {
                active.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public void A_reply_without_an_open_transaction_is_not_delivered()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var active = new HsmsMessageTransfer(Settings(ConnectMode.ACTIVE, port));
            // The blocking collection keeps deliveries in order and lets the test wait for the
            // first of them with a timeout.
            var received = new System.Collections.Concurrent.BlockingCollection<Transaction>();
            active.MessageReceivedEvent += (s, e) => received.Add(e.Transaction);

            try
            {
                active.EnableCommunication();
                using (var peer = listener.AcceptTcpClient())
                {
                    var stream = peer.GetStream();
                    // A Select.req frame is 14 bytes: a 4-byte length of 10 followed by the
                    // 10-byte header. Read may return fewer bytes than asked for, so the loop adds
                    // each count to n until the buffer is full. Bytes 10 to 13 then hold the
                    // request's system bytes.
                    var select = new byte[14];
                    for (int n = 0; n < select.Length; n += stream.Read(select, n, select.Length - n)) { }
                    // Select.rsp (status 0) with the request's system bytes.
                    var rsp = new byte[] { 0, 0, 0, 10, 0xFF, 0xFF, 0, 0, 0, 2, select[10], select[11], select[12], select[13] };
                    // In the response, 0xFF 0xFF is the control session ID, byte 7 (zero) is the
                    // select status, byte 8 is PType 0 and byte 9 is SType 2, which marks
                    // Select.rsp.
                    stream.Write(rsp, 0, rsp.Length);
                    // The pause gives the active end time to handle the Select.rsp before the data
                    // messages follow on the same stream.
                    Thread.Sleep(500);
                    // An S1F2 (L,0) no request is waiting for, then an S1F1 for device 10.
                    var s1f2 = new byte[] { 0, 0, 0, 12, 0, 10, 1, 2, 0, 0, 0x12, 0x34, 0x56, 0x78, 0x01, 0x00 };
                    // In S1F1, 0x81 is stream 1 with the wait bit set and the system bytes are 1;
                    // with no body, its length is 10. The S1F2 has session 10, byte 1 without the
                    // wait bit, function 2 and system bytes 0x12345678. Its body 01 00 is a list
                    // header with one length byte that holds zero, which makes its length 12.
                    var s1f1 = new byte[] { 0, 0, 0, 10, 0, 10, 0x81, 1, 0, 0, 0, 0, 0, 1 };
                    stream.Write(s1f2, 0, s1f2.Length);
                    stream.Write(s1f1, 0, s1f1.Length);

                    Transaction first;
                    // The S1F2 was written first, so getting S1F1 as the first delivered
                    // transaction shows that the unmatched reply was not delivered.
                    Assert.True(received.TryTake(out first, TimeSpan.FromSeconds(15)), "nothing delivered");
                    Assert.NotNull(first);
                    Assert.True(first.Primary.IsMessage(1, 1));
                }
            }
            finally
            {
                active.Dispose();
                listener.Stop();
            }
        }

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so the log
        /// manager is shut down after every test in this class.
        /// </summary>
        public void Dispose()
        {
            // The log manager's thread is a foreground thread.
            LogManager.GetInstance().Dispose();
        }
    }
}
