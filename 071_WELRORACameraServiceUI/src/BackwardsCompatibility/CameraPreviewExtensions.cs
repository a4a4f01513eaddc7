using System.Windows;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.CameraService.UI.Helper;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CameraService.UI.BackwardsCompatibility
{
    /// <summary>
    /// The old per-camera view calls (ICameraApi.GetUIElementCameraPreview) on the
    /// new camera service.
    /// </summary>
    public static class CameraPreviewExtensions
    {
        /// <summary>
        /// A preview of the camera sharing the camera's preview view model; the camera streams.
        /// </summary>
        public static UIElement GetUiElementCameraPreview(this ICameraServiceUi camera, ICameraFocusServiceUi cameraFocusService = null, IFiducialRecognitionHostWindow fiducialRecognitionHostWindow = null)
        {
            return CameraViewModelAndViewRegistration.GetCameraPreviewView(camera, fiducialRecognitionHostWindow, cameraFocusService);
        }
    }
}
