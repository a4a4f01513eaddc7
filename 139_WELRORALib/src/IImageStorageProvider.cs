/*
 * Stores a device image as a byte array and reads it back, reporting progress through
 * ProgressChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface IImageStorageProvider
    {
        event ProgressChangedEventHandler ProgressChanged;

        void StoreVerifyImage(byte[] image);
        byte[] RetrieveImage();
    }
}
