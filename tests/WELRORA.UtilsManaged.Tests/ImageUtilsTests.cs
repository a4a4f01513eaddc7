/*
 * Checks that a 4-bit indexed format, which uses half a byte per pixel, reports one byte per
 * pixel.
 */
using System.Drawing.Imaging;
using Xunit;

namespace WELRORA.UtilsManaged.Tests
{
    public class ImageUtilsTests
    {
        [Fact]
        public void FourBitIndexedPixelTakesAtMostOneByte()
        {
            Assert.Equal(1, ImageUtils.GetBytesPerPixel(PixelFormat.Format4bppIndexed));
        }
    }
}
