using System;
using System.Threading.Tasks;
using WELRORA.NuGet.Communicators.Interfaces;

namespace WELRORA.NuGet.Communicators.Models
{
    /// <summary>
    /// A communicator that reports through the handler delegates of CommunicatorServiceBase, as the
    /// device services resolve it (keyed by CommunicatorTypes).
    /// </summary>
    public interface ICommunicatorServiceBase : ICommunicator
    {
        void RegisterAsyncReceiver(Func<ReceiverRequest, Task<ReceiverResponse>> handler);

        void RegisterOnlineState(Func<OnlineStateRequest, OnlineStateResponse> handler);
    }
}
