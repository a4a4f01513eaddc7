using System;
using System.Drawing;
using System.Threading.Tasks;

namespace WELRORA.NuGet.CameraService.Common.ServiceUI
{
    /// <summary>
    /// The common facade of every camera service (mock, IDS uEye, IDS peak, ...): which camera it
    /// is, opening and closing it, streaming, the field of view, and the stream of images.
    /// Each camera implementation extends it with its own members.
    /// </summary>
    public partial interface ICameraServiceUi
    {
        string GetCameraId();
        string GetCameraHandleId();
        string GetSerialNumber();
        string GetVendorName();
        string GetModelName();

        void OpenCamera(string cameraId);
        void CloseCamera();

        bool IsStreaming();
        Task ResumeStreamingAsync();
        Task PauseStreamingAsync();
        double GetActualFrameRate();

        bool HasFixedFieldOfView();
        bool IsFieldOfViewSet();
        double GetMaxFieldOfViewWidth();
        double GetMaxFieldOfViewHeight();

        /// <summary>
        /// The handler gets every new frame as its own bitmap.
        /// </summary>
        void AddOnNewImageHandler(Action<Bitmap> onNewImage);
        void RemoveOnNewImageHandler(Action<Bitmap> onNewImage);
    }
}
