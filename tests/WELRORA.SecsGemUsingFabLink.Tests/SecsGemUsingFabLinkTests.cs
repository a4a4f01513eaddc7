/*
 * Drives the SECS/GEM service end to end against one shared FabLinkLoopback fixture: the host side
 * acts through loopback.Server (status information, remote commands, terminal and process program
 * requests), and the equipment side through loopback.Client, Carriers, ProcessJobs, Substrates and
 * Terminal. What arrives is read back from the fixture's recorded queues: Log, Acks, TesterCalls,
 * ToolRequests and TesterRecipes. Eventually is given a condition on state that arrives
 * asynchronously. Next is given a queue and a predicate, and the test asserts on the entry it
 * returns. Because every test uses the same fixture, control and process state carry over between
 * tests, so each test sets the state it needs and puts back what it changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.VFLCommunication;
using PRIDALIN.FabLink.VFLCommunication.PPM;
using PRIDALIN.FabLink.VFLCommunication.TerminalServices;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Services;
using Xunit;
using static WELRORA.SecsGemUsingFabLink.Tests.FabLinkLoopback;

namespace WELRORA.SecsGemUsingFabLink.Tests
{
    /// <summary>
    /// Putting the class in the FabLinkLoopback collection lets xUnit inject the shared fixture and
    /// run this collection's tests one after another.
    /// </summary>
    [Collection(nameof(FabLinkLoopback))]
    public class SecsGemUsingFabLinkTests
    {
        private readonly FabLinkLoopback loopback;

        public SecsGemUsingFabLinkTests(FabLinkLoopback loopback)
        {
            this.loopback = loopback;
        }

        [Fact]
        public void ConnectsThroughFabLinkAndGoesOnline()
        {
            Assert.True(loopback.Impl.Online);
            // The log fills asynchronously after connecting, so the test waits for at least three
            // entries and then compares the first three in order: going OnlineLocal, reporting
            // Idle, then the ProcessingStateChange collection event.
            Eventually(() => loopback.Log.Count >= 3);
            Assert.Equal(new[] { "OnlineLocal", "ProcessState=Idle", nameof(GemCollectionEvent.ProcessingStateChange) }, loopback.Log.Take(3));
        }

        [Fact]
        public void AConnectionThatFailsLeavesTheServiceOffline()
        {
            // FreePort gives a port where nothing listens, so initialization through the client
            // service fails and the new implementation stays neither initialized nor Online.
            var impl = loopback.NewImpl(FreePort());
            new SecsGemUsingFablinkCommunicationClientService().InitializeSecsGemUsingFablinkCommunicationClientService(impl);

            Assert.False(impl.initialized);
            Assert.False(impl.Online);
        }

        [Fact]
        public void RemoteCommandsReachTheMachineAndAreAcknowledged()
        {
            // The host first puts the connection into OnlineRemote, and the machine is set to
            // Idle, so the job commands below are accepted.
            GoOnlineRemote();
            loopback.Client.ChangeProcessState(ProcessState.Idle);

            // PP-SELECT with PPID R1 is acknowledged Ok and reaches the tester as
            // SelectRecipeForExecution, with the recipe name as its second argument.
            Send("PP-SELECT", ("PPID", "R1"));
            Assert.Equal((byte)RemoteCommandAcknowledgeCode.Ok, Next(loopback.Acks, a => true));
            Assert.Equal("R1", Next(loopback.TesterCalls, c => c.Name == "SelectRecipeForExecution").Arguments[1]);

            // START is acknowledged WillPerfomLater, and its SLOTNUMBERS value "3" reaches
            // ExecuteSelectedRecipe in the dictionary argument under the key SlotNumbers.
            Send("START", ("SLOTNUMBERS", "3"));
            Assert.Equal((byte)RemoteCommandAcknowledgeCode.WillPerfomLater, Next(loopback.Acks, a => true));
            var start = Next(loopback.TesterCalls, c => c.Name == "ExecuteSelectedRecipe");
            Assert.Equal("3", ((IDictionary<string, string>)start.Arguments[1])["SlotNumbers"]);

            // For STOP, the Abort call and the Ok acknowledge are read from separate queues.
            Send("STOP");
            Next(loopback.TesterCalls, c => c.Name == "Abort");
            Assert.Equal((byte)RemoteCommandAcknowledgeCode.Ok, Next(loopback.Acks, a => true));
        }

        /// <summary>While the machine processes it refuses new work; a command it does not know is answered as such.</summary>
        [Fact]
        public void RefusedRemoteCommandsAreAnsweredWithTheRefusal()
        {
            GoOnlineRemote();
            // While the machine is Processing, selecting a recipe is refused with Rejected.
            loopback.Client.ChangeProcessState(ProcessState.Processing);

            Send("PP-SELECT", ("PPID", "R2"));
            Assert.Equal((byte)RemoteCommandAcknowledgeCode.Rejected, Next(loopback.Acks, a => true));

            // CALIBRATE is not a known command, so the answer is CommandNotExist.
            Send("CALIBRATE");
            Assert.Equal((byte)RemoteCommandAcknowledgeCode.CommandNotExist, Next(loopback.Acks, a => true));
            // Idle is restored so that later tests on the shared fixture start from an idle
            // machine.
            loopback.Client.ChangeProcessState(ProcessState.Idle);
        }

        [Fact]
        public async Task CarrierProcessJobAndSubstrateNotificationsGoOut()
        {
            // Carrier presence goes out as a LoadPortSensorsChanged tool request for port 1.
            Assert.True(await loopback.Carriers.LoadPortCarrierPresentAsync());
            Assert.Equal("1", (string)Next(loopback.ToolRequests, r => (string)r.Attribute("Event") == "LoadPortSensorsChanged").Attribute("PortID"));

            // The Processing state of job PJ1 goes out as a StateChange request whose Object
            // element carries ToState 3.
            Assert.True(await loopback.ProcessJobs.StateChangeAsync("PJ1", ProcessJobState.Processing, CancellationToken.None));
            Assert.Equal("3", (string)Next(loopback.ToolRequests, r => (string)r.Attribute("Name") == "StateChange").Element("Object").Attribute("ToState"));

            // An empty per-slot list of host substrate identifiers is set before the read. The
            // test only checks that a request whose name starts with SubstrateIdRead goes out.
            loopback.Impl.HostSubstrateIdentifiersPerSlot = new List<(int, string)>();
            await loopback.Substrates.SubstrateIdReadAsync("W1", 1, CancellationToken.None);
            // Requests without a Name attribute give null, which is replaced by an empty string so
            // that StartsWith does not throw.
            Next(loopback.ToolRequests, r => ((string)r.Attribute("Name") ?? string.Empty).StartsWith("SubstrateIdRead"));
        }

        /// <summary>
        /// A carrier that comes without a bind is not held against the slot map of the carrier
        /// before it: each read slot map goes out.
        /// </summary>
        [Fact]
        public async Task TheNextCarriersSlotMapGoesOutWithoutABindInBetween()
        {
            // Carrier C1 sends its slot map and carrier C2 follows with no bind in between. Both
            // reads must succeed, and each must produce its own SlotMapRead request.
            loopback.Impl.CarrierIdentifier = "C1";
            Assert.True(await loopback.Carriers.ReadAndSendSlotMapAsync(new List<string> { "Slot01", "" }));
            Next(loopback.ToolRequests, r => (string)r.Attribute("Name") == "SlotMapRead");

            loopback.Impl.CarrierIdentifier = "C2";
            Assert.True(await loopback.Carriers.ReadAndSendSlotMapAsync(new List<string> { "Slot01", "Slot02" }));
            Next(loopback.ToolRequests, r => (string)r.Attribute("Name") == "SlotMapRead");
        }

        /// <summary>Recipe variables set on one job stay with it when the host creates the next job.</summary>
        [Fact]
        public async Task AJobKeepsItsRecipeVariablesWhenTheNextJobIsCreated()
        {
            var jobs = loopback.ProcessJobs;
            // The first job is created with LotId L0, and the host then sets it to L1. A second
            // job is then created with its own LotId, L2.
            var first = new SubstrateJobCreateRequest("PJ-V1", JobRecipeMethod.RecipeOnly, "R1") { Substrates = { "W1" }, RecipeParameters = { new RecipeParameter("LotId", "L0") } };
            Assert.True((await jobs.OnCreateProcessJobAsync(first, CancellationToken.None)).Acknowledge);
            var set = new SetRecipeVariableRequest("PJ-V1") { RecipeParameters = { new RecipeParameter("LotId", "L1") } };
            Assert.True((await jobs.OnSetRecipeVariableFromHostAsync(set, CancellationToken.None)).Acknowledge);

            var next = new SubstrateJobCreateRequest("PJ-V2", JobRecipeMethod.RecipeOnly, "R2") { Substrates = { "W2" }, RecipeParameters = { new RecipeParameter("LotId", "L2") } };
            Assert.True((await jobs.OnCreateProcessJobAsync(next, CancellationToken.None)).Acknowledge);

            // Item5 of the first job's entry must still hold L1, so creating PJ-V2 must not
            // overwrite PJ-V1's recipe variables.
            Assert.Equal("L1", jobs.CarrierAndRecipeAndSlotsCountAndMetaDataByProcessJob.Single(j => j.Item1 == "PJ-V1").Item5["LotId"]);
        }

        [Fact]
        public async Task TerminalMessagesGoBothWays()
        {
            // The host sends a terminal message with id 0, waiting at most MaxWait. The equipment
            // accepts it and keeps the text in LastMessageFromHost.
            var fromHost = await loopback.Server.MessageProvider.RequestAsync<TerminalMessageRequest, TerminalMessageReply>(
                new TerminalMessageRequest(0, "Operator, please check"), new CancellationTokenSource(MaxWait).Token);
            Assert.Equal(TerminalMessageAcknowledgeCode.Accepted, fromHost.Reply.AcknowledgeCode);
            Assert.Equal("Operator, please check", loopback.Impl.LastMessageFromHost);

            // A host-side handler that replies Accepted is registered first; without it, the
            // equipment's SendMessage would get no reply.
            loopback.Server.MessageProvider.Register<TerminalMessageRequest>(r =>
                loopback.Server.MessageProvider.SendReplyAsync(r, new TerminalMessageReply(TerminalMessageAcknowledgeCode.Accepted)));
            Assert.Equal(TerminalMessageAcknowledgeCode.Accepted, await loopback.Terminal.SendMessage("Lot done"));
        }

        [Fact]
        public async Task RecipesAreUploadedAndDownloaded()
        {
            // One token bounds both the download and the upload, so the whole exchange must finish
            // within MaxWait.
            var token = new CancellationTokenSource(MaxWait).Token;
            // Downloading R7 with bytes 1, 2, 3 is accepted and stores them in the tester's
            // recipes. The upload query below must return the same bytes.
            var download = await loopback.Server.MessageProvider.RequestAsync<UnformattedProcessProgramTransferRequest, UnformattedProcessProgramTransferReply>(
                new UnformattedProcessProgramTransferRequest("R7", new byte[] { 1, 2, 3 }), token);
            Assert.Equal(ProcessProgramTransferAcknowledgeCode.Accepted, download.Reply.AcknowledgeCode);
            Assert.Equal(new byte[] { 1, 2, 3 }, loopback.TesterRecipes["R7"]);

            var upload = await loopback.Server.MessageProvider.RequestAsync<UnformattedProcessProgramQueryRequest, UnformattedProcessProgramQueryReply>(
                new UnformattedProcessProgramQueryRequest("R7"), token);
            Assert.Equal(new byte[] { 1, 2, 3 }, upload.Reply.Content);
        }

        /// <summary>
        /// The host reports Selected, Communicating and OnlineRemote. The status arrives
        /// asynchronously, so the helper waits until the implementation's ControlState string reads
        /// OnlineRemote.
        /// </summary>
        private void GoOnlineRemote()
        {
            loopback.Server.SendStatusInformation(new StatusInformation(ConnectionState.Selected, CommunicationState.Communicating, ActualControlState.OnlineRemote, SpoolState.Undefined, false, 0));
            Eventually(() => loopback.Impl.ControlState == ActualControlState.OnlineRemote.ToString());
        }

        /// <summary>
        /// Builds a remote command from its name and each Name/Value pair, one SemiValueTuple per
        /// pair, and asserts only that sending succeeded. The acknowledge is read afterwards by the
        /// caller from Acks.
        /// </summary>
        private void Send(string command, params (string Name, string Value)[] parameters)
        {
            var remoteCommand = new RemoteCommand();
            remoteCommand.SetValueA(command);
            foreach (var (name, value) in parameters)
            {
                var parameter = new SemiValueTuple();
                parameter.FirstValue.SetValueA(name);
                parameter.SecondValue.SetValueA(value);
                remoteCommand.Parameters.Add(parameter);
            }
            Assert.True(loopback.Server.SendRemoteCommand(remoteCommand));
        }
    }
}
