/*
 * Checks that a message type added to the server's message provider after a first send can be sent
 * itself. The method completes without an assertion, so it passes as long as neither SendAsync
 * throws.
 */
using System.Threading.Tasks;
using Xunit;

namespace PRIDALIN.FabLink.Tests
{
    public class XmlSerializationProviderTests : IClassFixture<LoopbackFixture>
    {
        private readonly LoopbackFixture loopback;

        public XmlSerializationProviderTests(LoopbackFixture loopback)
        {
            this.loopback = loopback;
        }

        /// <summary>A message type made known after a first send can be sent itself.</summary>
        [Fact]
        public async Task ATypeAddedAfterAFirstSendCanBeSent()
        {
            var provider = loopback.Server.MessageProvider;
            // This first send happens before LotNote is added, which is the situation under test.
            await provider.SendAsync(new ShiftNote { Text = "early shift" });
            provider.AddMessageTypes(new[] { typeof(LotNote) });

            await provider.SendAsync(new LotNote { Lot = "L1" });
        }

        /// <summary>
        /// Plain public classes with settable string properties serve as the message payloads.
        /// </summary>
        public class ShiftNote
        {
            public string Text { get; set; }
        }

        public class LotNote
        {
            public string Lot { get; set; }
        }
    }
}
