/*
 * Checks Pic32Bootloader framing. Frame adds the CRC of the command and data, low byte first, and
 * wraps the bytes in SOH and EOT. The tests then unwrap a frame found partway into a receive
 * buffer, restore its escaped bytes and check its CRC. They also show that a corrupted CRC and
 * three malformed frames are refused with their own error numbers.
 */
using System.Collections.Generic;
using System.Linq;
using WELRORA.Bootloader;
using WELRORA.UtilsManaged;
using Xunit;

public class BootloaderFramingTests
{
    // The frame as 035's WrapWith_SOH_and_EOT_bytes_and_CRC builds it: command, data, CRC low byte first.
    private static List<byte> Frame(params byte[] commandAndData)
    {
        ushort crc = UtilsCRCMicrochipBootloader.CalculateCrc(commandAndData);
        var bytes = new List<byte>(commandAndData) { (byte)crc, (byte)(crc >> 8) };
        return Pic32Bootloader.WrapWith_SOH_and_EOT_bytes(bytes);
    }

    [Fact]
    public void WrappedFrameWithControlBytesUnwrapsToCommandAndCrc()
    {
        byte[] commandAndData = { 0x03, 0x01, 0x04, 0x10, 0x7F };
        List<byte> wrapped = Frame(commandAndData);

        // Tracing the first nine bytes: SOH 0x01, the command 0x03 unchanged, and the data bytes
        // 0x01, 0x04 and 0x10 each escaped with a 0x10 in front, then 0x7F unchanged. The CRC
        // bytes that follow may be escaped too, so they are not compared.
        Assert.Equal(new byte[] { 0x01, 0x03, 0x10, 0x01, 0x10, 0x04, 0x10, 0x10, 0x7F }, wrapped.Take(9));
        Assert.Equal(0x04, wrapped.Last());

        // The answer sits after other bytes in the receive buffer, as in 035's ParseMUEvent.
        byte[] received = new byte[] { 0xC8, 0x00 }.Concat(wrapped).Concat(new byte[] { 0xAA }).ToArray();
        // The start index 2 skips the two leading bytes, and the trailing 0xAA lies beyond the
        // EOT.
        byte[] unwrapped = Pic32Bootloader.Unwrap_SOH_and_EOT_bytes(received, 2, out int bytesParsed);

        // bytesParsed counts only the frame, from SOH to EOT, not the bytes around it.
        Assert.Equal(wrapped.Count, bytesParsed);
        Assert.Equal(commandAndData, unwrapped.Take(commandAndData.Length));
        // The unwrapped bytes are the command and data followed by the two CRC bytes.
        Assert.Equal(commandAndData.Length + 2, unwrapped.Length);
    }

    [Fact]
    public void BadCrcIsRefused()
    {
        List<byte> wrapped = Frame(0x02, 0x55, 0x66);
        // Index 2 is the first data byte, 0x55 after SOH and the command. Flipped it becomes 0x75,
        // which is no control byte, so only the CRC check can catch it.
        wrapped[2] ^= 0x20;

        var e = Assert.Throws<BootloaderException>(() => Pic32Bootloader.Unwrap_SOH_and_EOT_bytes(wrapped.ToArray(), 0, out _));
        Assert.Equal((int)BootloaderErrors.CrcError, e.ErrorNumber);
    }

    [Fact]
    public void FramesWithoutSohOrTooShortOrUnterminatedAreRefused()
    {
        // The first frame does not start with SOH, the second has no room for a CRC, and in the
        // third the final 0x04 is escaped by 0x10, so the frame never ends.
        byte[][] frames = { new byte[] { 0x02, 0x01, 0x04 }, new byte[] { 0x01, 0x7F, 0x04 }, new byte[] { 0x01, 0x7F, 0x10, 0x04 } };
        BootloaderErrors[] errors = { BootloaderErrors.BootloaderProtocolEror, BootloaderErrors.AnswerTooSmall, BootloaderErrors.Unspecified };
        for (int k = 0; k < frames.Length; k++)
        {
            var e = Assert.Throws<BootloaderException>(() => Pic32Bootloader.Unwrap_SOH_and_EOT_bytes(frames[k], 0, out _));
            Assert.Equal((int)errors[k], e.ErrorNumber);
        }
    }
}
