using System;
using WELRORA.UtilsManaged;
using System.Globalization;
using System.Diagnostics;

namespace WELRORA.Lib
{
    /// <summary>
    /// XOR checksum for V3x head records. A valid block's bytes, checksum included, XOR together to
    /// 170 (0xAA).
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class V3xChecksumCalculations
    {
        /// <summary>
        /// Verbose tracing is turned on through the "logChecksumCalculations" switch in the
        /// application configuration.
        /// </summary>
        static TraceSwitch ts = new TraceSwitch("logChecksumCalculations", "");

        private const byte magicCrcValue = 170;  // although this seems to be a "magic value", it seems to be chosen at random
        // but it is fix for all V3x sensors and there were two with different values (0x55 and 0xAA)

        /// <summary>
        /// Calculate Checksum (magic CRC) over bytes
        /// </summary>
        /// <param name="blob">byte array</param>
        /// <param name="length">length of data in array (checksum is not included)</param>
        public static byte CalculateChecksum(byte[] blob, int length)
        {
            // Starting from 170 and XOR-ing bytes 0..length-1 gives the byte that completes the
            // block. For example, {0x01,0x02} gives 0xA9. length must not exceed blob.Length.
            byte result = magicCrcValue;
            for (int i = 0; i < length; i++)
            {
                result ^= blob[i];
            }
            return result;
        }

        /// <summary>
        /// check Checksum (magic CRC) over bytes
        /// </summary>
        /// <param name="blob">byte array</param>
        /// <param name="startAddress">index of first byte of block</param>
        /// <param name="length">length of data (checksum is contained)</param>
        public static void CheckChecksum(byte[] blob, int startAddress, int length, System.Type t)
        {
            // Verbose mode dumps the whole array, not only the checked block.
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, 
                    "CheckChecksum(startAddress={0:X4}, length={1})",
                    startAddress, length));
                Trace.WriteLine(Utils.byteArray2a(blob));
            }

            // Rejects a block running past the array before any byte is indexed.
            if ((startAddress + length) > blob.Length)
            {
                throw new CheckSumException("Checksum error while reading head table");
            }

            bool allBytesAreEqual = false;
            int checkSumError = 0;
            for (int i = startAddress; i < startAddress + length; i++)
            {
                checkSumError ^= blob[i];
                if (blob[i] != blob[0]) allBytesAreEqual = true;
            }
            // With the checksum stored, {0x01,0x02,0xA9} XORs to 0xAA and passes.
            if (checkSumError != magicCrcValue)
            {
                Trace.WriteLine("Panic: Checksum Error in " + t.Name);
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "  Checksum = {0:X4}, {1:X4} expected",
                    checkSumError,
                    (byte)magicCrcValue));
                if (allBytesAreEqual) throw new CheckSumException("Checksum error while reading head table");
                else throw new EpromNotProgrammedException("Head table not programmed");
            }
        }
    }
}
