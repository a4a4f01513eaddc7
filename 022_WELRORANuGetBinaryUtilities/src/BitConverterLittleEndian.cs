/*
 * Converts 16-bit integers, float and double to and from byte arrays in little-endian order, with
 * the least significant byte first. The 16-bit conversions build bytes arithmetically. Float and
 * double use System.BitConverter directly on little-endian hosts and reverse the bytes only on
 * big-endian ones. Readers take the index by value, so the caller moves its own offset on.
 */
using System;

namespace WELRORA.NuGet.BinaryUtilities
{
    public static class BitConverterLittleEndian
    {
        public static byte[] GetBytes(Int16 value)
        {
            return new[]
                              {
                                  (byte) value,
                                  (byte) (value >> 8)
                              };
        }

        public static Int16 ToInt16(byte[] data, int i)
        {
            // Reads the low byte first, so 34 12 reads as 0x1234. The sum is narrowed to short, so
            // a second byte of 0x80 or more gives a negative value.
            return (short) (data[i++] + (data[i++] << 8));
        }

        public static byte[] GetBytes(UInt16 value)
        {
            return new[]
                              {
                                  (byte) value,
                                  (byte) (value >> 8),
                              };
        }

        public static UInt16 ToUInt16(byte[] data, int i)
        {
            return (UInt16) (data[i++] + (data[i++] << 8));
        }

        public static byte[] GetBytes(float value)
        {
            // System.BitConverter already gives little-endian bytes on a little-endian host, so
            // only a big-endian host needs the reversal.
            if (!BitConverter.IsLittleEndian)
            {
                var b = BitConverter.GetBytes(value);
                Array.Reverse(b);
                return b;
            }
            return BitConverter.GetBytes(value);
        }

        public static Single ToSingle(byte[] value, int index)
        {
            if (!BitConverter.IsLittleEndian)
            {
                // Only on big-endian hosts: reverses a copy of the four bytes, so the caller's
                // buffer is left as it was.
                var b = new byte[4];
                Array.Copy(value, index, b, 0, 4);
                Array.Reverse(b);
                return BitConverter.ToSingle(b, 0);
            }
            // On little-endian hosts the value is read in place, with no copy.
            return BitConverter.ToSingle(value, index);
        }

        public static byte[] GetBytes(double value)
        {
            if (!BitConverter.IsLittleEndian)
            {
                var b = BitConverter.GetBytes(value);
                Array.Reverse(b);
                return b;
            }
            return BitConverter.GetBytes(value);
        }

        public static Double ToDouble(byte[] value, int index)
        {
            if (!BitConverter.IsLittleEndian)
            {
                // Only on big-endian hosts: reverses a copy of the eight bytes, so the caller's
                // buffer is left as it was.
                var b = new byte[8];
                Array.Copy(value, index, b, 0, 8);
                Array.Reverse(b);
                return BitConverter.ToDouble(b, 0);
            }
            return BitConverter.ToDouble(value, index);
        }
    }
}
