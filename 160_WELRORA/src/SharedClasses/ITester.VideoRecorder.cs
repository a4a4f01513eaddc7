using WELRORA.CameraService.VideoRecorder.ServiceUI;

namespace WELRORA.SharedClasses
{
    public partial interface ITester
    {
        /// <summary>
        /// Records the camera stream while a measurement runs (the test screen starts it before
        /// the test and stops it after).
        /// </summary>
        IVideoRecordingServiceUi VideoRecorder { get; }
    }
}
