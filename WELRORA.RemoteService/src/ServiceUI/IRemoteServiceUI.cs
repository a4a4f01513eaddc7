using WELRORA.SigmaInterfaces;

namespace WELRORA.RemoteService.ServiceUI
{
    /// <summary>
    /// The remote service as an application service: the main window gives it the remote host and
    /// hands it to the tester (IRemoteService).
    /// </summary>
    public interface IRemoteServiceUI : IRemoteService
    {
    }
}
