/*
 * Stores a DateTime as its 64-bit tick count in big-endian order and rebuilds it from those eight
 * bytes. Only Ticks is written, so Kind is not kept and a value read back is Unspecified.
 */
using System;

namespace WELRORA.NuGet.BinaryUtilities
{
    public static class BitConverterDateTime
    {     
        public static byte[] GetBytes(DateTime value)
        {
            var ticksi = value.Ticks;
            return new[]
                       {
                           (byte)(ticksi >> 56),
                           (byte)(ticksi >> 48),
                           (byte)(ticksi >> 40),
                           (byte)(ticksi >> 32),
                           (byte)(ticksi >> 24),
                           (byte)(ticksi >> 16),
                           (byte)(ticksi >> 8),
                           (byte)(ticksi >> 0),
                       };
        }

        /// <summary>
        /// The index is passed by ref and ends eight past its start, so calls in a row read fields
        /// that follow one another.
        /// </summary>
        public static DateTime ToDateTime(byte[] data, ref Int32 i)
        {
            Int64 x;
            x = data[i++];
            x = x << 8 | data[i++];
            x = x << 8 | data[i++];
            x = x << 8 | data[i++];
            x = x << 8 | data[i++];
            x = x << 8 | data[i++];
            x = x << 8 | data[i++];
            x = x << 8 | data[i++];
            return new DateTime(x);
        }
    }
}
