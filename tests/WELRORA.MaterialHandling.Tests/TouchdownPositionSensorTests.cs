/*
 * Runs TouchdownPositionSensorServiceUI against LinePeer, a loopback peer whose answers come from
 * Gt2. The sensor connects through a TCP communicator registered by key in a
 * GenericContainerBuilder. The tests check the commands sent on connect, the conversion of device
 * units of 100 nm into metres, and the format of a written touchdown level.
 */
using System.Collections.Generic;
using System.Threading;
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
using WELRORA.NuGet.Communicators;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.Communicators.TCP;
using WELRORA.NuGet.GenericIocContainer;
using Xunit;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>
    /// The Keyence GT2 touchdown sensor (080) on a loopback peer, reached through the TCP
    /// communicator the main container resolves by CommunicatorTypes.TCP_CLIENT.
    /// </summary>
    public class TouchdownPositionSensorTests
    {
        private static string Gt2(string command)
        {
            switch (command)
            {
                case "SR,01,200": return "SR,01,200,GT2-P12";
                case "SR,01,216": return "SR,01,216,2.03";
                case "SR,01,065": return "SR,01,065,+000002500";
                case "MS": return "MS,01,+00012345";
                // A write such as SW,01,065,-000002500 is acknowledged with its first nine
                // characters, SW,01,065. Any other unknown command gets an ER reply that echoes
                // it.
                default: return command.StartsWith("SW,01,") ? command.Substring(0, 9) : "ER," + command + ",00";
            }
        }

        [Fact]
        public void ReadsThePositionThroughTheTcpCommunicator()
        {
            using (var gt2 = new LinePeer("\r\n", Gt2))
            {
                // The main module's container: the TCP communicator keyed as the sensor asks for it.
                var mainContainer = new GenericContainerBuilder();
                mainContainer.RegisterKeyedService<TcpClientCommunicatorService, ICommunicatorServiceBase>(CommunicatorTypes.TCP_CLIENT);
                // The keyed registration has to be in place before Build, because the sensor
                // resolves its communicator from the built container.
                mainContainer.Build();

                var sensor = new GT2PositionSensor { ModuleName = "GT2", IPAddressAsString = "127.0.0.1", CommandPort = gt2.Port, InBufferSize = 1024, MaxResponseTimeLimitInSeconds = 2 };
                var serviceUi = new TouchdownPositionSensorServiceUI();
                serviceUi.InitializePositionSensor(sensor, mainContainer, CancellationToken.None);

                // On connect the service reads type, version, position and touchdown level.
                var refresh = new List<string>();
                for (int i = 0; i < 4; i++)
                {
                    refresh.Add(Loopback.Next(gt2.Received));
                }
                // The order of these four requests is part of the check, so a change to the
                // connect sequence fails here.
                Assert.Equal(new[] { "SR,01,200", "SR,01,216", "MS", "SR,01,065" }, refresh);
                // The position is set only after the reply is handled, so the test spins until it
                // is positive or Loopback.Timeout passes.
                Assert.True(SpinWait.SpinUntil(() => sensor.CurrentTouchdownPosition > 0, Loopback.Timeout));

                // 12345 units of 100 nm.
                Assert.Equal(0.0012345, serviceUi.GetCurrentPosition(), 9);
                Assert.Equal("GT2-P12", sensor.UnitType);
                // The touchdown level +000002500 from SR,01,065 gives 2500 × 100 nm, which is
                // 0.00025 m.
                Assert.Equal(0.00025, serviceUi.GetTouchdownPosition(), 9);
            }
        }

        [Fact]
        public void ANegativeTouchdownLevelIsSentWithOneSign()
        {
            using (var gt2 = new LinePeer("\r\n", Gt2))
            {
                var mainContainer = new GenericContainerBuilder();
                mainContainer.RegisterKeyedService<TcpClientCommunicatorService, ICommunicatorServiceBase>(CommunicatorTypes.TCP_CLIENT);
                mainContainer.Build();

                var sensor = new GT2PositionSensor { ModuleName = "GT2", IPAddressAsString = "127.0.0.1", CommandPort = gt2.Port, InBufferSize = 1024, MaxResponseTimeLimitInSeconds = 2 };
                var serviceUi = new TouchdownPositionSensorServiceUI();
                serviceUi.InitializePositionSensor(sensor, mainContainer, CancellationToken.None);
                for (int i = 0; i < 4; i++)
                {
                    // The four connect requests are drained so that the next received line is the
                    // write.
                    Loopback.Next(gt2.Received);
                }

                // -0.25 mm is -2500 units of 100 nm.
                serviceUi.SetTouchdownPosition(-0.00025);

                // The level is written as one minus sign followed by nine zero-padded digits.
                Assert.Equal("SW,01,065,-000002500", Loopback.Next(gt2.Received));
            }
        }
    }
}
