/*
 * Checks that big-endian reads of a double and a float return the written values and leave the
 * buffer unchanged, so a second read gives the same result.
 */
using System.Linq;
using WELRORA.NuGet.BinaryUtilities;
using Xunit;

namespace WELRORA.UtilsManaged.Tests
{
    public class BigEndianConversionTests
    {
        [Fact]
        public void ReadingFloatingPointValuesLeavesTheBufferAsItWas()
        {
            // The double takes 8 bytes, so the float starts at offset 8.
            byte[] buffer = BitConverterBigEndian.GetBytes(1.5).Concat(BitConverterBigEndian.GetBytes(2.25f)).ToArray();

            Assert.Equal((1.5, 2.25f), (BitConverterBigEndian.ToDouble(buffer, 0), BitConverterBigEndian.ToSingle(buffer, 8)));
            Assert.Equal((1.5, 2.25f), (BitConverterBigEndian.ToDouble(buffer, 0), BitConverterBigEndian.ToSingle(buffer, 8)));
        }
    }
}
