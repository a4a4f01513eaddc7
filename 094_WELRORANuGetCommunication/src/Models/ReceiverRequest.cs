/*
 * One received chunk or one decoded frame payload, plus the service's cancellation token, as given
 * to receiver handlers.
 */
using System.Threading;

namespace WELRORA.NuGet.Communication.Models
{
    public class ReceiverRequest
    {
        public CancellationToken CancellationToken { get; set; }

        public byte[] ReceivedMessage { get; set; }

        public ReceiverRequest()
        { }
    }
}
