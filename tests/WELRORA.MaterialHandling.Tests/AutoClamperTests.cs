using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WELRORA.AutoClamperProtocol.ServiceUI;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using Xunit;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>
    /// The auto-clamper protocol (063) over the socket client the main resolver gives
    /// (CommunicationType.Socket_Client), with a loopback peer that plays the clamper.
    /// </summary>
    public class AutoClamperTests
    {
        // The link's framing: [length of size][size, little-endian, trimmed][sum of bytes][payload].
        private static byte[] Frame(byte[] payload)
        {
            var size = BitConverter.GetBytes(payload.Length).Take(payload.Length > 255 ? 2 : 1).ToArray();
            var frame = new List<byte> { (byte)size.Length };
            frame.AddRange(size);
            frame.Add((byte)payload.Sum(b => b));
            frame.AddRange(payload);
            return frame.ToArray();
        }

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

        [Fact]
        public void IdentifiesTheClamperAndClampsAndUnclamps()
        {
            var clamper = new TcpListener(IPAddress.Loopback, 0);
            clamper.Start();
            var log = new TestLog();
            var results = new BlockingCollection<string>();
            var serviceUi = new AutoClamperProtocolServiceUi();
            try
            {
                var mainContainer = new GenericContainerBuilder();
                mainContainer.RegisterKeyedService<SocketClientCommunicationServiceAsync, ICommunicationServiceAsync>(CommunicationType.Socket_Client);
                mainContainer.Build();
                var communicator = mainContainer.ResolveKeyed<ICommunicationServiceAsync>(CommunicationType.Socket_Client,
                    new Dictionary<string, object>
                    {
                        { "hostName", "127.0.0.1" },
                        { "port", ((IPEndPoint)clamper.LocalEndpoint).Port },
                        { "inBufferSize", 1024 },
                        { "numberOfSendsForManualFlush", 5 },
                    });

                serviceUi.Initialize(communicator, log, new MainExceptionHandlerInterceptor(log));
                serviceUi.RegisterCallbackIdentificationMessage((company, model, serial, version) => results.Add($"id {company}|{model}|{serial}|{version}"));
                serviceUi.RegisterCallbackClampingResultEvent(ok => results.Add("clamped " + ok));
                serviceUi.RegisterCallbackUnclampingResultEvent(ok => results.Add("unclamped " + ok));
                serviceUi.StartCommunication();

                var accept = clamper.AcceptTcpClientAsync();
                Assert.True(accept.Wait(Loopback.Timeout), "the service did not connect");
                using (var peer = accept.Result)
                {
                    var stream = peer.GetStream();
                    stream.ReadTimeout = (int)Loopback.Timeout.TotalMilliseconds;

                    Assert.Equal("*IDN?", Encoding.ASCII.GetString(ReadFrame(stream)));
                    Write(stream, Encoding.ASCII.GetBytes("WELRORA,AC-1,SN0815,1.2.0"));
                    Assert.Equal("id WELRORA|AC-1|SN0815|1.2.0", Loopback.Next(results));
                    Assert.Equal("AC-1", serviceUi.GetDeviceModel());

                    // Clamp: command 0x0202, version 1.0; the clamper answers with the clamping result event.
                    serviceUi.SendClampCommandAsync().Wait(Loopback.Timeout);
                    Assert.Equal(new byte[] { 0x02, 0x02, 1, 0 }, ReadFrame(stream));
                    Write(stream, new byte[] { 0x02, 0x02, 1, 0, 1 });
                    Assert.Equal("clamped True", Loopback.Next(results));

                    // Unclamp carries its target position as parameter 1, a UInt32.
                    serviceUi.SendUnclampCommandAsync(1234).Wait(Loopback.Timeout);
                    Assert.Equal(new byte[] { 0x02, 0x03, 1, 0, 0x01, 6, 0xD2, 0x04, 0, 0 }, ReadFrame(stream));
                    Write(stream, new byte[] { 0x02, 0x03, 1, 0, 0 });
                    Assert.Equal("unclamped False", Loopback.Next(results));
                }
            }
            finally
            {
                serviceUi.CancelMessageProcessing();
                serviceUi.StopCommunication();
                clamper.Stop();
            }
        }
    }
}
