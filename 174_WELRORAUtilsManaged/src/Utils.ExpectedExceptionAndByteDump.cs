using System;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// For an exception the program expects (e.g. no device connected): its type and message,
        /// without the stack trace.
        /// </summary>
        public static string DescribeExpectedException(Exception ex)
        {
            return ex == null ? string.Empty : "Expected exception: " + ex.GetType().Name + ": " + ex.Message;
        }

        public static bool Is64BitOS()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// The first length bytes in hex, nrOfBytesPerLine per line.
        /// </summary>
        public static string byteArray2a(byte[] ba, int length, int nrOfBytesPerLine)
        {
            return WELRORA.NuGet.BinaryUtilities.UtilsDataConversion.ByteArray2A(ba, length, nrOfBytesPerLine);
        }
    }
}
