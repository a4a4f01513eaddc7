/*
 * Runs the clamper service and its protocol service against a TcpListener on loopback that acts as
 * the device. Frame and ReadFrame encode and decode the link's framing so the test can check the
 * exact bytes the service sends and reply in kind. The service connects when the protocol is
 * initialised. The order of the exchange is fixed: the identification query comes first, then
 * Clamp, then Unclamp. Each of the two blocks on a worker task until the peer writes the matching
 * reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.AutoClamperProtocol.ServiceUI;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using Xunit;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>
    /// The auto clamper (over 063's protocol) on the socket client the main resolver gives
    /// (CommunicationType.Socket_Client), with a loopback peer that plays the clamper.
    /// </summary>
    public class AutoClamperTests
    {
        // The link's framing: [length of size][size, little-endian, trimmed][sum of bytes][payload].
        private static byte[] Frame(byte[] payload)
        {
            // The little-endian Int32 length is cut to 1 byte when it is at most 255 and to 2
            // bytes otherwise. A payload of 10 bytes gives the header [1, 10, sum]. The sum is
            // cast to byte, so it wraps: payload bytes 200 and 100 give 300, which is stored as
            // 44.
            var size = BitConverter.GetBytes(payload.Length).Take(payload.Length > 255 ? 2 : 1).ToArray();
            var frame = new List<byte> { (byte)size.Length };
            frame.AddRange(size);
            frame.Add((byte)payload.Sum(b => b));
            frame.AddRange(payload);
            return frame.ToArray();
        }

        /// <summary>
        /// The size bytes are copied into the low end of a zeroed 4-byte buffer, so ToInt32 reads
        /// the little-endian length with the high bytes as 0. The checksum byte is read and not
        /// checked.
        /// </summary>
        private static byte[] ReadFrame(Stream stream)
        {
            var sizeLength = Loopback.ReadExactly(stream, 1)[0];
            var size = new byte[4];
            Array.Copy(Loopback.ReadExactly(stream, sizeLength), size, sizeLength);
            Loopback.ReadExactly(stream, 1);
            return Loopback.ReadExactly(stream, BitConverter.ToInt32(size, 0));
        }

        private static void Write(Stream stream, byte[] payload)
        {
            var frame = Frame(payload);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// As the main window sets the clamper up (MainWindow.SoftwareModules.cs): the communicator and both service
        /// UIs come from the main container, registered as SigmaMainModule registers them; the
        /// protocol's Initialize starts the link, and the clamper blocks in Clamp and Unclamp until
        /// the device's result event.
        /// </summary>
        [Fact]
        public void IdentifiesTheClamperAndClampsAndUnclamps()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint for the communicator's settings.
            var clamper = new TcpListener(IPAddress.Loopback, 0);
            clamper.Start();
            var log = new TestLog();
            // The identification callback runs on the service's thread. The collection hands each
            // message to the test thread, and Loopback.Next bounds the wait.
            var identification = new BlockingCollection<string>();
            // The variable is declared outside try so that the finally block can shut the protocol
            // down even when an assertion fails partway.
            IAutoClamperProtocolServiceUi protocol = null;
            try
            {
                var mainContainer = new GenericContainerBuilder();
                mainContainer.RegisterKeyedService<SocketClientCommunicationServiceAsync, ICommunicationServiceAsync>(CommunicationType.Socket_Client);
                mainContainer.RegisterSingleInstanceService<AutoClamperProtocolServiceUi, IAutoClamperProtocolServiceUi>();
                mainContainer.RegisterSingleInstanceService<AutoClamperServiceUi, IAutoClamperServiceUi>();
                mainContainer.Build();
                // The dictionary supplies the named values that the socket client communicator is
                // built with. The port is the listener's actual port.
                var communicator = mainContainer.ResolveKeyed<ICommunicationServiceAsync>(CommunicationType.Socket_Client,
                    new Dictionary<string, object>
                    {
                        { "hostName", "127.0.0.1" },
                        { "port", ((IPEndPoint)clamper.LocalEndpoint).Port },
                        { "inBufferSize", 1024 },
                        { "numberOfSendsForManualFlush", 5 },
                    });

                protocol = mainContainer.Resolve<IAutoClamperProtocolServiceUi>();
                protocol.Initialize(communicator, log, new MainExceptionHandlerInterceptor(log));
                var autoClamper = mainContainer.Resolve<IAutoClamperServiceUi>();
                autoClamper.Initialize(protocol);
                // The target must be set before Unclamp. The value 1234 is 0x04D2, and it
                // reappears in the unclamp frame as D2 04 00 00.
                autoClamper.SetUnclampTargetPosition(1234);
                autoClamper.RegisterCallbackIdentificationMessage((company, model, serial, version) => identification.Add($"{company}|{model}|{serial}|{version}"));

                // Start already makes the listener queue the incoming connection, so accepting
                // after Initialize does not race the service's connect.
                var accept = clamper.AcceptTcpClientAsync();
                Assert.True(accept.Wait(Loopback.Timeout), "the service did not connect");
                using (var peer = accept.Result)
                {
                    var stream = peer.GetStream();
                    // With a read timeout, a service that never sends makes ReadFrame throw
                    // instead of hanging the test.
                    stream.ReadTimeout = (int)Loopback.Timeout.TotalMilliseconds;

                    // The reply is four comma-separated fields, and the callback receives them in
                    // order. GetDeviceModel then returns the second field.
                    Assert.Equal("*IDN?", Encoding.ASCII.GetString(ReadFrame(stream)));
                    Write(stream, Encoding.ASCII.GetBytes("WELRORA,AC-1,SN0815,1.2.0"));
                    Assert.Equal("WELRORA|AC-1|SN0815|1.2.0", Loopback.Next(identification));
                    Assert.Equal("AC-1", autoClamper.GetDeviceModel());

                    // Clamp: command 0x0202, version 1.0; the clamper answers with the clamping result event.
                    var clamp = Task.Run(() => autoClamper.Clamp(CancellationToken.None));
                    Assert.Equal(new byte[] { 0x02, 0x02, 1, 0 }, ReadFrame(stream));
                    // Clamp still has not returned 100 ms after its command was sent. This shows
                    // that it waits for the device's reply and does not return as soon as it has
                    // sent.
                    Assert.False(clamp.Wait(100), "Clamp returned before the result");
                    // The reply echoes the command and version bytes and adds one trailing byte.
                    Write(stream, new byte[] { 0x02, 0x02, 1, 0, 1 });
                    Assert.True(clamp.Wait(Loopback.Timeout), "Clamp did not return");

                    // Unclamp carries its target position as parameter 1, a UInt32.
                    var unclamp = Task.Run(() => autoClamper.Unclamp(CancellationToken.None));
                    // After the command bytes 02 03 and the version 1 0 come the parameter number
                    // 1, the byte 6, and then the target as four little-endian bytes.
                    Assert.Equal(new byte[] { 0x02, 0x03, 1, 0, 0x01, 6, 0xD2, 0x04, 0, 0 }, ReadFrame(stream));
                    Write(stream, new byte[] { 0x02, 0x03, 1, 0, 1 });
                    Assert.True(unclamp.Wait(Loopback.Timeout), "Unclamp did not return");
                }
            }
            finally
            {
                // Cancelling message processing, stopping communication and stopping the listener
                // ensure no thread or socket of this test outlives it.
                protocol?.CancelMessageProcessing();
                (protocol as AutoClamperProtocolServiceUi)?.StopCommunication();
                clamper.Stop();
            }
        }
    }
}
