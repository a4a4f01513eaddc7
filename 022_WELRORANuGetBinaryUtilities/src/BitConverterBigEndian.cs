/*
 * Converts integers, float and double to and from byte arrays in big-endian order, with the most
 * significant byte first, whatever the host's byte order. The integer conversions shift bytes out
 * or add them up arithmetically, so they never depend on the host. Float and double go through
 * System.BitConverter and reverse its bytes on a little-endian host. Each reader takes its index
 * by value, so callers must move their own offset on by the size of the value after each read.
 */
using System;

namespace WELRORA.NuGet.BinaryUtilities
{
    public static class BitConverterBigEndian
    {
        /// <summary>
        /// Takes the bytes from the top down, so 0x0102030405060708 gives 01 02 03 04 05 06 07 08.
        /// Negative values keep their two's-complement bits, so -1 gives eight 0xFF bytes.
        /// </summary>
        public static byte[] GetBytes(long value)
        {
            return new byte[]
                              {
                                  (byte) (value >> 56),
                                  (byte) (value >> 48),
                                  (byte) (value >> 40),
                                  (byte) (value >> 32),
                                  (byte) (value >> 24),
                                  (byte) (value >> 16),
                                  (byte) (value >> 8),
                                  (byte) value
                              };
        }

        public static Int64 ToInt64(byte[] data, int i)
        {
            // C# evaluates operands left to right, and + binds tighter than <<, so each step is
            // (previous + next byte) << 8 over bytes i to i+7. For example, 00 00 00 00 00 00 01
            // 02 gives 258. There must be eight bytes from i, or indexing throws.
            return ((((((((long) data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++];
        }

        public static byte[] GetBytes(ulong value)
        {
            return new[]
                              {
                                  (byte) (value >> 56),
                                  (byte) (value >> 48),
                                  (byte) (value >> 40),
                                  (byte) (value >> 32),
                                  (byte) (value >> 24),
                                  (byte) (value >> 16),
                                  (byte) (value >> 8),
                                  (byte) value
                              };
        }

        public static UInt64 ToUInt64(byte[] data, int i)
        {
            // Does the same sum as ToInt64 in unsigned arithmetic, so a first byte of 0x80 or more
            // gives a value above long.MaxValue rather than a negative one.
            return ((((((((ulong) data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++];
        }

        public static byte[] GetBytes(Int32 value)
        {
            return new[]
                              {
                                  (byte) (value >> 24),
                                  (byte) (value >> 16),
                                  (byte) (value >> 8),
                                  (byte) value
                              };
        }

        public static Int32 ToInt32(byte[] data, int i)
        {
            // The first byte lands in bits 24 to 31 of an int, so FF FF FF FE reads as -2.
            return (((data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++];
        }

        public static byte[] GetBytes(UInt32 value)
        {
            return new[]
                              {
                                  (byte) (value >> 24),
                                  (byte) (value >> 16),
                                  (byte) (value >> 8),
                                  (byte) value
                              };
        }

        public static UInt32 ToUInt32(byte[] data, int i)
        {
            return (uint) (((data[i++] << 8) + data[i++] << 8) + data[i++] << 8) + data[i++];
        }

        public static byte[] GetBytes(Int16 value)
        {
            return new[]
                              {
                                  (byte) (value >> 8),
                                  (byte) value
                              };
        }

        public static Int16 ToInt16(byte[] data, int i)
        {
            // Reads two bytes, high byte first, and narrows the int sum to short, so 80 00 gives
            // -32768.
            return (short) ((data[i++] << 8) + data[i++]);
        }

        public static byte[] GetBytes(UInt16 value)
        {
            return new[]
                              {
                                  (byte) (value >> 8),
                                  (byte) value
                              };
        }

        public static UInt16 ToUInt16(byte[] data, int i)
        {
            return (UInt16) ((data[i++] << 8) + data[i++]);
        }

        public static byte[] GetBytes(float value)
        {
            // System.BitConverter returns bytes in host order, so on a little-endian host they are
            // reversed to put the sign and exponent byte first.
            if (BitConverter.IsLittleEndian)
            {
                var b = BitConverter.GetBytes(value);
                Array.Reverse(b);
                return b;
            }
            return BitConverter.GetBytes(value);
        }

        public static Single ToSingle(byte[] value, int index)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Reverses a copy of the four bytes, so the caller's buffer is left as it was.
                var b = new byte[4];
                Array.Copy(value, index, b, 0, 4);
                Array.Reverse(b);
                return BitConverter.ToSingle(b, 0);
            }
            // On a big-endian host, host order is already big-endian, so the bytes are read in
            // place.
            return BitConverter.ToSingle(value, index);
        }

        public static byte[] GetBytes(double value)
        {
            if (BitConverter.IsLittleEndian)
            {
                var b = BitConverter.GetBytes(value);
                Array.Reverse(b);
                return b;
            }
            return BitConverter.GetBytes(value);
        }

        public static Double ToDouble(byte[] bytes, int index)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Reverses a copy of the eight bytes, so the caller's buffer is left as it was.
                var b = new byte[8];
                Array.Copy(bytes, index, b, 0, 8);
                Array.Reverse(b);
                return BitConverter.ToDouble(b, 0);
            }
            return BitConverter.ToDouble(bytes, index);
        }
    }
}
