using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.ServiceUI;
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
