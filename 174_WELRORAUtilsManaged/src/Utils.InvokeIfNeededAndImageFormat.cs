using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Threading;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Runs action on the thread of obj's dispatcher: directly when already there, else through Invoke.
        /// </summary>
        public static void InvokeIfNeeded(this DispatcherObject obj, Action action)
        {
            if (obj.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                obj.Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// The GDI+ image format that a file name's extension names (png, jpg/jpeg, bmp, gif, tif/tiff); png otherwise.
        /// </summary>
        public static ImageFormat Extension2ImageFormat(string filename)
        {
            switch ((Path.GetExtension(filename) ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "jpg":
                case "jpeg":
                    return ImageFormat.Jpeg;
                case "bmp":
                    return ImageFormat.Bmp;
                case "gif":
                    return ImageFormat.Gif;
                case "tif":
                case "tiff":
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Png;
            }
        }
    }
}
