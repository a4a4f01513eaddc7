namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The first length bytes in hex, 16 per line.
        /// </summary>
        public static string byteArray2a(byte[] ba, int length)
        {
            return WELRORA.NuGet.BinaryUtilities.UtilsDataConversion.ByteArray2AWithExplicitLength(ba, length);
        }
    }
}
