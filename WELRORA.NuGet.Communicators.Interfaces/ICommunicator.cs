using System.Threading;

namespace WELRORA.NuGet.Communicators.Interfaces
{
    /// <summary>
    /// A byte link (TCP, named pipe, serial). Received chunks go to the registered receiver.
    /// </summary>
    public interface ICommunicator
    {
        void Initialize(CancellationToken cancellationToken);

        void Send(byte[] bytes);

        void RegisterReceiver(IReceiver receiver);
    }
}
