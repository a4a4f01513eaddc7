namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// Interface used to register a <see cref="IPluggableDevice"/> with the Device Factory.
    /// </summary>
    public interface IUsbDeviceFactory
    {
        /// <summary>
        /// The vid and pid given here are matched against plug events in place of the device's own.
        /// </summary>
        void RegisterUsbDevice(int vid, int pid, IPluggableDevice device);
    }
}
