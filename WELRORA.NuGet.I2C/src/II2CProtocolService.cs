namespace WELRORA.NuGet.I2C
{
    /// <summary>
    /// Register reads and writes on an I2C bus (for example a camera's), by device and register
    /// address. Both return whether the transfer succeeded.
    /// </summary>
    public interface II2CProtocolService
    {
        bool Read(int s32DeviceAddress, int s32RegisterAddress, out byte[] readData);
        bool Write(int s32DeviceAddress, int s32RegisterAddress, byte[] data);
    }
}
