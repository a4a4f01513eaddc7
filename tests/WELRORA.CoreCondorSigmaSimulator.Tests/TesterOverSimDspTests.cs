using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WELRORA.CoreCondorSigma;
using WELRORA.CoreCondorSigmaSimulator;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using Xunit;

namespace WELRORA.CoreCondorSigmaSimulator.Tests
{
    // Motherboard (and CoreCondorSigma) name WPF types in their signatures, so Mono cannot load them;
    // these tests take the channel beneath them: the PipeWrapper that Motherboard.AttachChannel opens
    // on "simDsp" when useSimulator is set and no USB device was found, served by 040's simulator.
    // Under Mono the pipe is read in byte mode: the events arrive back to back, as Motherboard's
    // stream parsing (communicationprotocolIsMessageBased false) takes them.
    [Collection("simDsp")]
    public class TesterOverSimDspTests : IClassFixture<SimulatorFixture>
    {
        private readonly SimulatePhysicalTester simulator;

        public TesterOverSimDspTests(SimulatorFixture fixture)
        {
            simulator = fixture.Simulator;
        }

        private sealed class Channel : IDisposable
        {
            private readonly PipeWrapper pipe = new PipeWrapper(ThreadPriority.AboveNormal, ".", "simDsp");
            private readonly List<byte> received = new List<byte>();

            public Channel()
            {
                pipe.DataReceived += (s, e) => { lock (received) received.AddRange(e.Bytes); };
            }

            public void Send(params object[] fields) =>
                pipe.WriteFile(fields.SelectMany(f => f is byte b ? new[] { b } : f is double d ? TesterBitConverter.GetBytes(d) : new[] { Convert.ToByte(f) }).ToArray());

            // Waits until the received bytes hold the event that starts with prefix followed by
            // length more bytes, and gives those bytes of its last occurrence.
            public byte[] WaitForEvent(byte[] prefix, int length)
            {
                byte[] fields = null;
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    lock (received)
                    {
                        for (int i = received.Count - prefix.Length - length; i >= 0 && fields == null; i--)
                            if (prefix.Select((p, k) => received[i + k] == p).All(x => x))
                                fields = received.Skip(i + prefix.Length).Take(length).ToArray();
                    }
                    return fields != null;
                }, TimeSpan.FromSeconds(10)), "no event " + BitConverter.ToString(prefix));
                return fields;
            }

            public void Clear()
            {
                lock (received) received.Clear();
            }

            public void Dispose() => pipe.Dispose();
        }

        // Job: after the initialize that starts the board's motion, an axis given its speed limit and
        // work area (as the tester's setup does both) and moved by the tester's move command reports
        // the target as its position.
        [Fact]
        public void MovesAnAxisAndReadsThePositionBack()
        {
            using (var channel = new Channel())
            {
                channel.Send(commandGroups.Configuration, commandGroupConfiguration.Initialize);
                channel.Send(commandGroups.Motion, commandGroupMotion.SetPropertiesLinear, MotionAxes.X, 0.05, 0.0, 0.370, MotorType.Stepper2Phase, 0.002);
                channel.Send(commandGroups.Motion, commandGroupMotion.MoveAbsPositionLinear, MotionAxes.X, 0.010, 0.05);
                var positionEvent = new[] { (byte)commandGroups.Motion, (byte)eventGroupMotion.PositionLinear, (byte)MotionAxes.X };
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    channel.Clear();
                    channel.Send(commandGroups.Motion, commandGroupMotion.SendEventOnce, MotionAxes.X, eventGroupMotion.PositionLinear);
                    return Math.Abs(TesterBitConverter.ToDouble(channel.WaitForEvent(positionEvent, 8), 0) - 0.010) < 1e-6;
                }, TimeSpan.FromSeconds(10)));
            }
        }

        // Job: the tester core asks the simulated measurement unit for its type and for the
        // configuration of its EEPROM in the driver's frames (120's BaseMUWithTypeInfo and
        // BaseMUWithEeproms: [MU, command, args]), reads the answers as the driver parses them, and
        // the link still answers after.
        [Fact]
        public void ReadsTheMeasurementUnitsTypeAndEepromConfigurationAndTheLinkStillAnswers()
        {
            using (var channel = new Channel())
            {
                byte mu = (byte)commandGroups.MU;
                channel.Send(mu, commandGroupMU.RetrieveType);
                const string type = "WELRORA.CondorSigmaMeasurementUnits.RMU";
                var typeEvent = channel.WaitForEvent(new[] { mu, (byte)eventGroupMU.Type }, 2 + type.Length);
                int i = 0;
                Assert.Equal(type, TesterBitConverter.ToString(typeEvent, ref i));

                channel.Send(mu, commandGroupMU.GetEepromConfig, MuChip.EepromAssignedToMuConfiguration);
                var config = channel.WaitForEvent(new[] { mu, (byte)eventGroupMU.EepromConfig, (byte)MuChip.EepromAssignedToMuConfiguration }, 13);
                Assert.Equal(4096u, TesterBitConverter.ToUInt32(config, 0)); // size
                Assert.Equal(4096u, TesterBitConverter.ToUInt32(config, 4)); // totally stored
                Assert.Equal(53u, TesterBitConverter.ToUInt32(config, 8)); // largest package
                Assert.Equal(0xff, config[12]); // an unwritten byte

                channel.Send(commandGroups.Generic, commandGroupGeneric.SendEventOnce, eventGroupGeneric.UserData);
                channel.WaitForEvent(new[] { (byte)commandGroups.Generic, (byte)eventGroupGeneric.UserData }, 4);
            }
        }
    }
}
