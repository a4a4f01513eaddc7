using System;
using System.Drawing;
using System.Drawing.Imaging;
using Syvelia.CV;
using Xunit;

namespace WELRORA.Syvelia.Tests
{
    public class SyveliaFocusTests
    {
        /// <summary>A width that is not a multiple of four pads each row, so the stride is no multiple of the width.</summary>
        [Fact]
        public void FocusIsMeasuredOnABitmapWithPaddedRows()
        {
            var random = new Random(5);
            using (var bitmap = new Bitmap(101, 60, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int v = random.Next(256);
                        bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }

                Assert.True(SyveliaFocus.getFocusValue(bitmap) > 0);
            }
        }
    }
}
