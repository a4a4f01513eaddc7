/*
 * Runs a host side and an equipment side, each a GemPeer in its own application domain, against
 * each other over a loopback TCP port and checks what they log. Each test first waits until the
 * equipment, and sometimes the host, logs "COMM EnabledCommunicating", and only then sends
 * anything. After that it drives events, alarms, remote commands, limits, traces and recipes on
 * one side and waits on the other side's log. One test connects a raw TcpClient or TcpListener in
 * place of a peer to time the T5 and T7 timeouts. Disposing each PeerDomain stops its controller,
 * unloads its domain and deletes its directory.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alraro.Talranix.SecsLib.Communication.Hsms.Enums;
using Xunit;

namespace Alraro.Talranix.SecsLib.Gem.Tests
{
    public class GemLoopbackTests
    {
        [Fact]
        public void Equipment_and_host_connect_select_and_establish_communication()
        {
            // The same port serves as local and remote port for both sides. Here the passive
            // equipment listens on it and the active host connects to it.
            int port = GemPeer.FreePort();
            using (var equipment = GemPeer.Start(false, ConnectMode.PASSIVE, port))
            using (var host = GemPeer.Start(true, ConnectMode.ACTIVE, port))
            {
                // WaitFor returns null when no matching entry is logged within 15 s, so NotNull
                // fails the test on a link that never reaches this state.
                Assert.NotNull(equipment.Peer.WaitFor("COMM EnabledCommunicating", 15000));
                Assert.NotNull(host.Peer.WaitFor("COMM EnabledCommunicating", 15000));
            }
        }

        [Fact]
        public void A_refused_connect_is_retried_after_T5_and_an_unselected_link_dropped_after_T7()
        {
            int port = GemPeer.FreePort();
            // The clock starts before the peer does, so the measured time covers the refused first
            // attempt plus the T5 wait before the retry.
            var clock = Stopwatch.StartNew();
            // Nothing listens on the port yet, so this active side's first connect is refused.
            using (GemPeer.Start(false, ConnectMode.ACTIVE, port, t5: 3000))
            {
                // The port is closed at the first attempt; the next one comes T5 later.
                Thread.Sleep(500);
                // The listener is opened 500 ms in, after the first attempt has failed and well
                // before T5 (3000 ms) runs out.
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                try
                {
                    // Poll takes microseconds, so this waits up to 8 s. A listening socket turns
                    // readable when a connection is pending.
                    Assert.True(listener.Server.Poll(8000000, SelectMode.SelectRead), "no second connect");
                    // The window of 2500 to 6000 ms brackets T5 = 3000 ms plus the delay of the
                    // first attempt.
                    Assert.InRange(clock.ElapsedMilliseconds, 2500, 6000);
                    // The pending connection is accepted and closed at once; it is never selected.
                    listener.AcceptTcpClient().Close();
                }
                finally { listener.Stop(); }
            }

            port = GemPeer.FreePort();
            // A passive equipment with T7 = 2000 ms. The raw TcpClient below connects but never
            // sends Select.req.
            using (GemPeer.Start(false, ConnectMode.PASSIVE, port, t7: 2000))
            using (var client = new TcpClient())
            {
                Thread.Sleep(500);
                client.Connect(IPAddress.Loopback, port);
                // The clock restarts at connect, so it now measures only the T7 wait.
                clock.Restart();
                // No Select.req is sent: the equipment closes the connection after T7.
                client.ReceiveTimeout = 8000;
                // Read returns 0 when the remote side closes the connection. If no close came
                // within the 8000 ms ReceiveTimeout, the read would throw instead of returning.
                Assert.Equal(0, client.GetStream().Read(new byte[16], 0, 16));
                // The window of 1500 to 6000 ms brackets T7 = 2000 ms.
                Assert.InRange(clock.ElapsedMilliseconds, 1500, 6000);
            }
        }

        [Fact]
        public void Event_report_alarms_and_remote_command_pass_between_equipment_and_host()
        {
            int port = GemPeer.FreePort();
            // Roles are the reverse of the first test: the equipment connects and the host
            // listens.
            using (var equipment = GemPeer.Start(false, ConnectMode.ACTIVE, port))
            using (var host = GemPeer.Start(true, ConnectMode.PASSIVE, port))
            {
                Assert.NotNull(equipment.Peer.WaitFor("COMM EnabledCommunicating", 15000));

                // CE 100 is linked to report 10 (SV 1001 = 42) in EqConfig.xml; S6F12 ends the wait.
                Assert.True(equipment.Peer.RaiseEvent(100, 10000));
                // The host's UnhandledMessageEvent handler logs S6F11 as "S6F11 CEID <ceid> RPT
                // <rptid> V <values>", so the whole report is compared here.
                Assert.Equal("S6F11 CEID 100 RPT 10 V 42", host.Peer.WaitFor("S6F11", 5000));

                // The host logs S5F1 as SET or CLEAR depending on the high bit of ALCD, so setting
                // and clearing the same ALID give two distinct entries.
                equipment.Peer.AlarmSet(7);
                Assert.NotNull(host.Peer.WaitFor("S5F1 SET ALID 7", 10000));
                equipment.Peer.AlarmClear(7);
                Assert.NotNull(host.Peer.WaitFor("S5F1 CLEAR ALID 7", 10000));

                // HCACK 0 is the CommandHasBeenPerformed result that the equipment's
                // RemoteCommandEvent handler sets.
                Assert.Equal(0, host.Peer.RemoteCommand("START"));
                // The handler logs the command while handling S2F41, before the host's call
                // returned, so a short wait is enough.
                Assert.Equal("RCMD START", equipment.Peer.WaitFor("RCMD", 1000));
                // A command the configuration does not hold never reaches the handler.
                Assert.Equal(1, host.Peer.RemoteCommand("UNKNOWN"));
            }
        }

        [Fact]
        public void An_event_the_host_disabled_is_not_reported()
        {
            int port = GemPeer.FreePort();
            using (var equipment = GemPeer.Start(false, ConnectMode.ACTIVE, port))
            using (var host = GemPeer.Start(true, ConnectMode.PASSIVE, port))
            {
                Assert.NotNull(equipment.Peer.WaitFor("COMM EnabledCommunicating", 15000));

                // S2F37 with enable = false for CEID 100 alone. ERACK 0 means the equipment
                // accepted it.
                Assert.Equal(0, host.Peer.EnableEvent(100, false));
                // RaiseEvent returns false here: with the event disabled no S6F11 goes out, so no
                // S6F12 ends the 3 s wait.
                Assert.False(equipment.Peer.RaiseEvent(100, 3000));
                // A 1 s wait on the host's log confirms that no report arrived.
                Assert.Null(host.Peer.WaitFor("S6F11", 1000));
            }
        }

        [Fact]
        public void A_limit_id_sent_with_an_empty_boundary_pair_for_a_variable_without_limits_is_not_stored()
        {
            int port = GemPeer.FreePort();
            using (var equipment = GemPeer.Start(false, ConnectMode.ACTIVE, port))
            using (var host = GemPeer.Start(true, ConnectMode.PASSIVE, port))
            {
                Assert.NotNull(equipment.Peer.WaitFor("COMM EnabledCommunicating", 15000));

                // SV 1001 (U4) has no limits yet: LIMITID 1 is 40..50, LIMITID 2 has no boundaries.
                host.Peer.DefineLimits(1001, 1, 50, 40, 2);
                // DefineLimits awaits no reply, so the equipment's limits are polled every 100 ms
                // for up to 5 s until any show up.
                string limits = "";
                for (int i = 0; i < 50 && limits == ""; i++)
                {
                    Thread.Sleep(100);
                    limits = equipment.Peer.DefinedLimits();
                }
                // Only LIMITID 1 is stored. If LIMITID 2 had been kept, the string would list it
                // too, as "1001:1,2" or with "null".
                Assert.Equal("1001:1", limits);
            }
        }

        [Fact]
        public void A_limit_is_reported_once_when_the_value_rises_past_its_upper_boundary()
        {
            int port = GemPeer.FreePort();
            using (var equipment = GemPeer.Start(false, ConnectMode.ACTIVE, port))
            using (var host = GemPeer.Start(true, ConnectMode.PASSIVE, port))
            {
                Assert.NotNull(equipment.Peer.WaitFor("COMM EnabledCommunicating", 15000));
                // Same definition as the previous test: LIMITID 1 spans 40..50 on SV 1001 and
                // LIMITID 2 carries an empty pair.
                host.Peer.DefineLimits(1001, 1, 50, 40, 2);
                // This waits for the definition to be stored before the value changes, so the
                // monitor sees the crossing.
                for (int i = 0; i < 50 && equipment.Peer.DefinedLimits() == ""; i++)
                    Thread.Sleep(100);
                // The monitor first takes the value as it is (42), then follows its changes.
                Thread.Sleep(200);

                // SV 1001 goes from 42 to 60 (past 50), then falls to 55, still above 50.
                equipment.Peer.SetVariable(1001, 60);
                // The equipment logs a zone transition as "ZONE <VID> <LIMITID> <TransitionType>".
                // Going from 42 to 60 crosses the upper boundary of 50.
                Assert.Equal("ZONE 1001 1 LowerToUpperZone", equipment.Peer.WaitFor("ZONE", 3000));
                // 55 is still above 50, so no crossing back should follow.
                equipment.Peer.SetVariable(1001, 55);
                // The search prefix names the reverse transition, so the LowerToUpperZone entry
                // already in the log does not match it.
                Assert.Null(equipment.Peer.WaitFor("ZONE 1001 1 UpperToLowerZone", 1000));
            }
        }

        [Fact]
        public void Deleting_an_object_that_does_not_exist_is_denied()
        {
            // No host: the object service's reply is only built, not sent.
            using (var equipment = GemPeer.Start(false, ConnectMode.PASSIVE, GemPeer.FreePort()))
            {
                // OBJACK 1 comes from the object service's own reply. DeleteObject would return -1
                // if no reply were built within about 10 s.
                Assert.Equal(1, equipment.Peer.DeleteObject("CARRIER:NONE>"));
            }
        }

        [Fact]
        public void A_trace_stopped_and_started_again_before_its_next_sample_keeps_sampling()
        {
            int port = GemPeer.FreePort();
            using (var equipment = GemPeer.Start(false, ConnectMode.ACTIVE, port))
            using (var host = GemPeer.Start(true, ConnectMode.PASSIVE, port))
            {
                Assert.NotNull(equipment.Peer.WaitFor("COMM EnabledCommunicating", 15000));

                // One sample every 4 s; TOTSMP 0 stops the trace, the third request starts it again.
                Assert.Equal(0, host.Peer.TraceInitialize(1, "000004", 3, 1, 1001));
                Assert.Equal(0, host.Peer.TraceInitialize(1, "000004", 0, 1, 1001));
                Assert.Equal(0, host.Peer.TraceInitialize(1, "000004", 3, 1, 1001));
                // The sleep runs longer than one 4 s period, so the restarted trace has passed its
                // next sample time before it is counted.
                Thread.Sleep(5000);
                // One current trace means the stop followed by the restart left trace 1
                // registered.
                Assert.Equal(1, equipment.Peer.TraceCount());
            }
        }

        [Fact]
        public void A_recipe_requested_from_the_host_is_stored_under_its_name()
        {
            int port = GemPeer.FreePort();
            using (var equipment = GemPeer.Start(false, ConnectMode.ACTIVE, port))
            using (var host = GemPeer.Start(true, ConnectMode.PASSIVE, port))
            {
                Assert.NotNull(equipment.Peer.WaitFor("COMM EnabledCommunicating", 15000));
                // Start points the host's RecipeDirectory at host.Dir, so this file is the recipe
                // the host serves for PPID "LOT".
                File.WriteAllBytes(Path.Combine(host.Dir, "LOT.rcp"), new byte[] { 1, 2, 3 });

                // RequestRecipe returns the request's result followed by the recipe names the
                // equipment then holds, here just LOT.
                Assert.Equal("True LOT", equipment.Peer.RequestRecipe("LOT"));
            }
        }
    }
}
