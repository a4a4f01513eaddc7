/*
 * Frames bootloader messages for a PIC32 link. Wrapping surrounds a payload with SOH and EOT, and
 * puts a DLE before any payload byte that equals one of those three control values. Unwrapping
 * starts at a given offset and reverses that escaping. It then checks a two-byte CRC stored just
 * before the closing EOT and reports how many input bytes the frame used. Protocol failures are
 * raised as BootloaderException, which carries a BootloaderErrors code under the bootloader error
 * category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Bootloader
{
    [Serializable]
    public class BootloaderException : WELRORAApplicationException
    {
#pragma warning disable 1591
        /// <summary>
        /// Each constructor that takes an error code passes this category to the base class,
        /// together with the code cast to int.
        /// </summary>
        const ErrorCategory errorCategory = ErrorCategory.BootloaderException;
#pragma warning restore 1591

        public BootloaderException()
            : base()
        {
        }

        public BootloaderException(string message, BootloaderErrors error)
            : base(message, errorCategory, (int)error)
        {

        }
        public BootloaderException(string message, BootloaderErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {

        }

        protected BootloaderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    [ErrorCategory(ErrorCategory.BootloaderException)]
    public enum BootloaderErrors
    {
#pragma warning disable 1591
        Unspecified = 0,
        HexFileNotSpecified,
        HexFilecannotBeOpened,
        NotErased,
        VerificationFailed,
        ProtocolError,
        BootloaderProtocolEror,
        AnswerTooSmall,
        CrcError,
        DSP_Pic32InternalError,
        /// <summary>
        /// These names reuse the values of earlier members, so either spelling yields the same
        /// integer code.
        /// </summary>
        Programm_Called_without_filename = HexFileNotSpecified,
        Programm_cannot_open_file = HexFilecannotBeOpened,
        Erase_error = NotErased,
        Verify_cannot_verify = VerificationFailed,
#pragma warning restore 1591
    };

    enum SpecialCharacters : byte
    {
        SOH = 1,
        EOT = 4,
        DLE = 16,
    };

    public static class Pic32Bootloader
    {
        /// <summary>
        /// Example: payload {0x10, 0x05} becomes {0x01, 0x10, 0x10, 0x05, 0x04}, and an empty
        /// payload yields just SOH followed by EOT. No checksum is added here.
        /// </summary>
        public static List<byte> WrapWith_SOH_and_EOT_bytes(List<byte> data)
        {
            List<byte> wrappedData = new List<byte>();
            wrappedData.Add((byte)SpecialCharacters.SOH);

            for (int j = 0; j < data.Count; j++)
            {
                byte ch = data[j];
                switch ((SpecialCharacters)ch)
                {
                    case SpecialCharacters.SOH:
                    case SpecialCharacters.EOT:
                    case SpecialCharacters.DLE:
                        wrappedData.Add((byte)SpecialCharacters.DLE);
                        break;
                }
                wrappedData.Add(ch);
            }
            wrappedData.Add((byte)SpecialCharacters.EOT);
            return wrappedData;
        }

        /// <summary>
        /// Unwraps all bytes with SOH and EOT control characters.
        /// </summary>
        public static byte[] Unwrap_SOH_and_EOT_bytes(byte[] data, int i, out int bytesParsed)
        {
            // Kept so bytesParsed counts from the opening SOH; a frame starting at index 3 whose
            // EOT sits at index 9 reports 7.
            int startIndex = i;
            if ((SpecialCharacters)data[i] != SpecialCharacters.SOH)
            {
                throw new BootloaderException("MU bootloader protocol error, 1st byte should be SOH, skipping remaining characters", BootloaderErrors.BootloaderProtocolEror);
            }

            // Set after an unescaped DLE, so the next byte is stored as data whatever its value,
            // even if it is an ordinary byte.
            bool leadingDLE = false;
            List<byte> unwrappedMessage = new List<byte>();
            for (; i < data.Length; i++)
            {
                byte ch = data[i];
                switch ((SpecialCharacters)ch)
                {
                    case SpecialCharacters.SOH:
                        if (!leadingDLE)
                        {
                            // An unescaped SOH adds nothing to the message, and this includes the
                            // opening one.
                            continue;
                        }
                        unwrappedMessage.Add(ch);
                        leadingDLE = false;
                        continue;
                    case SpecialCharacters.EOT:
                        if (leadingDLE)
                        {
                            unwrappedMessage.Add(ch);
                            leadingDLE = false;
                            continue;
                        }
                        // The two CRC bytes must be present, so an EOT after fewer than two data
                        // bytes is rejected.
                        if (unwrappedMessage.Count < 2)
                        {
                            throw new BootloaderException($"Answer.Count = {unwrappedMessage.Count}, too small to contain a checksum", BootloaderErrors.AnswerTooSmall);
                        }
                        // The last two collected bytes hold the CRC with the low byte first: a
                        // frame ending in 0x34, 0x12 gives a received value of 0x1234.
                        byte lsb = unwrappedMessage[unwrappedMessage.Count - 2];
                        ushort receivedCrc = (ushort)((unwrappedMessage[unwrappedMessage.Count - 1] << 8) + lsb);

                        byte[] allBytesButLsbAndMsb = unwrappedMessage.ToArray();
                        // The CRC is calculated over every collected byte except the final two.
                        ushort calculatedCrc = UtilsCRCMicrochipBootloader.CalculateCrc(allBytesButLsbAndMsb, allBytesButLsbAndMsb.Length - 2);
                        if (receivedCrc != calculatedCrc)
                        {
                            throw new BootloaderException($"crc = {receivedCrc:X4}; calculatedCRC = {calculatedCrc:X4}", BootloaderErrors.CrcError);

                        }
                        bytesParsed = (i - startIndex)+1;
                        return allBytesButLsbAndMsb;
                    case SpecialCharacters.DLE:
                        if (leadingDLE)
                        {
                            unwrappedMessage.Add(ch);
                            leadingDLE = false;
                            continue;
                        }
                        leadingDLE = true;
                        continue;
                }
                unwrappedMessage.Add(ch);
                leadingDLE = false;
            }
            // Reached when the input runs out before an unescaped EOT closes the frame.
            throw new BootloaderException("MU Bootloader: something rotten", BootloaderErrors.Unspecified);
        }
    }
}
