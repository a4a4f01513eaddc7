/*
 * Builds a new byte array of the requested length from a string through
 * UtilsDataConversion.String2Bytes. The UTF-8 bytes are cut or padded to fit, and the fill byte is
 * zero unless one is given.
 */
using WELRORA.NuGet.BinaryUtilities;

namespace WELRORA.NuGet.BinaryUtilities
{
    public static class MyBitConverter
    {
        public static byte[] GetBytes(string s, int length)
        {
            var result = new byte[length];
            UtilsDataConversion.String2Bytes(result, 0, length, s, 0);
            return result;
        }

        public static byte[] GetBytes(string s, int length, byte fillCharacter)
        {
            var result = new byte[length];
            UtilsDataConversion.String2Bytes(result, 0, length, s, fillCharacter);
            return result;
        }
    }
}
