using System;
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

                Assert.True(connected.Wait(TimeSpan.FromSeconds(20)), "no TCP connection");
                active.SendMessage(new Transaction(MessageIdentifier.SecsCommunication, AreYouThereRequestMessage.Create(), active));

                Assert.True(replied.Wait(TimeSpan.FromSeconds(15)), "no S1F2 reply");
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

        public void Dispose()
        {
            // The log manager's thread is a foreground thread.
            LogManager.GetInstance().Dispose();
        }
    }
}
