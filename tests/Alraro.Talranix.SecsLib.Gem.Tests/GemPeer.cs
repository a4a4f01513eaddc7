using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Communication;
using Alraro.Talranix.SecsLib.Communication.Hsms.Enums;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.Behavior;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.ObjectServices;

namespace Alraro.Talranix.SecsLib.Gem.Tests
{
    /// <summary>
    /// One side (host or equipment) of a loopback link: a GemController in its own application
    /// domain. The state models are singletons and the role is the process-wide IsHost setting,
    /// so each side needs a domain of its own (the library's MarshalByRefObject hosting design).
    /// The peer writes what its controller reports into a log the test waits on.
    /// </summary>
    public class GemPeer : MarshalByRefObject
    {
        private GemController gem;
        private readonly List<string> log = new List<string>();

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Writes the side's HSMS settings file (127.0.0.1 only) and starts its controller in a
        /// new domain; T5/T7 in milliseconds.
        /// </summary>
        public static PeerDomain Start(bool isHost, ConnectMode mode, int port, uint t5 = 1000, uint t7 = 1000)
        {
            string dir = Path.Combine(Path.GetTempPath(), "gemtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var comm = new CommunicationSettings { CommType = SecsCommType.Hsms };
            comm.HsmsParam.ConnectMd = mode;
            comm.HsmsParam.LocalPort = port;
            comm.HsmsParam.RemoteIp = "127.0.0.1";
            comm.HsmsParam.RemotePort = port;
            comm.HsmsParam.ReplyTo = 5000;
            comm.HsmsParam.SeperationsTo = t5;
            comm.HsmsParam.NotSelectedTo = t7;
            comm.Save(Path.Combine(dir, "EqComm.xml"));

            string baseDir = Path.GetDirectoryName(typeof(GemPeer).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain(isHost ? "host" : "equipment", null,
                new AppDomainSetup { ApplicationBase = baseDir });
            var peer = (GemPeer)domain.CreateInstanceAndUnwrap(typeof(GemPeer).Assembly.FullName, typeof(GemPeer).FullName);
            var side = new PeerDomain { Domain = domain, Peer = peer, Dir = dir };
            try
            {
                // Each side works on its own copy, since S2F37 and S2F33 save the configuration.
                // Its recipes are kept in its own directory.
                File.WriteAllText(Path.Combine(dir, "EqConfig.xml"), File.ReadAllText(Path.Combine(baseDir, "EqConfig.xml"))
                    .Replace("<EquipmentConfiguration ", "<EquipmentConfiguration RecipeDirectory=\"" + dir + "\" "));
                peer.Run(isHost, Path.Combine(dir, "EqConfig.xml"), Path.Combine(dir, "EqComm.xml"));
            }
            catch
            {
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
                throw;
            }
            return side;
        }

        /// <summary>
        /// Runs inside the peer's domain: the settings a GemCC.exe.config would give.
        /// </summary>
        public void Run(bool isHost, string eqConfig, string commConfig)
        {
            Settings.Default["IsHost"] = isHost;
            Settings.Default["EqConfigFile"] = eqConfig;
            Settings.Default["CommConfig"] = commConfig;
            gem = new GemController();
            gem.CommStateChangedEvent += (s, e) => Add("COMM " + e.State);
            gem.ZoneTransitionEvent += (s, e) => Add("ZONE " + e.VID + " " + e.LimitId + " " + e.TransitionType);
            gem.RemoteCommandEvent += (s, e) =>
            {
                Add("RCMD " + e.RemoteCommand.Rcmd);
                e.Result = HostCommandAcknowledge.CommandHasBeenPerformed;
            };
            // The host's side of S6F11 and S5F1: log and acknowledge.
            gem.UnhandledMessageEvent += (s, e) =>
            {
                if (e.Primary is EventReportSendMessage ers)
                {
                    Add("S6F11 CEID " + ers.Ceid + " " + string.Join(" ", ers.ReportList.Select(r => "RPT " + r.Rptid + " V " + string.Join(",", r.V))));
                    e.Secondary = EventReportAcknowledgeMessage.Create(0);
                }
                else if (e.Primary is AlarmReportSendMessage ars)
                {
                    Add("S5F1 " + ((ars.Alcd.Data[0] & 0x80) != 0 ? "SET" : "CLEAR") + " ALID " + ars.Alid.ToString());
                    e.Secondary = AlarmReportAcknowledgeMessage.Create(new BinaryItem((byte)0));
                }
            };
        }

        private void Add(string entry)
        {
            lock (log) { log.Add(entry); Monitor.PulseAll(log); }
        }

        /// <summary>
        /// Waits until an entry starting with the text is logged.
        /// </summary>
        public string WaitFor(string start, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (log)
            {
                while (true)
                {
                    string hit = log.FirstOrDefault(l => l.StartsWith(start));
                    TimeSpan left = end - DateTime.Now;
                    if (hit != null || left <= TimeSpan.Zero)
                        return hit;
                    Monitor.Wait(log, left);
                }
            }
        }

        public bool RaiseEvent(uint ceid, uint waitMs) { return gem.RaiseEvent(ceid, waitMs); }
        public void SetVariable(uint vid, uint value) { gem.SetVariable(vid, new UInt4Item(value)); }
        public void AlarmSet(uint alid) { gem.AlarmSet(alid); }
        public void AlarmClear(uint alid) { gem.AlarmClear(alid); }

        /// <summary>
        /// Host side: sends S2F41 and returns HCACK, or -1 without a reply.
        /// </summary>
        public int RemoteCommand(string rcmd)
        {
            var msg = HostCommandSendMessage.Create(new ListItem(new AsciiItem(rcmd), new ListItem()));
            var reply = gem.SendMessage(msg, 10000) as HostCommandAcknowledgeMessage;
            return reply == null ? -1 : reply.Hcack.Data[0];
        }

        /// <summary>
        /// Host side: sends S2F37 for one event and returns ERACK, or -1 without a reply.
        /// </summary>
        public int EnableEvent(uint ceid, bool enable)
        {
            var msg = EnableDisableEventReportMessage.Create(new ListItem(new BooleanItem(enable), new ListItem(new UInt4Item(ceid))));
            var reply = gem.SendMessage(msg, 10000) as EnableDisableEventReportAckMessage;
            return reply == null ? -1 : reply.Erack.Data[0];
        }

        /// <summary>
        /// Host side: sends S2F23 for one status variable and returns TIAACK, or -1 without a reply.
        /// </summary>
        public int TraceInitialize(uint trid, string period, uint totalSamples, uint groupSize, uint svid)
        {
            var msg = TraceInitializeSendMessage.Create(new ListItem(new UInt4Item(trid), new AsciiItem(period),
                new UInt4Item(totalSamples), new UInt4Item(groupSize), new ListItem(new UInt4Item(svid))));
            var reply = gem.SendMessage(msg, 10000) as TraceInitializeAcknowledgeMessage;
            return reply == null ? -1 : reply.Tiaack.Data[0];
        }

        /// <summary>
        /// Host side: sends S2F45 for one VID, LIMITID lid with its upper and lower boundary and
        /// LIMITID emptyLid with an empty boundary pair. No reply is awaited.
        /// </summary>
        public void DefineLimits(uint vid, byte lid, uint upper, uint lower, byte emptyLid)
        {
            var limits = new ListItem(new ListItem(new UInt1Item(lid), new ListItem(new UInt4Item(upper), new UInt4Item(lower))),
                new ListItem(new UInt1Item(emptyLid), new ListItem()));
            var body = new ListItem(new UInt4Item(1), new ListItem(new Item[] { new ListItem(new UInt4Item(vid), limits) }));
            gem.SendMessage(Message.Parse(2, 45, body.ToBinary(), MessageDirection.HostToEquipment), 1000);
        }

        /// <summary>
        /// Equipment side: the defined limits as VID:LIMITID,... ("null" for an entry without a limit).
        /// </summary>
        public string DefinedLimits()
        {
            return string.Join(" ", gem.GetDefinedLimits().Select(v => v.VID + ":" + string.Join(",", v.Limits.Select(l => l.Value == null ? "null" : l.Key.ToString()))));
        }

        /// <summary>
        /// Equipment side: hands an S14F11 for one object to the object service, as the message
        /// handler does, and returns the OBJACK of its reply, or -1 without one.
        /// </summary>
        public int DeleteObject(string objSpec)
        {
            var body = new ListItem(new AsciiItem(objSpec), new ListItem());
            var t = new Transaction(new MessageIdentifier(), Message.Parse(14, 11, body.ToBinary(), MessageDirection.HostToEquipment), new TransactionItem(1));
            ((IMessageConsumer)OssObjectService.Instance).PostSecsMessage(t);
            for (int i = 0; i < 100 && t.Secondary == null; i++)
                Thread.Sleep(100);
            return t.Secondary == null ? -1 : Convert.ToInt32(((ListItem)((ListItem)t.Secondary.Item)[1])[0].ToString());
        }

        public int TraceCount() { return gem.GetCurrentTraces().Count; }

        /// <summary>
        /// Equipment side: asks the host for a recipe (S7F5) and returns the recipe names then held.
        /// </summary>
        public string RequestRecipe(string ppid)
        {
            return gem.RequestProcessProgram(ppid) + " " + string.Join(",", gem.GetRecipeNames());
        }

        public void Stop()
        {
            gem.Dispose();
            LogManager.GetInstance().Dispose();
        }
    }

    /// <summary>
    /// The test's handle on a peer: stops its controller and unloads its domain.
    /// </summary>
    public class PeerDomain : IDisposable
    {
        public AppDomain Domain;
        public GemPeer Peer;
        public string Dir;

        public void Dispose()
        {
            try { Peer.Stop(); }
            finally
            {
                AppDomain.Unload(Domain);
                Directory.Delete(Dir, true);
            }
        }
    }
}
