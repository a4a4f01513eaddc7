using System.Threading.Tasks;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.CameraService.VideoRecorder.ServiceUI
{
    /// <summary>
    /// The service that records videos of the camera streams, one recording per camera.
    /// </summary>
    public interface IVideoRecordingServiceUi
    {
        /// <summary>
        /// Starts recording the stream of <paramref name="camera"/> to <paramref name="filePath"/>.
        /// </summary>
        Task StartRecordingAsync(string filePath, ICameraServiceUi camera);

        /// <summary>
        /// Stops the recording of <paramref name="camera"/> and completes its file.
        /// </summary>
        Task StopRecordingAsync(ICameraServiceUi camera);

        bool IsRecording(ICameraServiceUi camera);
    }
}
