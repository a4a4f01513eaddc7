/*
 * Over the shared loopback pair, checks that a terminal message handler whose task faults still
 * answers the server. The acknowledge code it sends says the text will not be displayed.
 */
using System;
using System.Threading.Tasks;
using PRIDALIN.FabLink.VFLCommunication.TerminalServices;
using Xunit;

namespace PRIDALIN.FabLink.Tests
{
    public class TerminalServicesTests : IClassFixture<LoopbackFixture>
    {
        private readonly LoopbackFixture loopback;

        public TerminalServicesTests(LoopbackFixture loopback)
        {
            this.loopback = loopback;
        }

        /// <summary>A terminal handler whose task fails still answers the host: the text will not be displayed.</summary>
        [Fact]
        public async Task AFailingHandlerAnswersThatTheTextWillNotBeDisplayed()
        {
            // The handler is registered under 2, the same number the request below carries.
            loopback.Client.GetTerminalServices().Register(2, request =>
                Task.FromException<TerminalMessageReply>(new InvalidOperationException("display gone")));

            var answer = await LoopbackFixture.Within(loopback.Server.MessageProvider.RequestAsync<TerminalMessageRequest, TerminalMessageReply>(
                new TerminalMessageRequest(2, "Operator, please check")));

            Assert.Equal(TerminalMessageAcknowledgeCode.WillNotBeDisplayed, answer.Reply.AcknowledgeCode);
        }
    }
}
