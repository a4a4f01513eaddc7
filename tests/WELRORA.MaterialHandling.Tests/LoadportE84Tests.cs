/*
 * Drives the load port's passive E84 hand-off through its groups, with PlcLink standing in for the
 * service and collecting what the groups send and every unsafe notification. Tests feed JSON
 * messages into GroupPLC, CompartmentCycle and GroupE84, then use WaitFor to read the E84 group's
 * outgoing messages until a passive signal reaches a wanted value, recording each signal
 * transition on the way. The last test drives E84HandoffPassive directly and collects the command
 * dictionaries from its PassiveCmds event. Each test disposes what it started, in a finally block
 * or a using block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WELRORA.ApplicationService.Models;
using WELRORA.Loadport_OHT_AGV.GroupsAndParts;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.Loadport_OHT_AGV.Service;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>
    /// The load port's passive E84 hand-off (084). The load port service and its Loadport model hold
    /// WPF fields and do not load under Mono, so the test drives the groups the service routes the
    /// PLC's JSON messages to (PLC, Cycle, E84) and takes what the E84 group sends back to the PLC.
    /// </summary>
    public class LoadportE84Tests
    {
        /// <summary>Stands in for the service where the groups call it: it keeps what they send.</summary>
        private sealed class PlcLink : ILoadportOHTAGVService
        {
            /// <summary>
            /// Blocking collections let the test thread wait, through Loopback.Next or TryTake, for
            /// items that arrive after the call that caused them.
            /// </summary>
            public readonly BlockingCollection<string> Sent = new BlockingCollection<string>();
            public readonly BlockingCollection<bool> Unsafe = new BlockingCollection<bool>();

            public void Send(string message) => Sent.Add(message);
            /// <summary>
            /// Records the flag and returns an already completed task, so the caller never waits on
            /// the test.
            /// </summary>
            public Task NotifyUnsafe(bool @unsafe) { Unsafe.Add(@unsafe); return Task.CompletedTask; }

            /// <summary>
            /// Every member other than the two Send and NotifyUnsafe overloads above throws
            /// NotSupportedException, so a group calling anything else shows up as an exception
            /// instead of passing unnoticed.
            /// </summary>
            public void InitializeLoadport(ISecsGemUsingFablinkServiceUI secsGem, ISystemStateManager systemStateManager, Loadport loadport, LoadportServiceSettings settings, CancellationToken cancellationToken) => throw new NotSupportedException();
            public void Load(CancellationToken cancellationToken) => throw new NotSupportedException();
            public void LoadToDecenter(CancellationToken cancellationToken) => throw new NotSupportedException();
            public void LoadToLeadframeLoader(CancellationToken cancellationToken) => throw new NotSupportedException();
            public void Unload(CancellationToken cancellationToken) => throw new NotSupportedException();
            public void UnloadFromDecenter(CancellationToken cancellationToken) => throw new NotSupportedException();
            public void UnloadFromLeadframeLoader(CancellationToken cancellationToken) => throw new NotSupportedException();
            public void WaitMoveMagazineToLeadframeLoaderReady(double maxWaitTime, CancellationToken cancellationToken) => throw new NotSupportedException();
            public void WaitMoveMagazineToLoadReady(double maxWaitTime, CancellationToken cancellationToken) => throw new NotSupportedException();
            public void WaitMoveMagazineToUnloadReady(double maxWaitTime, CancellationToken cancellationToken) => throw new NotSupportedException();
            public void ResetSafetyAndContinue() => throw new NotSupportedException();
            public void ResetSafetyAndStop() => throw new NotSupportedException();
            public void OnlineStateChanged(bool newState) => throw new NotSupportedException();
            public void ParseMessage(string jsonString) => throw new NotSupportedException();
            public void Receive(byte[] bytes) => throw new NotSupportedException();
            public void Send(byte[] message) => throw new NotSupportedException();
            public void SendWatchdogMessage() => throw new NotSupportedException();
            public void Test() => throw new NotSupportedException();
        }

        /// <summary>
        /// _passive keeps the last value seen for each passive signal; _changes logs only
        /// transitions, as the signal name followed by + or -. xUnit creates a new instance for
        /// each test, so neither carries over between tests.
        /// </summary>
        private readonly Dictionary<string, bool> _passive = new Dictionary<string, bool>();
        private readonly List<string> _changes = new List<string>();

        /// <summary>Takes the E84 group's messages until the passive signal has the value.</summary>
        private void WaitFor(PlcLink plc, string signal, bool value)
        {
            // The loop ends only once the signal has been seen and holds the value. If it already
            // holds that value, no message is taken.
            while (!_passive.TryGetValue(signal, out var now) || now != value)
            {
                var message = JObject.Parse(Loopback.Next(plc.Sent));
                // Each message taken is expected to carry an E84.Passive object; a message without
                // one ends the test with an exception.
                foreach (var item in (JObject)message["E84"]["Passive"])
                {
                    var on = (bool)item.Value;
                    // A signal's first appearance only sets its value. A later change is logged:
                    // L_REQ false, then true, adds "L_REQ+".
                    if (_passive.TryGetValue(item.Key, out var before) && before != on)
                    {
                        _changes.Add(item.Key + (on ? "+" : "-"));
                    }
                    _passive[item.Key] = on;
                }
            }
        }

        [Fact]
        public void HandsOffAMagazineFromTheOhtAndStopsWhenSafetyOpens()
        {
            var plc = new PlcLink();
            var cycle = new CompartmentCycle(10, 10, 10, 1, 1);
            var plcGroup = new GroupPLC(plc);
            var e84 = new GroupE84(plc, cycle, plcGroup, new GroupPC(), "E84");
            try
            {
                e84.Initialize();
                // Safety Ok comes first because the E84 group's delayed start waits for it; the
                // link then receives false on Unsafe.
                plcGroup.ParseMessage(JObject.Parse("{'Safety':{'Ok':true}}"));
                Assert.False(Loopback.Next(plc.Unsafe));
                // The port must show HO_AVBL and VS_0 before the OHT's active signals are sent.
                WaitFor(plc, "HO_AVBL", true);
                WaitFor(plc, "VS_0", true);

                // The OHT selects the port; the PLC's load cycle is ready to take a magazine.
                e84.ParseMessage(JObject.Parse("{'Active':{'CS_0':true,'VALID':true}}"));
                // With CS_0 and VALID set, the cycle's load action raises L_REQ.
                cycle.ParseMessage(JObject.Parse("{'Load':{'Action':true}}"));
                WaitFor(plc, "L_REQ", true);
                // TR_REQ from the OHT is answered with READY.
                e84.ParseMessage(JObject.Parse("{'Active':{'TR_REQ':true}}"));
                WaitFor(plc, "READY", true);
                e84.ParseMessage(JObject.Parse("{'Active':{'BUSY':true}}"));
                // Ending the load action while BUSY is set drops L_REQ.
                cycle.ParseMessage(JObject.Parse("{'Load':{'Action':false}}"));
                WaitFor(plc, "L_REQ", false);
                // COMPT, with BUSY and TR_REQ cleared, makes the port drop READY.
                e84.ParseMessage(JObject.Parse("{'Active':{'BUSY':false,'TR_REQ':false,'COMPT':true}}"));
                WaitFor(plc, "READY", false);

                // Only L_REQ and READY are compared, because other signals may also change during
                // the hand-off; the order must be exactly raise, raise, drop, drop.
                Assert.Equal(new[] { "L_REQ+", "READY+", "L_REQ-", "READY-" }, _changes.FindAll(c => c.StartsWith("L_REQ") || c.StartsWith("READY")));

                // An open safety circuit stops the hand-off: the port is no longer available.
                plcGroup.ParseMessage(JObject.Parse("{'Safety':{'Ok':false}}"));
                // Opening the safety circuit sends true to NotifyUnsafe.
                Assert.True(Loopback.Next(plc.Unsafe));
                WaitFor(plc, "HO_AVBL", false);
                // ES goes false after HO_AVBL.
                WaitFor(plc, "ES", false);
            }
            finally
            {
                // Disposing in finally releases the group even when an assertion above fails.
                e84.Dispose();
            }
        }

        [Fact]
        public void TheDelayedStartWaitsForSafetyOk()
        {
            var plc = new PlcLink();
            var plcGroup = new GroupPLC(plc);
            var e84 = new GroupE84(plc, new CompartmentCycle(10, 10, 10, 1, 1), plcGroup, new GroupPC(), "E84");
            try
            {
                e84.Initialize();
                // The start delay (3 s) passes while the safety circuit is not Ok: nothing starts.
                Assert.False(plc.Sent.TryTake(out var sent, TimeSpan.FromSeconds(4)), sent);

                plcGroup.ParseMessage(JObject.Parse("{'Safety':{'Ok':true}}"));
                WaitFor(plc, "HO_AVBL", true);
            }
            finally
            {
                e84.Dispose();
            }
        }

        [Fact]
        public void AnEsEchoInItsNormalStateKeepsTheHandOffRunning()
        {
            var plc = new PlcLink();
            var plcGroup = new GroupPLC(plc);
            var e84 = new GroupE84(plc, new CompartmentCycle(10, 10, 10, 1, 1), plcGroup, new GroupPC(), "E84");
            try
            {
                e84.Initialize();
                plcGroup.ParseMessage(JObject.Parse("{'Safety':{'Ok':true}}"));
                WaitFor(plc, "HO_AVBL", true);
                WaitFor(plc, "VS_0", true);

                // The PLC echoes the passive signals it got, ES on as in normal operation: no
                // signal changes.
                e84.ParseMessage(JObject.Parse("{'Passive':{'ES':true,'HO_AVBL':true}}"));
                // A quiet second with no outgoing message shows the echo caused no signal change.
                Assert.False(plc.Sent.TryTake(out var sent, TimeSpan.FromSeconds(1)), sent);
            }
            finally
            {
                e84.Dispose();
            }
        }

        [Fact]
        public void AResetDuringAHandOffReturnsToInit()
        {
            // Collects each command dictionary raised by PassiveCmds.
            var sent = new BlockingCollection<IDictionary<string, bool>>();
            using (var passive = new E84HandoffPassive())
            {
                passive.PassiveCmds += (sender, cmds) => sent.Add(cmds);
                passive.Initialize();
                passive.Start();
                passive.CS_0 = true;
                passive.VALID = true;
                passive.Load(true);
                // Skips dictionaries that lack L_REQ or hold it false, until one raises the load
                // request.
                while (!Loopback.Next(sent).TryGetValue("L_REQ", out var on) || !on) { }

                // Init drops the load request before the still-valid hand-off raises it again.
                passive.Reset();
                // After Reset, waits for a dictionary that holds L_REQ false, the drop made by
                // Init.
                while (!Loopback.Next(sent).TryGetValue("L_REQ", out var on) || on) { }
            }
        }
    }
}
