/*
 * Records an AVI from the mock camera's live stream and parses the file's bytes to check its
 * headers. The camera is opened through the management service and put into streaming mode.
 * Starting the recorder switches the camera to RecordingVideo, and stopping it returns the camera
 * to Streaming. The finally block pops the mode, closes all cameras and deletes the file.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.CameraService.VideoRecorder.ServiceUI;
using WELRORA.Mock.CameraService.ServiceUI;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.VideoRecorder.Tests
{
    public class VideoRecordingServiceTests
    {
        /// <summary>
        /// The tester's video recorder over the mock camera (opened as the main program opens it, on
        /// a stage, showing its scene) while it streams a live view: while recording, the camera is
        /// in its RecordingVideo mode, and the frames it streamed until the stop make an AVI whose
        /// headers give the frame rate, the frame size and the frame count, with one index entry a
        /// frame.
        /// </summary>
        [Fact]
        public async Task ARecordingOfTheMockCamerasFramesIsAReadableAvi()
        {
            var management = new WelroraCameraManagementServiceUi();
            management.Initialize(new SerializationServiceUi(), new MainLoggerInterceptor());
            ICameraServiceUi camera = management.OpenCamera("MOCK", CameraManagementApiType.Generic);
            var mockCamera = (IMockCameraServiceUi)camera;
            mockCamera.SetAxisLinear(new StageAxis(), new StageAxis());
            mockCamera.LoadBitmap(null);
            // This rate is what the frame-duration check in the header relies on.
            camera.SetDefaultFrameRate(10);
            IVideoRecordingServiceUi recorder = new VideoRecordingServiceUi();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            try
            {
                // The mode is pushed with this test as owner and popped with the same owner in the
                // finally block.
                await camera.PushCameraModeAsync(this, CameraMode.Streaming, ImageFormatType.QuarterResolutionAOI);
                await recorder.StartRecordingAsync(path, camera);
                Assert.True(recorder.IsRecording(camera));
                Assert.Equal(CameraMode.RecordingVideo, camera.GetCurrentCameraMode());
                // Half a second at 10 fps gives the recorder time to collect frames, so the frame
                // count is above zero.
                await Task.Delay(500);
                await recorder.StopRecordingAsync(camera);
                Assert.False(recorder.IsRecording(camera));
                Assert.Equal(CameraMode.Streaming, camera.GetCurrentCameraMode());

                byte[] avi = File.ReadAllBytes(path);
                Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
                // The RIFF size excludes the 8 bytes of the RIFF tag and of the size field itself.
                Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
                Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
                Assert.Equal(100000, BitConverter.ToInt32(avi, 32)); // microseconds a frame at 10 fps
                // In the AVI main header layout, offset 48 holds the total frame count, and
                // offsets 64 and 68 hold the width and height.
                int frames = BitConverter.ToInt32(avi, 48);
                int width = BitConverter.ToInt32(avi, 64);
                int height = BitConverter.ToInt32(avi, 68);
                Assert.True(frames > 0);
                Assert.Equal((480, 270), (width, height));

                int frame = RecordVideoTests.IndexOf(avi, "00db");
                // A 24-bit DIB row is padded to a multiple of 4 bytes. For 480 pixels that is 1440
                // bytes, and 270 rows give 388800, the size that follows the first 00db chunk id.
                Assert.Equal((width * 3 + 3) / 4 * 4 * height, BitConverter.ToInt32(avi, frame + 4));
                int idx1 = RecordVideoTests.IndexOf(avi, "idx1");
                // Each idx1 entry is 16 bytes, so one entry per frame makes the index size frames
                // times 16.
                Assert.Equal(frames * 16, BitConverter.ToInt32(avi, idx1 + 4));
            }
            finally
            {
                await camera.PopCameraModeAsync(this);
                management.CloseAllCameras();
                File.Delete(path);
            }
        }

        /// <summary>
        /// A plain axis with settable properties for the mock camera's stage; it reports that it
        /// moves no head.
        /// </summary>
        private class StageAxis : IAxisLinear
        {
            public double AbsPosition { get; set; }
            public double CalibrationFactor { get; set; }
            public double ScalingFactor { get; set; }
            public double Humidity { get; set; }
            public double Temperature { get; set; }
            public double WorkAreaMax { get; set; }
            public double WorkAreaMin { get; set; }
            public bool MovesHead => false;
            public string AxisName => "stage";
        }
    }
}
