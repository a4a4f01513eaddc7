using System.Diagnostics;

namespace WELRORA.NuGet.BinaryUtilities
{
    /// <summary>
    /// Utility functions for dealing with bit ranges. The most significant bit is 0x8000
    /// the least significant bit is 0x0001.
    /// </summary>
    public static class UtilsBitRanges
    {
        /// <summary>
        /// Reads n bits where the bit at startingPos is the sign and the n - 1 bits above it are
        /// the magnitude. Example: value 0x0007, start 0, n 3 gives sign 1, magnitude 3, so -3.
        /// </summary>
        public static short extractBitRangeOnesComplement(ushort value, int startingPos, int n)
        {
            Trace.Assert(startingPos >= 0);
            Trace.Assert(n >= 1);
            Trace.Assert(startingPos + n <= (8*sizeof (ushort)));

            bool bit14 = ExtractBit(value, startingPos);
            // Negative sign-magnitude values are returned as a negated magnitude, so a set sign
            // with zero magnitude gives 0.
            if (bit14)
            {
                // convert to negative short value
                return (short) (-1*((value >> (startingPos + 1)) & ~(0xffff << (n - 1))));
            }
            return (short) ((value >> (startingPos + 1)) & ~(0xffff << (n - 1)));
        }

        public static short ExtractBitRangeTwoComplement(ushort value, int startingPos, int n)
        {
            // Takes the n bits starting at startingPos; the sign test below uses the bit at
            // startingPos + n - 1.
            ushort result = ExtractBitRange(value, startingPos, n);
            bool bit = ExtractBit(value, startingPos + n - 1);
            if (bit)
            {
                // convert to negative short value
                ushort negative = (ushort) (~result & ~(0xffff << n));
                // Two's complement negation over the n bits of the field: -((~r & mask) + 1) equals r
                // - 2^n as a short.
                return (short) (-1*(short) (negative + 1));
            }
            else
            {
                return (short) result;
            }
        }

        public static ushort ExtractBitRange(ushort value, int startingPos, int n)
        {
            Trace.Assert(startingPos >= 0);
            Trace.Assert(n >= 1);
            Trace.Assert(startingPos + n <= (8*sizeof (ushort)));

            // The mask keeps the low n bits, e.g. n = 4 gives 0x000F, so startingPos 4, n 4 on
            // 0xABCD gives 0xC.
            return (ushort) ((value >> startingPos) & ~(0xffff << n));
        }

        public static bool ExtractBit(ushort value, int offset)
        {
            Trace.Assert(offset >= 0);
            Trace.Assert(offset < (8*sizeof (ushort)));
            return ((value >> offset) & 0x01) == 1;
        }

        /// <summary>
        /// The register is updated in place through ref; the other bits stay as they were.
        /// </summary>
        public static void SetBit(ref ushort register, bool value, int offset)
        {
            Trace.Assert(offset >= 0);
            Trace.Assert(offset < (8*sizeof (ushort)));

            if (value)
            {
                register = (ushort) (register | (ushort) (1 << offset));
            }
            else
            {
                register = (ushort) (register & (ushort) ~ (1 << offset));
            }
        }
    }
}
