/*
 * Adds loading and saving of a BaseMUInfo record on top of the device's image storage.
 */
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface IMuInfoSaver : IImageStorageProvider
    {
        BaseMUInfo LoadMuInfoFromDevice();
        bool SaveVerifyMuInfoToDevice(BaseMUInfo muInfo);
    }
}
