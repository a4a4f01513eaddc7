/*
 * Writes an integer, a text and a time with TesterBitConverter and reads them back in sequence
 * with a shared ref index, and checks that a text whose length prefix runs past the end of the
 * message is refused.
 */
using System;
using System.Linq;
using Xunit;

namespace WELRORA.TesterInterface.Tests
{
    public class TesterBitConverterTests
    {
        [Fact]
        public void MessageFieldsRoundTripWithBigEndianIntegersAndLengthPrefixedText()
        {
            var time = new DateTime(2024, 3, 1, 14, 5, 9);
            var message = TesterBitConverter.GetBytes(0x01020304)
                .Concat(TesterBitConverter.GetBytes("Sigma"))
                .Concat(TesterBitConverter.GetBytes(time)).ToArray();

            // 0x01020304 is written big-endian as 1, 2, 3, 4. "Sigma" follows with a two-byte
            // big-endian length prefix, 0, 5.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 5 }, message.Take(6));
            Assert.Equal(0x01020304, TesterBitConverter.ToInt32(message, 0));
            // The index starts after the 4-byte integer. Each read advances it past its field, so
            // after the time it equals the message length.
            int i = 4;
            Assert.Equal("Sigma", TesterBitConverter.ToString(message, ref i));
            Assert.Equal(time, TesterBitConverter.ToDateTime(message, ref i));
            Assert.Equal(message.Length, i);
        }

        [Fact]
        public void TextLongerThanTheMessageIsRefused()
        {
            // Only the 2-byte prefix and 3 of the 5 announced characters remain. From index 4 only
            // one byte is left, not even a whole prefix.
            var message = TesterBitConverter.GetBytes("Sigma").Take(5).ToArray();
            int i = 0;
            Assert.Throws<BitconverterParseStringException>(() => TesterBitConverter.ToString(message, ref i));
            i = 4;
            Assert.Throws<BitconverterParseStringException>(() => TesterBitConverter.ToString(message, ref i));
        }
    }
}
