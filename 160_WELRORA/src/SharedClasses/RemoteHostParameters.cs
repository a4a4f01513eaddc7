using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// The remote client an automation runs for; remoteHost is the same object when it is a full
    /// remote host (SECS/GEM), otherwise null.
    /// </summary>
    public class RemoteHostParameters
    {
        public IRemoteOnline RemoteOnline { get; set; }

        public IRemoteHost remoteHost
        {
            get { return RemoteOnline as IRemoteHost; }
        }
    }
}
