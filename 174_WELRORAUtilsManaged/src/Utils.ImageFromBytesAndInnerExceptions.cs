using System;
using System.IO;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The image stored in the bytes (PNG, BMP, JPEG, ...). The stream stays open under the
        /// image, as GDI+ reads from it while the image lives.
        /// </summary>
        public static System.Drawing.Image ImageFromByteArray(this byte[] bytes)
        {
            return System.Drawing.Image.FromStream(new MemoryStream(bytes));
        }

        /// <summary>
        /// Whether the message of the exception or of one of its inner exceptions contains the
        /// text; when it does, <paramref name="exception"/> is set to that exception.
        /// </summary>
        public static bool ExceptionOrInnerExceptionContains(ref Exception exception, string text)
        {
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (e.Message != null && e.Message.Contains(text))
                {
                    exception = e;
                    return true;
                }
            }
            return false;
        }
    }
}
