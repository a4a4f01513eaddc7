/*
 * Exposes a native CRC-16 routine to managed callers through P/Invoke.
 */
using System.Runtime.InteropServices;
using WELRORA.UtilsManaged;

namespace WELRORA.CommunicationsManaged
{
    public static class CRCUtils
    {
        /// <summary>
        /// The native library is loaded and the entry point resolved on the first call.
        /// </summary>
        [DllImport("WELRORA.Communications.dll")]
        public static extern ushort GetCRC_16([In] byte[] imuBlob, int n);
    }
}
