/*
 * Exception type carrying a message and the ImageExtensionNotSupported error code through
 * UtilsManagedException.
 */
using System;

namespace WELRORA.UtilsManaged
{
    [Serializable()]
    public class ImageExtensionNotSupportedException : UtilsManagedException
    {
        public ImageExtensionNotSupportedException(string msg) : base(msg, UtilsManagedApplicationErrors.ImageExtensionNotSupported) { }
    }
}
