/*
 * Tests the IFXHPS equipment interfaces in DEMO mode and over TCP. The constructor points the
 * AssemblyConfiguration from GetConfiguration at a fresh temp demo folder and sets its Timeout.
 * Dispose sets DemoMode back to false and deletes that folder. The TCP case pairs a passive
 * interface, whose handler builds the answers, with an active one that sends requests to it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Pelrebex.HPSEAFA.XMLAdapter;
using Xunit;

namespace Pelrebex.DALVITIX.TorneMex.Tests
{
    public class EquipmentInterfaceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named demo
        /// folder.
        /// </summary>
        private readonly string demo = Path.Combine(Path.GetTempPath(), "IfxHpsDemo" + Guid.NewGuid().ToString("N"));
        private readonly AssemblyConfiguration config = AssemblyConfiguration.GetConfiguration();

        public EquipmentInterfaceTests()
        {
            Directory.CreateDirectory(demo);
            config.DemoDataPath = demo;
            config.Timeout = 10000;
        }

        /// <summary>In DEMO mode a request is filed under the demo folder and answered from its prepared response file.</summary>
        [Fact]
        public void DemoModeFilesTheRequestAndAnswersFromTheResponseFile()
        {
            // The response file is named after the request's root element, GETSTATUS, plus
            // RESPONSE.
            File.WriteAllText(Path.Combine(demo, "GETSTATUSRESPONSE.xml"), "<GETSTATUSREPLY State=\"READY\" />");
            using (var equipment = new IFXHPSActiveEquipmentInterface(true))
            {
                var response = equipment.Invoke(new IFXHPSRequest { RequestID = "R1", Message = "<GETSTATUS Lot=\"L1\" />" });

                // The request ID is echoed, and MessageName is the root element of the prepared
                // response, GETSTATUSREPLY.
                Assert.Equal(("OK", "R1", "GETSTATUSREPLY"), (response.State, response.RequestID, response.MessageName));
                // Each request leaves one Invoke_*.xml file under Invoke, and the raw message text
                // is saved unchanged under Messages.
                Assert.Single(Directory.GetFiles(Path.Combine(demo, "Invoke"), "Invoke_*.xml"));
                Assert.Equal("<GETSTATUS Lot=\"L1\" />", File.ReadAllText(Directory.GetFiles(Path.Combine(demo, "Messages")).Single()));

                // No UNKNOWNRESPONSE.xml file was prepared, so the answer is an ERROR state.
                var unknown = equipment.Invoke(new IFXHPSRequest { Message = "<UNKNOWN />" });
                Assert.Equal("ERROR", unknown.State);
            }
        }

        /// <summary>Over TCP ("EA/FA") the equipment's request reaches the passive side's handler and its answer comes back; a refusal comes back as an error.</summary>
        [Fact]
        public void RequestsOverTcpAreAnsweredByThePassiveSide()
        {
            int port = FreePort();
            // The active side is given the passive side's third argument, port, as its own second
            // argument, so the two meet on that port.
            using (var factory = new IFXHPSPassiveEquipmentInterface("127.0.0.1", 0, port))
            using (var equipment = new IFXHPSActiveEquipmentInterface("127.0.0.1", port, FreePort()))
            {
                // A command whose text contains REFUSE gets an error reply. Any other command is
                // acknowledged with its MessageID.
                factory.OnCommandWithResonse += command => command.Command.Contains("REFUSE")
                    ? new IFXHPSResponse { State = "ERROR", ErrorMessage = "lot on hold" }
                    : new IFXHPSResponse { State = "OK", Message = "<TRACKIN Ack=\"" + command.MessageID + "\" />" };

                var response = equipment.Invoke(new IFXHPSRequest { RequestID = "R2", Message = "<TRACKIN Lot=\"L2\" />" });
                // Ack="R2" shows that the request's RequestID arrives on the passive side as the
                // command's MessageID.
                Assert.Equal(("OK", "<TRACKIN Ack=\"R2\" />"), (response.State, response.Message));

                var refused = equipment.Invoke(new IFXHPSRequest { RequestID = "R3", Message = "<REFUSE />" });
                // The handler's ErrorMessage comes back unchanged with the ERROR state.
                Assert.Equal(("ERROR", "lot on hold"), (refused.State, refused.ErrorMessage));
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read and then released for the
            // interface to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            config.DemoMode = false;
            Directory.Delete(demo, true);
        }
    }
}
