// The old per-camera calls (ICameraApi.GetUIElementCameraParameters, ICameraApi.GetPixelSizes) on the new camera service.
using System.Windows;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.CameraService.UI.BackwardsCompatibility
{
    public static class CameraParametersExtensions
    {
        /// <summary>
        /// The camera parameters panel: the brightness controls (gain, exposure time, frame rate) of the camera.
        /// </summary>
        public static UIElement GetUiElementCameraParameters(this ICameraServiceUi camera)
        {
            return new UserControlCameraParameters
            {
                Content = new UserControlCameraImageBrightness { DataContext = new ViewModelCameraImageBrightness(camera) }
            };
        }

        /// <summary>
        /// Size of one pixel in the current image format (width and height), as the camera service reports it.
        /// </summary>
        public static void GetPixelSizes(this ICameraServiceUi camera, out double pixelSizeX, out double pixelSizeY)
        {
            camera.GetCurrentPixelSizes(out pixelSizeX, out pixelSizeY);
        }
    }
}
