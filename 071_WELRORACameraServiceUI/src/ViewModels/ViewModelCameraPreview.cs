using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.CameraService.UI.Helper;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CameraService.UI.ViewModels
{
    /// <summary>
    /// The view model of the camera preview (UserControlCameraPreview): the camera's frames as an
    /// image, the focus area drawn over it, the selected drawing tool and, with a fiducial
    /// recognition host window, whether the fiducial is found in the frame. One per camera, see
    /// CameraViewModelAndViewRegistration.
    /// </summary>
    public class ViewModelCameraPreview : BindableBase
    {
        private readonly IFiducialRecognitionHostWindow _fiducialRecognitionHostWindow;
        private readonly object _streamingLock = new object();
        private bool _cameraStarted;
        /// <summary>
        /// A BitmapSource; kept as object so that the focus-area logic of this class loads
        /// where WPF is absent.
        /// </summary>
        private object _bitmapImage;
        private DrawingTool _selectedDrawingTool;
        private FocusArea _focusArea;
        private bool _isFocusAreaVisible;
        private bool _fiducialRecognized;

        public ViewModelCameraPreview(ICameraServiceUi camera, IFiducialRecognitionHostWindow fiducialRecognitionHostWindow, ICameraFocusServiceUi cameraFocusService)
        {
            Camera = camera;
            _fiducialRecognitionHostWindow = fiducialRecognitionHostWindow;
            CameraFocusService = cameraFocusService;
        }

        public ICameraServiceUi Camera { get; }

        public ICameraFocusServiceUi CameraFocusService { get; }

        /// <summary>
        /// The newest frame; null clears the preview (e.g. while the image format changes).
        /// </summary>
        public BitmapSource BitmapImage
        {
            get => (BitmapSource) _bitmapImage;
            set => SetProperty(ref _bitmapImage, value);
        }

        public DrawingTool SelectedDrawingTool
        {
            get => _selectedDrawingTool;
            set => SetProperty(ref _selectedDrawingTool, value);
        }

        /// <summary>
        /// The focus area in image pixels; set through EvaluateFocusArea.
        /// </summary>
        public FocusArea FocusArea
        {
            get => _focusArea;
            private set => SetProperty(ref _focusArea, value);
        }

        public bool IsFocusAreaVisible
        {
            get => _isFocusAreaVisible;
            set => SetProperty(ref _isFocusAreaVisible, value);
        }

        public bool FiducialRecognized
        {
            get => _fiducialRecognized;
            private set => SetProperty(ref _fiducialRecognized, value);
        }

        public event EventHandler FocusAreaChanged;

        /// <summary>
        /// Raised when a new focus area has been drawn.
        /// </summary>
        public event EventHandler FocusAreaRedrawn;

        public void AddOnFocusAreaChangedHandler(EventHandler onFocusAreaChanged)
        {
            FocusAreaChanged += onFocusAreaChanged;
        }

        public void RemoveOnFocusAreaChangedHandler(EventHandler onFocusAreaChanged)
        {
            FocusAreaChanged -= onFocusAreaChanged;
        }

        /// <summary>
        /// Takes the focus area and shows it when it has a size; FocusAreaChanged is raised only
        /// for another area.
        /// </summary>
        public void EvaluateFocusArea(FocusArea focusArea)
        {
            IsFocusAreaVisible = focusArea != null && focusArea.Width > 0 && focusArea.Height > 0;
            if (FocusArea == focusArea)
                return;
            FocusArea = focusArea;
            FocusAreaChanged?.Invoke(this, EventArgs.Empty);
        }

        public void FocusAreaRedrawCompleted()
        {
            FocusAreaRedrawn?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribes to the camera's frames and asks it to stream; a second call does nothing.
        /// </summary>
        public void StartCamera()
        {
            lock (_streamingLock)
            {
                if (_cameraStarted)
                    return;
                _cameraStarted = true;
            }
            Camera.AddOnNewImageHandler(OnNewImage);
            Camera.PushCameraModeAsync(this, CameraMode.Streaming, Camera.GetDefaultImageFormat()).ConfigureAwait(false);
        }

        /// <summary>
        /// Ends this preview's stream request and frame subscription.
        /// </summary>
        public void StopCamera()
        {
            lock (_streamingLock)
            {
                if (!_cameraStarted)
                    return;
                _cameraStarted = false;
            }
            Camera.RemoveOnNewImageHandler(OnNewImage);
            Camera.PopCameraModeAsync(this).ConfigureAwait(false);
        }

        /// <summary>
        /// Each subscriber gets its own bitmap, which is disposed here once converted.
        /// </summary>
        private void OnNewImage(Bitmap bitmap)
        {
            try
            {
                using (bitmap)
                {
                    if (_fiducialRecognitionHostWindow?.ShowFiducial == true && Camera.IsFieldOfViewSet())
                    {
                        Camera.GetCurrentPixelSizes(out double pixelSizeX, out double pixelSizeY);
                        FiducialRecognized = _fiducialRecognitionHostWindow.AnalyzeBitmap(bitmap, Camera, pixelSizeX, pixelSizeY,
                            out _, out _, out _, out _, out _, out _);
                    }
                    var frame = bitmap.ConvertBitmapToBitmapSource();
                    frame.Freeze();
                    BitmapImage = frame;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
