/*
 * Stores and retrieves image bytes like IImageStorageProvider, but each one is addressed by an
 * integer index.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface IImageStorageProviderMultipleDevices
    {
        void StoreVerifyImage(int index, byte[] image);
        byte[] RetrieveImage(int index);
    }
}
