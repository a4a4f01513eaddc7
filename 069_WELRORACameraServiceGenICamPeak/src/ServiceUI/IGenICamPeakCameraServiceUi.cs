using System.Threading.Tasks;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.CameraService.GenICam.Peak.ServiceUI
{
    /// <summary>
    /// The camera service of IDS peak (GenICam) cameras: the common camera members, and a stop
    /// that waits until streaming has ended.
    /// </summary>
    public interface IGenICamPeakCameraServiceUi : ICameraServiceUi
    {
        Task StopStreamingAsync();
    }
}
