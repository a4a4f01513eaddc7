// The tester holds these services of other assemblies (WELRORA.HalconScriptRunner and
// WELRORA.CameraService.VideoRecorder, which no part of the build holds yet); the main window sets
// them from its IoC container and nothing calls members through them. Move each to its assembly
// when that assembly is built.
namespace WELRORA.HalconScriptRunner.ServiceUI
{
    /// <summary>
    /// The service that runs Halcon scripts for the image processing of the tester.
    /// </summary>
    public interface IHalconScriptRunnerServiceUi
    {
    }
}

namespace WELRORA.CameraService.VideoRecorder.ServiceUI
{
    /// <summary>
    /// The service that records videos of the camera streams.
    /// </summary>
    public interface IVideoRecordingServiceUi
    {
    }
}
