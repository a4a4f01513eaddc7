using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using WELRORA.CondorCommunication;
using Xunit;

namespace WELRORA.CondorCommunication.Tests
{
    // The older line's channel to a Condor simulator over the named pipe "simcondor": a command
    // goes out as one 12-byte packet (bus, node, 0, command, data padded with zeros) and the
    // simulator's 8-byte answer comes back. The test plays the simulator's end of the pipe.
    public class SimulatorPipeTests
    {
        [Fact]
        public async Task CommandGoesOverThePipeAsOnePacketAndTheAnswerComesBack()
        {
            byte[] answer = { 1, 2, 3, 4, 5, 6, 7, 8 };
            using (var simulator = new NamedPipeServerStream("simcondor", PipeDirection.InOut, 1, PipeTransmissionMode.Byte))
            {
                Task<byte[]> received = Task.Run(() =>
                {
                    simulator.WaitForConnection();
                    byte[] packet = new byte[12];
                    for (int n = 0; n < packet.Length;)
                    {
                        n += simulator.Read(packet, n, packet.Length - n);
                    }
                    simulator.Write(answer, 0, answer.Length);
                    simulator.Flush();
                    return packet;
                });

                ICommunicateLikeCondorExtended channel = CommunicationFactory.GetCondorCommunicationChannelUsingSimulator();
                using ((IDisposable)channel)
                {
                    byte[] reply = channel.SendCommandGetAnswer(BusAddress.NODE_BUS1, 0x30, 0x05, "move", new byte[] { 0xAA, 0xBB });

                    Assert.Equal(answer, reply);
                    Assert.Equal(new byte[] { 2, 0x30, 0, 0x05, 0xAA, 0xBB, 0, 0, 0, 0, 0, 0 }, await received);
                }
            }
        }
    }
}
