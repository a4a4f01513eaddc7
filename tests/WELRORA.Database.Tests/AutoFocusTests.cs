using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.Database.Tests
{
    public class AutoFocusTests
    {
        /// <summary>The focus value the service computes for a camera frame.</summary>
        private static double FocusValue(Bitmap frame)
        {
            Type serviceType = typeof(CameraFocusServiceUi).Assembly.GetType("WELRORA.AutoFocusService.Services.CameraFocusService");
            object service = Activator.CreateInstance(serviceType, true);
            MethodInfo focusValue = serviceType.GetMethod("GetFocusValueFromBitmap", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Bitmap) }, null);
            return (double)focusValue.Invoke(service, new object[] { frame });
        }

        /// <summary>A checkerboard of 4 px squares; blurred: each pixel the mean of its 7x7 neighbourhood.</summary>
        private static Bitmap Checkerboard(bool blurred)
        {
            const int size = 32;
            var grey = new double[size, size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    grey[y, x] = ((x / 4 + y / 4) % 2) * 255;
                }
            }
            var bitmap = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    double value = grey[y, x];
                    if (blurred)
                    {
                        double sum = 0;
                        int count = 0;
                        for (int dy = -3; dy <= 3; dy++)
                        {
                            for (int dx = -3; dx <= 3; dx++)
                            {
                                int yy = Math.Min(size - 1, Math.Max(0, y + dy));
                                int xx = Math.Min(size - 1, Math.Max(0, x + dx));
                                sum += grey[yy, xx];
                                count++;
                            }
                        }
                        value = sum / count;
                    }
                    int v = (int)Math.Round(value);
                    bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            }
            return bitmap;
        }

        [Fact]
        public void TheFocusValueRanksASharpImageAboveABlurredOne()
        {
            using (Bitmap sharp = Checkerboard(false))
            using (Bitmap blurred = Checkerboard(true))
            {
                double sharpValue = FocusValue(sharp);
                double blurredValue = FocusValue(blurred);
                Assert.True(sharpValue > 4 * blurredValue, $"sharp {sharpValue}, blurred {blurredValue}");
            }
        }

        /// <summary>A width that is not a multiple of four pads each row, so the stride is no multiple of the width.</summary>
        [Fact]
        public void FocusIsMeasuredOnABitmapWithPaddedRows()
        {
            var random = new Random(5);
            using (var bitmap = new Bitmap(101, 60, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int v = random.Next(256);
                        bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }
                }
                Assert.True(FocusValue(bitmap) > 0);
            }
        }

        /// <summary>A Z axis that moves at the commanded speed in real time until it is stopped or arrives.</summary>
        private class SimulatedZ
        {
            private readonly Stopwatch _clock = Stopwatch.StartNew();
            private double _from, _target, _speed, _startSeconds;

            public SimulatedZ(double position) { _from = _target = position; }

            public double Position
            {
                get
                {
                    double travelled = _speed * (_clock.Elapsed.TotalSeconds - _startSeconds);
                    return Math.Abs(_target - _from) <= travelled ? _target : _from + Math.Sign(_target - _from) * travelled;
                }
            }

            public void MoveTo(double target, double speed)
            {
                _from = Position;
                _startSeconds = _clock.Elapsed.TotalSeconds;
                _target = target;
                _speed = speed;
            }

            public void Stop() => MoveTo(Position, 0);
        }

        /// <summary>
        /// Autofocus from 1000 µm with a camera whose pattern loses contrast with the distance of
        /// Z from the sharp height (50 frames/s, 5 µm a frame, a 300 µm window): it ends at the
        /// sharp height both below and above its start.
        /// </summary>
        [Fact]
        public async Task AutofocusFindsASharpHeightBelowAndAboveItsStart()
        {
            foreach (double sharpMicrometer in new[] { 940.0, 1060.0 })
            {
                var z = new SimulatedZ(1000e-6);
                var moveZ = new Mock<IMoveZ>();
                moveZ.Setup(m => m.GetZPosition(It.IsAny<bool>())).Returns(() => z.Position);
                moveZ.Setup(m => m.SendMoveCommand(It.IsAny<double>(), It.IsAny<double>())).Callback<double, double>(z.MoveTo);
                moveZ.Setup(m => m.StopAllMotion()).Callback(z.Stop);

                var camera = new Mock<ICameraServiceUi>();
                double framesPerSecond = 50;
                camera.Setup(c => c.GetSerialNumber()).Returns("4103");
                camera.Setup(c => c.GetParameter(It.IsAny<GenICamParameterId>())).Returns(new GenICamParameter<double> { Value = framesPerSecond });
                camera.Setup(c => c.GetParameterValue(GenICamParameterId.AcquisitionFrameRate, out framesPerSecond)).Returns(true);
                camera.Setup(c => c.GetImageFormatSettings()).Returns(new Dictionary<ImageFormatType, ImageFormatSettings> { [ImageFormatType.Default] = new ImageFormatSettings() });
                camera.Setup(c => c.TakePictureAsync()).Returns(async () =>
                {
                    double exposureStart = z.Position;
                    await Task.Delay(20);
                    double exposed = (exposureStart + z.Position) / 2;
                    double contrast = Math.Exp(-Math.Pow((exposed * 1e6 - sharpMicrometer) / 80, 2));
                    var frame = new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    for (int y = 0; y < 32; y++)
                    {
                        for (int x = 0; x < 32; x++)
                        {
                            int v = (int)Math.Round(128 + contrast * (((x / 4 + y / 4) % 2) * 254 - 127));
                            frame.SetPixel(x, y, Color.FromArgb(v, v, v));
                        }
                    }
                    return frame;
                });

                var focus = new CameraFocusServiceUi();
                focus.Initialize();
                bool found = await focus.FindFocusAsync(camera.Object, moveZ.Object,
                    new FocusFindingModel { MaximumSearchDistance = 300e-6, DistanceBetweenConsecutiveFrames = 5e-6, FocusArea = new FocusArea { Width = 32, Height = 32 } },
                    CancellationToken.None);

                Assert.True(found, $"sharp at {sharpMicrometer} µm");
                Assert.InRange(z.Position * 1e6, sharpMicrometer - 15, sharpMicrometer + 15);
            }
        }

        [Fact]
        public void FocusSettingsSaveAndLoad()
        {
            string folder = Path.Combine(Path.GetTempPath(), "autofocus-" + Guid.NewGuid().ToString("N"));
            string focusFile = Path.Combine(folder, "FocusSettings.bin");
            string algorithmFile = Path.Combine(folder, "FocusAlgorithmSettings.bin");
            try
            {
                var saving = new CameraFocusServiceUi();
                saving.Initialize();
                saving.SetFocusSettings("4103", new FocusFindingModel { MaximumSearchDistance = 0.002, DistanceBetweenConsecutiveFrames = 0.00001 });
                saving.SetFocusArea("4103", new FocusArea { X = 10, Y = 20, Width = 300, Height = 200 });
                saving.SetNumberEntriesForTrendCalculation("4103", 7);
                saving.SaveFocusSettings(focusFile, algorithmFile);

                var loading = new CameraFocusServiceUi();
                loading.Initialize();
                loading.LoadFocusSettings(focusFile, algorithmFile);
                Assert.Equal(0.002, loading.GetMaximumSearchDistance("4103"));
                Assert.Equal(0.00001, loading.GetDistanceBetweenConsecutiveFrames("4103"));
                Assert.Equal(300, loading.GetFocusArea("4103").Width);
                Assert.Equal(7, loading.GetFocusAlgorithmSettings("4103").NumberEntriesForTrendCalculation);
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
