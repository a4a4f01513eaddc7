/*
 * Exercises the camera management service with its mock camera, and with a uEye id that cannot be
 * opened. The streaming tests write a 100 by 100 red PNG to the temp folder and load it as the
 * mock's scene. They then push a streaming mode and collect each new frame in a blocking
 * collection that SceneCornerAt polls. A stub axis lets a test move the stage while streaming, and
 * the finally blocks pop the mode, close all cameras and delete the scene file.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.Mock.CameraService.ServiceUI;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.CameraService.Tests
{
    public class CameraManagementTests
    {
        /// <summary>
        /// Each test gets its own management service, initialised with a serialization service and
        /// a logger before any camera is opened.
        /// </summary>
        private static ICameraManagementServiceUi StartManagement()
        {
            var management = new WelroraCameraManagementServiceUi();
            management.Initialize(new SerializationServiceUi(), new MainLoggerInterceptor());
            return management;
        }

        /// <summary>
        /// As the main program does: "MOCK" opened as a Generic camera, a streaming mode pushed.
        /// The field of view is not calibrated (1 x 1), so with the stage at 0 the scene's top
        /// left corner sits at the frame centre (960, 540), and 0.1 further on X it sits 192
        /// pixels further right.
        /// </summary>
        [Fact]
        public async Task MockCameraStreamsTheSceneUnderTheStage()
        {
            ICameraManagementServiceUi management = StartManagement();
            // The cast to IMockCameraServiceUi gives access to the mock's scene, axis and
            // frame-rate setters.
            var camera = (IMockCameraServiceUi)management.OpenCamera("MOCK", CameraManagementApiType.Generic);
            // Kept so the test can move the stage along X later. The second axis stays at 0.
            var stageX = new StageAxis();
            camera.SetAxisLinear(stageX, new StageAxis());
            string scene = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var red = new Bitmap(100, 100))
            {
                using (Graphics graphics = Graphics.FromImage(red))
                {
                    graphics.Clear(Color.Red);
                }

                red.Save(scene, ImageFormat.Png);
            }

            camera.LoadBitmap(scene);
            camera.SetDefaultFrameRate(25);
            // Frames arrive from the camera side. The blocking collection hands them to the test
            // thread, which waits for them in SceneCornerAt.
            var frames = new BlockingCollection<Bitmap>();
            camera.AddOnNewImageHandler(frames.Add);
            try
            {
                await camera.PushCameraModeAsync(this, CameraMode.Streaming, ImageFormatType.FullResolution);

                Assert.Equal("MOCK", camera.GetSerialNumber());
                // The corner is expected at (960, 540). The check samples 2 pixels inside it at
                // (962, 542) for red, and (957, 537) outside it for white.
                Assert.True(SceneCornerAt(frames, 962, 542), "scene corner at the frame centre");
                stageX.AbsPosition = 0.1;
                // Moving 0.1 on X shifts the corner 192 pixels to (1152, 540), so the red sample
                // is at (1155, 542) and the white one at (1150, 537).
                Assert.True(SceneCornerAt(frames, 1155, 542), "scene corner follows the stage");
            }
            finally
            {
                // Runs even when an assertion fails, so the stream stops, the camera closes and
                // the temp scene is removed.
                await camera.PopCameraModeAsync(this);
                management.CloseAllCameras();
                File.Delete(scene);
            }
        }

        /// <summary>
        /// With the stage still, a new OffsetX shifts the streamed scene: 50 pixels further into
        /// the scene puts its corner 50 pixels further left.
        /// </summary>
        [Fact]
        public async Task MockCameraShowsAnOffsetChangedWhileTheStageIsStill()
        {
            ICameraManagementServiceUi management = StartManagement();
            var camera = (IMockCameraServiceUi)management.OpenCamera("MOCK", CameraManagementApiType.Generic);
            camera.SetAxisLinear(new StageAxis(), new StageAxis());
            string scene = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var red = new Bitmap(100, 100))
            {
                using (Graphics graphics = Graphics.FromImage(red))
                {
                    graphics.Clear(Color.Red);
                }

                red.Save(scene, ImageFormat.Png);
            }

            camera.LoadBitmap(scene);
            camera.SetDefaultFrameRate(25);
            var frames = new BlockingCollection<Bitmap>();
            camera.AddOnNewImageHandler(frames.Add);
            try
            {
                await camera.PushCameraModeAsync(this, CameraMode.Streaming, ImageFormatType.FullResolution);
                Assert.True(SceneCornerAt(frames, 962, 542), "scene corner at the frame centre");

                camera.SetParameterValue(GenICamParameterId.OffsetX, 50L);

                // An OffsetX of 50 moves the corner to 960 - 50 = 910, sampled at 912 for red and
                // at 907 for white.
                Assert.True(SceneCornerAt(frames, 912, 542), "scene corner follows the offset");
            }
            finally
            {
                await camera.PopCameraModeAsync(this);
                management.CloseAllCameras();
                File.Delete(scene);
            }
        }

        /// <summary>
        /// The settings file keeps the parameters: a value changed after saving is back after
        /// loading.
        /// </summary>
        [Fact]
        public async Task CameraSettingsFileRestoresTheParameters()
        {
            ICameraServiceUi camera = StartManagement().OpenCamera("MOCK", CameraManagementApiType.Generic);
            // The GUID folder does not exist yet, so the final Directory.Delete succeeds only if
            // SaveSettings created it.
            string settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "settings.json");
            camera.SetParameterValue(GenICamParameterId.ExposureTime, 1234.5);
            camera.SaveSettings(settingsFile);
            camera.SetParameterValue(GenICamParameterId.ExposureTime, 10.0);

            await camera.LoadSettingsAsync(settingsFile);

            camera.GetParameterValue(GenICamParameterId.ExposureTime, out double exposureTime);
            Assert.Equal(1234.5, exposureTime);
            Directory.Delete(Path.GetDirectoryName(settingsFile), true);
        }

        /// <summary>
        /// Without the uEye SDK no uEye camera is listed, and an id that is no uEye device id is
        /// refused before any device is touched; nothing is opened.
        /// </summary>
        [Fact]
        public void UnknownUEyeCameraIsRefused()
        {
            ICameraManagementServiceUi management = StartManagement();

            Assert.False(management.GetConnectedCameras().ContainsKey(CameraManagementApiType.IdsUEye));
            // The id UNKNOWN fails with FormatException, and the opened list stays empty
            // afterwards.
            Assert.Throws<FormatException>(() => management.OpenCamera("UNKNOWN", CameraManagementApiType.IdsUEye));
            Assert.Empty(management.GetOpenedCameras());
        }

        /// <summary>
        /// Returns true for the first frame that is red at (x, y) and white at (x - 5, y - 5).
        /// Frames taken before a stage or offset change are simply consumed. It gives up after 10
        /// seconds, or when no frame arrives within 1 second, and disposes every frame it takes.
        /// </summary>
        private static bool SceneCornerAt(BlockingCollection<Bitmap> frames, int x, int y)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end && frames.TryTake(out Bitmap frame, 1000))
            {
                using (frame)
                {
                    if (frame.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()
                        && frame.GetPixel(x - 5, y - 5).ToArgb() == Color.White.ToArgb())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A bare IAxisLinear whose values are only stored. The tests change only AbsPosition,
        /// which the mock follows when placing the scene.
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
