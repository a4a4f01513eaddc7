/*
 * Drives the shared loopback client and server through variables, remote commands, acknowledges,
 * process program directories, carrier and job managers and terminal messages. Most tests
 * subscribe to an event or register a message handler and push what arrives into a
 * BlockingCollection. They then wait on it with LoopbackFixture.Next or LoopbackFixture.Within,
 * each bounded by the fixture's timeout. The fixture is shared, and no handler is ever removed, so
 * subscriptions made by one test stay attached for later ones. One test builds its own client
 * against a port with no listener. Another only builds an acknowledge from a command and sends
 * nothing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.VFLCommunication;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using PRIDALIN.FabLink.VFLCommunication.TerminalServices;
using Variable = PRIDALIN.FabLink.VFLCommunication.Variable;
using Xunit;

namespace PRIDALIN.FabLink.Tests
{
    /// <summary>
    /// IClassFixture gives every test in this class the same LoopbackFixture instance, and with it
    /// one connected client and server pair.
    /// </summary>
    public class FabLinkClientTests : IClassFixture<LoopbackFixture>
    {
        private readonly LoopbackFixture loopback;

        public FabLinkClientTests(LoopbackFixture loopback)
        {
            this.loopback = loopback;
        }

        [Fact]
        public void VariablesGoOutAndRemoteCommandsComeInAndAreAcknowledged()
        {
            // Events may be raised on other threads; the collections hand their arguments to the
            // test thread, which blocks in Next until an item arrives or the timeout fails the
            // test.
            var variables = new BlockingCollection<VariablesEventArgs>();
            var commands = new BlockingCollection<CommandEventArgs>();
            var acks = new BlockingCollection<CommandAckEventArgs>();
            loopback.Server.VariablesReceived += (s, e) => variables.Add(e);
            loopback.Server.RemoteCommandAckReceived += (s, e) => acks.Add(e);
            loopback.Client.CommandReceived += (s, e) => commands.Add(e);

            // A true return means the client accepted and sent the variable; the server's event
            // then delivers it as the first entry of Variables.
            Assert.True(loopback.Client.SendVariables(new List<Variable> { new Variable { Name = "Recipe", SemiValue = new SemiValue(SemiType.A, "R1") } }, true));
            var sent = LoopbackFixture.Next(variables).Variables[0];
            Assert.Equal(("Recipe", "R1"), (sent.Name, (string)sent.SemiValue.Value));

            // The command name and its one PPID/R1 parameter pair are set with SetValueA, so they
            // travel as ASCII values.
            var command = new RemoteCommand();
            command.SetValueA("PP-SELECT");
            var parameter = new SemiValueTuple();
            parameter.FirstValue.SetValueA("PPID");
            parameter.SecondValue.SetValueA("R1");
            command.Parameters.Add(parameter);
            Assert.True(loopback.Server.SendRemoteCommand(command));
            var received = LoopbackFixture.Next(commands).RCMD;
            Assert.Equal("PP-SELECT", received.Name);
            Assert.Equal("R1", received.Parameters[0].SecondValue.Value);

            Assert.True(loopback.Client.SendCommandAcknowledge(new RemoteCommandACK(RemoteCommandAcknowledgeCode.Ok), true));
            // The Ok code is expected to arrive as the byte value 0.
            Assert.Equal((byte)0, LoopbackFixture.Next(acks).Acknowledge.Value);
        }

        /// <summary>The tool's process program directory (S7F20) reaches the server half.</summary>
        [Fact]
        public void AProcessProgramDirectoryReachesTheServer()
        {
            var directories = new BlockingCollection<PPM_EPPDEventArgs>();
            loopback.Server.ProcessProgramDirectoryReceived += (s, e) => directories.Add(e);

#pragma warning disable CS0618 // the old S7F20 entry point is the one that uses this operation
            // The warning is switched off only around the obsolete call and back on right after
            // it.
            Assert.True(loopback.Client.SendProcessPrograms(new SemiValueList { new SemiValue(SemiType.A, "R1") }, true));
#pragma warning restore CS0618
            Assert.Equal("R1", (string)LoopbackFixture.Next(directories).EPPD[0].Value);
        }

        [Fact]
        public void ValuesThatDoNotMatchTheirFormatAreNotSent()
        {
            // An ASCII value holding a boolean, and a U1 acknowledge given the string "0", are
            // both expected to be refused with false instead of being sent.
            Assert.False(loopback.Client.SendVariables(new List<Variable> { new Variable { Name = "Flag", SemiValue = new SemiValue(SemiType.A, true) } }, true));
            Assert.False(loopback.Client.SendCommandAcknowledge(new RemoteCommandACK(SemiType.U1, "0", new List<SemiValueTuple>()), true));
        }

        [Fact]
        public void AnAcknowledgeNamesTheRefusedParameters()
        {
            var command = new RemoteCommand();
            command.SetValueA("START");
            var parameter = new SemiValueTuple();
            parameter.FirstValue.SetValueA("LOTID");
            parameter.SecondValue.SetValueA("L1");
            command.Parameters.Add(parameter);
            // The parameter's acknowledge code is set through the IRemoteCommand view.
            // CreateAcknowledgeAutomatic should then give ParameterInvalid overall and list LOTID
            // with IllegalValue.
            IRemoteCommand view = command;
            view.ParametersList[0].AcknowledgeCode = (byte)RemoteCommandParameterAcknowledgeCode.IllegalValue;

            var ack = (RemoteCommandACK)view.CreateAcknowledgeAutomatic();

            Assert.Equal((byte)RemoteCommandAcknowledgeCode.ParameterInvalid, ack.Value);
            Assert.Equal("LOTID", ack.ParametersACK[0].FirstValue.Value);
            Assert.Equal((byte)RemoteCommandParameterAcknowledgeCode.IllegalValue, ack.ParametersACK[0].SecondValue.Value);
        }

        [Fact]
        public void OpeningAPortWithoutServerFails()
        {
            var client = new VFLCommunicationClient(new LoggingListMessages());
            // Port 0 lets the system pick a free port; stopping the listener at once leaves that
            // port with nothing listening, so Open has nothing to connect to.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(client.Open("127.0.0.1", port));
            // After the failed Open, sending events also returns false.
            Assert.False(client.SendEvents(new List<string> { "E1" }, true));
        }

        /// <summary>
        /// E87 through the GEM300 carrier manager: the tool's ID read goes to the (test) host and
        /// its answer comes back; the host's ProceedWithCarrierID reaches the registered handler
        /// and is acknowledged; a service nobody registered is answered as not implemented.
        /// </summary>
        [Fact]
        public async Task CarrierManagerRequestsAndHostServicesRoundTrip()
        {
            var fromTool = new BlockingCollection<XElement>();
            loopback.Server.MessageProvider.Register<ToolToCarrierManagerMessage>(received =>
            {
                var xml = XElement.Parse(received.Message.Message);
                if (xml.Name == "Request")
                {
                    var reply = "<Reply AckCode=\"0\"><CarrierStatus CarrierID=\"C1\" CarrierIDStatus=\"1\" /></Reply>";
                    loopback.Server.MessageProvider.SendReplyAsync(received, new CarrierManagerToToolMessage { Message = reply });
                }
                fromTool.Add(xml);
            });
            var carriers = loopback.Client.GetCarrierManager();
            var proceeded = new BlockingCollection<ProceedWithCarrierRequest>();
            // The handler records the request and always answers Acknowledge, which should come
            // back to the host as AckCode 0.
            carriers.RegisterProceedWithCarrierId((r, t) => { proceeded.Add(r); return Task.FromResult(new ProceedWithCarrierResponse(CarrierAcknowledge.Acknowledge)); });

            // The token source cancels after the fixture's timeout, so a missing reply ends the
            // await instead of hanging the test.
            var read = await carriers.CarrierIdReadAsync(CarrierIdReadArguments.ForSuccess("C1", 1), new CancellationTokenSource(LoopbackFixture.Timeout).Token);
            var request = LoopbackFixture.Next(fromTool);
            Assert.Equal(("CarrierIDRead", "C1", "1"), ((string)request.Attribute("Name"), (string)request.Attribute("CarrierID"), (string)request.Attribute("PortID")));
            Assert.True(read.Acknowledge);
            Assert.Equal(CarrierIdState.WaitingForHost, read.CurrentCarrierIdState);

            // The host sends a request with DATAID 7. The tool's answer is expected to echo that
            // DATAID, so the two can be matched.
            loopback.Server.MessageProvider.SendAsync(new CarrierManagerToToolMessage { Message = "<Request Name=\"ProceedWithCarrierID\" DATAID=\"7\" CarrierID=\"C1\" PortID=\"1\" />" });
            Assert.Equal("C1", LoopbackFixture.Next(proceeded).CarrierIdentifier);
            var answer = LoopbackFixture.Next(fromTool);
            Assert.Equal(("7", "0"), ((string)answer.Attribute("DATAID"), (string)answer.Attribute("AckCode")));

            // Nothing is registered for CarrierOut, so the answer is expected to carry AckCode 1
            // and an error with code 999.
            loopback.Server.MessageProvider.SendAsync(new CarrierManagerToToolMessage { Message = "<Request Name=\"CarrierOut\" DATAID=\"8\" CarrierID=\"C1\" PortID=\"1\" />" });
            var refused = LoopbackFixture.Next(fromTool);
            Assert.Equal(("8", "1"), ((string)refused.Attribute("DATAID"), (string)refused.Attribute("AckCode")));
            Assert.Equal("999", (string)refused.Element("ErrorList").Element("Error").Attribute("Code"));
        }

        /// <summary>E40 through the GEM300 job manager: a tool that holds no process jobs lists none.</summary>
        [Fact]
        public async Task AToolWithoutProcessJobsListsNone()
        {
            // Every job manager request is answered with AckCode 0 and no job elements, which
            // should give an empty job list.
            loopback.Server.MessageProvider.Register<ToolToJobManagerMessage>(received =>
                loopback.Server.MessageProvider.SendReplyAsync(received, new JobManagerToToolMessage { Message = "<Reply AckCode=\"0\" />" }));

            var jobs = await LoopbackFixture.Within(loopback.Client.GetProcessJobManager().GetAllJobsAsync(new CancellationTokenSource(LoopbackFixture.Timeout).Token));

            Assert.Empty(jobs.Jobs);
        }

        /// <summary>Terminal messages (S10) both ways through the terminal services of the connection.</summary>
        [Fact]
        public async Task TerminalMessagesGoBothWays()
        {
            var terminal = loopback.Client.GetTerminalServices();
            var shown = new BlockingCollection<string>();
            // The client shows terminal 1 messages and accepts them, while the server answers
            // WillNotBeDisplayed. Different codes in each direction show which side produced each
            // reply.
            terminal.Register(1, r => { shown.Add(r.Text); return Task.FromResult(new TerminalMessageReply(TerminalMessageAcknowledgeCode.Accepted)); });
            loopback.Server.MessageProvider.Register<TerminalMessageRequest>(r =>
                loopback.Server.MessageProvider.SendReplyAsync(r, new TerminalMessageReply(TerminalMessageAcknowledgeCode.WillNotBeDisplayed)));

            // The request is started but not awaited yet: the test first waits for the client
            // handler to show the text, then awaits the host's reply.
            var fromHost = loopback.Server.MessageProvider.RequestAsync<TerminalMessageRequest, TerminalMessageReply>(
                new TerminalMessageRequest(1, "Operator, please check"), new CancellationTokenSource(LoopbackFixture.Timeout).Token);
            Assert.Equal("Operator, please check", LoopbackFixture.Next(shown));
            Assert.Equal(TerminalMessageAcknowledgeCode.Accepted, (await fromHost).Reply.AcknowledgeCode);

            var toHost = await LoopbackFixture.Within(terminal.SendTerminalMessage(new TerminalMessageRequest(1, "Lot done")));
            Assert.Equal(TerminalMessageAcknowledgeCode.WillNotBeDisplayed, toHost.AcknowledgeCode);
        }
    }
}
