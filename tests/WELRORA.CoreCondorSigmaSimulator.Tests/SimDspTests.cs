using System;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using WELRORA.CoreCondorSigmaSimulator;
using WELRORA.TesterInterface;
using WELRORA.Tests;
using Xunit;

namespace WELRORA.CoreCondorSigmaSimulator.Tests
{
    public sealed class SimulatorFixture : IDisposable
    {
        public SimulatePhysicalTester Simulator { get; } = new SimulatePhysicalTester(false);

        public void Dispose()
        {
            Simulator.Dispose();
            FreePipes();
        }

        public static void FreePipes()
        {
            // The simulator's listeners stay blocked waiting for a client after Dispose; one short
            // connection to each pipe lets them end, so the next test's simulator alone serves them.
            foreach (var name in new[] { "simDsp", "simDspForSimWaferLoader" })
            {
                try
                {
                    using (var client = new NamedPipeClientStream(".", name))
                    {
                        client.Connect(500);
                    }
                }
                catch (TimeoutException)
                {
                }
                catch (System.IO.IOException)
                {
                }
            }
        }
    }

    // Job: the simulator's start, the export the assembly launcher initializes, serves "simDsp".
    // The export implements the launcher's contract, which names WPF types: Windows only.
    [Collection("simDsp")]
    public class LaunchedSimulatorTests
    {
        // With no simulator serving "simDsp" the tester core's pipe channel gives up with the
        // TimeoutException that Motherboard.AttachChannel takes as "no simulator" (it then tries the
        // serial port).
        [Fact]
        public void WithoutASimulatorThePipeChannelTimesOut()
        {
            Assert.Throws<TimeoutException>(() => new WELRORA.CoreCondorSigma.PipeWrapper(ThreadPriority.AboveNormal, ".", "simDsp"));
        }

        [WindowsOnlyFact]
        public void TheLaunchersStartServesSimDsp()
        {
            var launchable = new LaunchableCondorSigmaSimulator();
            try
            {
                launchable.Initialize(CancellationToken.None);
                using (var client = new NamedPipeClientStream(".", "simDsp", PipeDirection.InOut))
                {
                    client.Connect(5000);
                    var query = new[] { (byte)commandGroups.Configuration, (byte)commandGroupConfiguration.SendEventOnce, (byte)eventGroupConfiguration.ProtocolVersionInfo };
                    client.Write(query, 0, query.Length);
                    var answer = new byte[2];
                    var read = client.ReadAsync(answer, 0, 2);
                    Assert.True(read.Wait(TimeSpan.FromSeconds(5)) && read.Result > 0, "no answer");
                    Assert.Equal((byte)commandGroups.Configuration, answer[0]);
                }
            }
            finally
            {
                launchable.Dispose();
                SimulatorFixture.FreePipes();
            }
        }
    }

    // The tester simulator serves the pipe "simDsp" as the Sigma's DSP board: a command is its group
    // byte (commandGroups), its command byte and the fields (TesterBitConverter), an event is the
    // group byte, the event byte and the fields; from protocol 0.3 on a big-endian 16-bit length
    // follows the event byte. A client here speaks that protocol the way the tester core does.
    // One collection: the tests of this assembly that serve the fixed pipe "simDsp" run one after the other.
    [Collection("simDsp")]
    public class SimDspTests : IClassFixture<SimulatorFixture>
    {
        private readonly SimulatePhysicalTester simulator;

        public SimDspTests(SimulatorFixture fixture)
        {
            simulator = fixture.Simulator;
        }

        private static NamedPipeClientStream Connect()
        {
            var client = new NamedPipeClientStream(".", "simDsp", PipeDirection.InOut);
            client.Connect(5000);
            return client;
        }

        private static byte[] Exchange(NamedPipeClientStream client, byte[] command, int answerLength)
        {
            client.Write(command, 0, command.Length);
            client.Flush();
            var answer = new byte[answerLength];
            for (int n = 0; n < answerLength;)
            {
                var read = client.ReadAsync(answer, n, answerLength - n);
                Assert.True(read.Wait(TimeSpan.FromSeconds(5)), $"no answer after {n} of {answerLength} bytes");
                Assert.True(read.Result > 0, "the simulator closed the pipe");
                n += read.Result;
            }
            return answer;
        }

        private static byte[] Bytes(params object[] fields) =>
            fields.SelectMany(f => f is byte b ? new[] { b } : f is ushort u ? TesterBitConverter.GetBytes(u) : TesterBitConverter.GetBytes((uint)f)).ToArray();

        // Job: a version query on "simDsp" is answered with the protocol version the simulator speaks
        // (0.2); switching to 0.3 is echoed, and from then on events carry their length.
        [Fact]
        public void VersionQueryIsAnsweredAndFromProtocol03EventsCarryTheirLength()
        {
            using (var client = Connect())
            {
                var query = Bytes((byte)commandGroups.Configuration, (byte)commandGroupConfiguration.SendEventOnce, (byte)eventGroupConfiguration.ProtocolVersionInfo);
                var versionEvent = Bytes((byte)commandGroups.Configuration, (byte)eventGroupConfiguration.ProtocolVersionInfo);
                Assert.Equal(versionEvent.Concat(Bytes((ushort)0, (ushort)2)), Exchange(client, query, 6));

                var switchTo03 = Bytes((byte)commandGroups.Configuration, (byte)commandGroupConfiguration.SwitchProtocolVersion, (ushort)0, (ushort)2, (ushort)0, (ushort)3);
                var answer = Exchange(client, switchTo03, 6 + 8);
                Assert.Equal(versionEvent.Concat(Bytes((ushort)0, (ushort)3)), answer.Take(6));
                Assert.Equal(versionEvent.Concat(Bytes((ushort)6, (ushort)0, (ushort)3)), answer.Skip(6));

                var backTo02 = Bytes((byte)commandGroups.Configuration, (byte)commandGroupConfiguration.SwitchProtocolVersion, (ushort)0, (ushort)3, (ushort)0, (ushort)2);
                Assert.Equal(versionEvent.Concat(Bytes((ushort)6, (ushort)0, (ushort)2)), Exchange(client, backTo02, 8 + 6).Take(8));
            }
        }

        // Job: the wafer loader's simulator tells the tester simulator, over "simDspForSimWaferLoader",
        // that a 12 inch wafer lies on the wafer table, and takes it away again.
        [Fact]
        public void WaferLoaderSimulatorPutsAWaferOnTheTable()
        {
            using (var waferTable = new WELRORA.ControlWaferTableSimulator.ControlWaferTableSimulator())
            {
                waferTable.Connect();
                waferTable.Simulate12InchWaferInSystem(true);
                Assert.True(SpinWaitUntil(() => simulator.Wafer12InchPresent));
                waferTable.Simulate12InchWaferInSystem(false);
                Assert.True(SpinWaitUntil(() => !simulator.Wafer12InchPresent));
            }
        }

        private static bool SpinWaitUntil(Func<bool> condition) =>
            System.Threading.SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5));

        // A byte-mode pipe (Mono) hands over commands written back to back in one read: the second
        // command is still found after the first.
        [Fact]
        public void CommandsThatArriveTogetherAreParsedOneAfterTheOther()
        {
            using (var client = Connect())
            {
                var setUserData = Bytes((byte)commandGroups.Generic, (byte)commandGroupGeneric.SetUserData, 0x12345678u);
                var askUserData = Bytes((byte)commandGroups.Generic, (byte)commandGroupGeneric.SendEventOnce, (byte)eventGroupGeneric.UserData);
                Assert.Equal(Bytes((byte)commandGroups.Generic, (byte)eventGroupGeneric.UserData, 0x12345678u),
                    Exchange(client, setUserData.Concat(askUserData).ToArray(), 6));
            }
        }

        // A command the simulator does not know, in a known group or in an unknown one, is refused with
        // the generic CommandNotImplemented event naming the group and command bytes.
        [Fact]
        public void UnknownCommandsAreRefused()
        {
            using (var client = Connect())
            {
                var refused = Bytes((byte)commandGroups.Generic, (byte)eventGroupGeneric.CommandNotImplemented);
                Assert.Equal(refused.Concat(Bytes((byte)commandGroups.Motion, (byte)0xEE)), Exchange(client, Bytes((byte)commandGroups.Motion, (byte)0xEE), 4));
                Assert.Equal(refused.Concat(Bytes((byte)99, (byte)5)), Exchange(client, Bytes((byte)99, (byte)5), 4));
            }
        }
    }
}
