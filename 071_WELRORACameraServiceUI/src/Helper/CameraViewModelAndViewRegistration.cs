using System.Collections.Generic;
using System.Windows;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CameraService.UI.Helper
{
    /// <summary>
    /// Keeps one preview view model per camera, so that every view of a camera shares its
    /// stream, focus area and drawing tool. The camera streams from the first view until
    /// CloseCameraPreviewView.
    /// </summary>
    public static class CameraViewModelAndViewRegistration
    {
        private static readonly Dictionary<ICameraServiceUi, ViewModelCameraPreview> _viewModels = new Dictionary<ICameraServiceUi, ViewModelCameraPreview>();

        /// <summary>
        /// The camera's preview view model, made on the first call; null without a camera.
        /// </summary>
        public static ViewModelCameraPreview GetCameraPreviewViewModel(ICameraServiceUi camera, IFiducialRecognitionHostWindow fiducialRecognitionHostWindow, ICameraFocusServiceUi cameraFocusService)
        {
            if (camera == null)
                return null;
            lock (_viewModels)
            {
                if (!_viewModels.TryGetValue(camera, out var viewModel))
                {
                    viewModel = new ViewModelCameraPreview(camera, fiducialRecognitionHostWindow, cameraFocusService);
                    _viewModels[camera] = viewModel;
                }
                return viewModel;
            }
        }

        /// <summary>
        /// A new preview view bound to the camera's view model, with the camera streaming.
        /// </summary>
        public static UIElement GetCameraPreviewView(ICameraServiceUi camera, IFiducialRecognitionHostWindow fiducialRecognitionHostWindow, ICameraFocusServiceUi cameraFocusService)
        {
            var viewModel = GetCameraPreviewViewModel(camera, fiducialRecognitionHostWindow, cameraFocusService);
            if (viewModel == null)
                return null;
            viewModel.StartCamera();
            return new UserControlCameraPreview { DataContext = viewModel };
        }

        /// <summary>
        /// Stops the camera's preview stream and forgets its view model.
        /// </summary>
        public static void CloseCameraPreviewView(ICameraServiceUi camera)
        {
            if (camera == null)
                return;
            ViewModelCameraPreview viewModel;
            lock (_viewModels)
            {
                if (!_viewModels.TryGetValue(camera, out viewModel))
                    return;
                _viewModels.Remove(camera);
            }
            viewModel.StopCamera();
        }
    }
}
