using System;
using System.Drawing;
using System.Drawing.Imaging;
using Syvelia.CV;
using Xunit;

namespace WELRORA.Syvelia.Tests
{
    public class SyveliaFiducialRegistrationTests
    {
        /// <summary>A scene of 4x4 pixel blocks of pseudo-random grey, moved right by dx.</summary>
        private static Bitmap Scene(int dx)
        {
            var random = new Random(3);
            var blocks = new int[30, 40];
            for (int i = 0; i < 30; i++)
                for (int j = 0; j < 40; j++)
                    blocks[i, j] = random.Next(256);
            var bitmap = new Bitmap(160, 120, PixelFormat.Format24bppRgb);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int v = blocks[y / 4, (x - dx + 160) % 160 / 4];
                    bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            }
            return bitmap;
        }

        /// <summary>
        /// The fiducial's template ends up against the right edge of the searched bitmap, so the
        /// best match lies on the border of the score map and has no 3x3 patch for refinement.
        /// </summary>
        [Fact]
        public void FiducialMatchedOnTheBorderOfTheScoreMapIsLocatedAtItsCentre()
        {
            var registration = new SyveliaFiducialRegistration();
            using (Bitmap scene = Scene(0))
            using (Bitmap fiducial = scene.Clone(new Rectangle(119, 40, 40, 40), scene.PixelFormat))
            using (Bitmap shifted = Scene(2))
            {
                registration.setFiducial(fiducial, -0.5, 0.5, 0.5, 1);

                Assert.True(registration.getFiducial(shifted, out PointF location, out double angle, out double score));

                Assert.Equal(119 + 20 + 2, location.X, 0);
                Assert.Equal(40 + 20, location.Y, 0);
            }
        }
    }
}
