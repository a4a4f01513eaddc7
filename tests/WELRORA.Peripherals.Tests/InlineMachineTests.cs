using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WELRORA.Hermes;
using Xunit;

namespace WELRORA.Peripherals.Tests
{
    // SmemaImpl and HermesImpl hold a WPF field and do not load under Mono; their hand-offs are
    // tested here through what lies beneath them: the mock board's SMEMA neighbours and the Hermes
    // TCP server.
    public class InlineMachineTests
    {
        [Fact]
        public void MockOutputDrivesTheUplineMachineWhoseBoardShowsOnAnInput()
        {
            var io = new MockIo(simulateSmema: true);
            // The mock upline machine starts with a board waiting (input I2).
            Assert.True(io.Board.GetInputPortByPinDescription("I2").Read());

            // O1 "this machine is ready": the upline machine puts its board on (T3 = 0).
            io.Board.WriteDigitalOutput(0, true);

            Assert.False(io.Board.ReadDigitalInput(1));
        }

        [Fact]
        public void MockPinsAreFoundByTheirDescriptionOnly()
        {
            var io = new MockIo();

            Assert.Equal(1, io.Board.GetInputPortByPinDescription("I2").Index());
            Assert.Equal(7, io.Board.GetOutputPortByPinDescription("O8").Index());
            // An output name asked for as input, an unknown pin and no name give no pin.
            Assert.Null(io.Board.GetInputPortByPinDescription("O2"));
            Assert.Null(io.Board.GetInputPortByPinDescription("I9"));
            Assert.Null(io.Board.GetOutputPortByPinDescription(""));
            // Without SMEMA simulation an output is only stored.
            io.Board.WriteDigitalOutput(1, true);
            Assert.True(io.Output(2));
            Assert.False(io.Board.ReadDigitalInput(0));
        }

        [Fact]
        public void SmemaBoardHandOffToTheMockDownlineMachine()
        {
            var io = new MockIo(simulateSmema: true);
            var readyInput = io.Board.GetInputPortByPinDescription("I1");
            var ready = new System.Collections.Generic.List<bool>();
            readyInput.DigitalInputChanged += (s, e) => { lock (ready) ready.Add(e.Value); };
            Assert.False(readyInput.Read());

            // O2 "board available": the downline machine gets ready to take it (T2).
            io.Board.WriteDigitalOutput(1, true);
            Assert.True(readyInput.Read());

            // Board gone: the downline machine is busy processing (T8), then ready again (T9).
            new Thread(() => io.Board.WriteDigitalOutput(1, false)).Start();
            Assert.True(MockIo.WaitFor(() => { lock (ready) return ready.Count == 3; }));
            lock (ready) Assert.Equal(new[] { true, false, true }, ready);
        }

        [Fact]
        public void HermesServerHandsOverWithAPeerOnLoopback()
        {
            var server = new ConvenienceClassTcpServer { NameOtherEntity = "Downline machine", Port = 50102 };
            var cancellation = new CancellationTokenSource();
            try
            {
                server.Initialize(cancellation.Token);
                using (var peer = new TcpClient())
                {
                    peer.Connect(IPAddress.Loopback, 50102);
                    Assert.True(MockIo.WaitFor(() => server.Online));

                    server.Send(Encoding.UTF8.GetBytes("<Hermes><RevokeBoardAvailable /></Hermes>"));
                    var bytes = new byte[100];
                    peer.ReceiveTimeout = 10000;
                    int n = peer.GetStream().Read(bytes, 0, bytes.Length);
                    Assert.Equal("<Hermes><RevokeBoardAvailable /></Hermes>", Encoding.UTF8.GetString(bytes, 0, n));
                }
                // The peer went away: the server waits for the next one.
                Assert.True(MockIo.WaitFor(() => !server.Online));
            }
            finally
            {
                cancellation.Cancel();
                // The cancelled loop still waits in AcceptTcpClient: one more peer lets it end, so
                // no thread is left blocked in accept when the test domain unloads.
                using (var last = new TcpClient())
                {
                    last.Connect(IPAddress.Loopback, 50102);
                }
            }
        }
    }
}
