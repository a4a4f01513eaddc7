using WELRORA.UtilsManaged;

namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// Associates a USB vendor and product ID with the device to operate.
    /// </summary>
    internal class PluggableUsbDevice
    {
        /// <summary>
        /// The vendor ID of the device.
        /// </summary>
        public int Vid;

        /// <summary>
        /// The product ID of the device.
        /// </summary>
        public int Pid;

        /// <summary>
        /// The device to 'operate.' 
        /// </summary>
        public IPluggableDevice PluggableDevice;
    }
}
