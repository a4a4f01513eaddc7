/*
 * Over the shared loopback pair, checks that a process program delete handler whose task faults
 * still sends a reply to the server. That reply carries the exception's message as an error.
 */
using System.IO;
using System.Threading.Tasks;
using PRIDALIN.FabLink.VFLCommunication.PPM;
using Xunit;

namespace PRIDALIN.FabLink.Tests
{
    public class ProcessProgramManagementTests : IClassFixture<LoopbackFixture>
    {
        private readonly LoopbackFixture loopback;

        public ProcessProgramManagementTests(LoopbackFixture loopback)
        {
            this.loopback = loopback;
        }

        /// <summary>A handler whose task fails still answers the host, with an error and not an acceptance.</summary>
        [Fact]
        public async Task AFailingHandlerAnswersTheHostWithAnError()
        {
            // The handler's task is already faulted with an IOException, so the client has nothing
            // to answer with but the failure.
            loopback.Client.GetProcessProgramManagement().Register((ProcessProgramDeleteRequest request) =>
                Task.FromException<ProcessProgramDeleteReply>(new IOException("recipe store offline")));

            // Within fails the test if no reply comes within the fixture's timeout, so a lost
            // reply cannot hang the run.
            var answer = await LoopbackFixture.Within(loopback.Server.MessageProvider.RequestAsync<ProcessProgramDeleteRequest, ProcessProgramDeleteReply>(
                new ProcessProgramDeleteRequest(new[] { "R1" })));

            Assert.True(answer.HasError);
            Assert.Contains("recipe store offline", answer.Error.Message);
        }
    }
}
