/*
 * Stores and retrieves tool properties and images by integer index, and also provides a default
 * tool's properties.
 */
using System.Windows;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface IToolHolder : IImageStorageProviderMultipleDevices
    {
        void StoreVerifyToolProperties(int index, ITool tool);
        ITool RetrieveToolProperties(int index);
        ITool RetrieveDefaultToolProperties();
    }
}
