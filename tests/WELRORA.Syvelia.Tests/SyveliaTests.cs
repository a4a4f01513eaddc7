/*
 * Exercises the Syvelia fiducial registration, its focus measure and the temporary
 * image-processing error on synthetic grey scenes. Scene fills a bitmap from a seeded grid of
 * random 4x4 blocks, so every call with the same arguments yields the same pixels. The tests
 * either crop a fiducial from an unshifted scene and search a shifted copy, or compare the focus
 * values of a sharp and a blurred copy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Syvelia;
using Syvelia.CV;
using WELRORA.BridgeInterfaces;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.Syvelia.Tests
{
    public class SyveliaTests
    {
        /// <summary>
        /// A scene of 4x4 pixel blocks of pseudo-random grey, moved by (dx, dy); blur averages
        /// each pixel over a (2 blur + 1) square.
        /// </summary>
        private static Bitmap Scene(int dx, int dy, int blur = 0)
        {
            // The fixed seed gives every scene the same block grid, so two scenes differ only by
            // their shift and blur.
            var random = new Random(7);
            var blocks = new int[64, 64];
            for (int i = 0; i < 64; i++)
                for (int j = 0; j < 64; j++)
                    blocks[i, j] = random.Next(256);
            var bitmap = new Bitmap(160, 120, PixelFormat.Format24bppRgb);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int sum = 0, n = 0;
                    for (int by = -blur; by <= blur; by++)
                        for (int bx = -blur; bx <= blur; bx++, n++)
                            sum += blocks[(y - dy + by + 64) / 4 % 64, (x - dx + bx + 64) / 4 % 64];
                    // With blur 2, n is 25, and the integer average softens the block edges.
                    int v = sum / n;
                    bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Through the registration that FiducialRecognitionApiImplWithSyvelia wraps (its WPF
        /// preview fields do not load under Mono), with the plug-in's factory defaults.
        /// </summary>
        [Fact]
        public void FiducialTaughtOnACropIsFoundInAShiftedCopy()
        {
            var registration = new SyveliaFiducialRegistration();
            using (Bitmap scene = Scene(0, 0))
            using (Bitmap fiducial = scene.Clone(new Rectangle(48, 32, 64, 64), scene.PixelFormat))
            using (Bitmap shifted = Scene(7, 5))
            {
                // The four numbers are the plug-in's factory defaults, passed as they stand.
                registration.setFiducial(fiducial, -2, 2, 0.1, 5);

                Assert.True(registration.getFiducial(shifted, out PointF location, out double angle, out double score, out double score2));

                // The crop's centre is (48 + 32, 32 + 32) = (80, 64), and the shift moves it by
                // (7, 5); the position is checked to zero decimal places.
                Assert.Equal(80 + 7, location.X, 0);
                Assert.Equal(64 + 5, location.Y, 0);
                // The scene is only translated, so the angle found stays near zero.
                Assert.InRange(angle, -0.2, 0.2);
                Assert.True(score > 0.974, "score " + score);
            }
        }

        [Fact]
        public void FocusValueRanksTheSharpImageAboveTheBlurredOne()
        {
            IFocusApi focus = new FocusApiImplWithSyvelia();
            using (Bitmap sharp = Scene(0, 0))
            using (Bitmap blurred = Scene(0, 0, blur: 2))
            {
                // Blurring over a 5x5 square must at least halve the focus value.
                Assert.True(focus.GetFocusValue(sharp) > 2 * focus.GetFocusValue(blurred));
            }
        }

        /// <summary>A bitmap the library cannot convert is reported as a temporary problem, which callers may retry.</summary>
        [Fact]
        public void FocusOfAnUnconvertibleBitmapIsATemporaryError()
        {
            IFocusApi focus = new FocusApiImplWithSyvelia();
            using (var bitmap = new Bitmap(64, 64, PixelFormat.Format1bppIndexed))
            {
                // A 1-bit indexed bitmap is the format used here to provoke the conversion
                // failure.
                var ex = Assert.Throws<TemporarilyImageProcessingException>(() => focus.GetFocusValue(bitmap));
                Assert.Equal((int)ImageProcessingErrors.UnableToConvertBitmap, ex.ErrorNumber);
            }
        }

        /// <summary>The temporary error is rebuilt from its serialized form, as when it crosses an application domain.</summary>
        [Fact]
        public void TemporaryErrorIsRebuiltFromItsSerializedForm()
        {
            var error = new TemporarilyImageProcessingException("Possibly temporarily conversion problem",
                ImageProcessingErrors.UnableToConvertBitmap, new Exception("Unable to convert bitmap"));
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, error);
                // Rewinding is needed because Serialize leaves the stream at its end.
                stream.Position = 0;
                var copy = Assert.IsType<TemporarilyImageProcessingException>(formatter.Deserialize(stream));
                Assert.Equal((int)ImageProcessingErrors.UnableToConvertBitmap, copy.ErrorNumber);
            }
        }

        [Fact]
        public void SearchingInABitmapSmallerThanTheFiducialIsRefused()
        {
            var registration = new SyveliaFiducialRegistration();
            using (Bitmap scene = Scene(0, 0))
            using (Bitmap fiducial = scene.Clone(new Rectangle(0, 0, 64, 64), scene.PixelFormat))
            using (Bitmap small = scene.Clone(new Rectangle(0, 0, 50, 50), scene.PixelFormat))
            {
                registration.setFiducial(fiducial);
                // The 50x50 search area is smaller than the 64x64 fiducial, so the search is
                // refused before any matching.
                var ex = Assert.Throws<SyveliaException>(() => registration.getFiducial(small, out _, out _, out _));
                Assert.Equal("Fiducial is too large for the input bitmap.", ex.Message);
            }
        }
    }
}
