using System.Threading;

namespace WELRORA.NuGet.Communicators.Interfaces
{
    /// <summary>
    /// Gets what a communicator reads, and each change of its online state.
    /// </summary>
    public interface IReceiver
    {
        void Receive(ICommunicator communicator, byte[] data, CancellationToken cancellationToken);

        void OnlineStateChanged(ICommunicator communicator, bool online);
    }
}
