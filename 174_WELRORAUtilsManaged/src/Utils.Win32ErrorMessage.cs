using System.ComponentModel;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The system's message text for a Windows error code.
        /// </summary>
        public static string FormatMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }
    }
}
