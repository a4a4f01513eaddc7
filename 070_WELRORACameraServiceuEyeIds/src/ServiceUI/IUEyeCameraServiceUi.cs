using WELRORA.CameraService.uEyeIds.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.CameraService.uEyeIds.ServiceUI
{
    /// <summary>
    /// The camera service of IDS uEye cameras: the common camera members and the uEye extras.
    /// </summary>
    public interface IUEyeCameraServiceUi : ICameraServiceUi
    {
        PersistentMemoryModel GetSettingsFromPersistentMemory();
        void SetSaturation(int uValue, int vValue);
        int GetSaturationU();
        int GetSaturationV();
        bool SetAoi(int x, int y, int w, int h);
    }
}
