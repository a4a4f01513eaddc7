namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Marks a device class that can be plugged in and out while the program runs (the tester's
    /// motherboard, USB cameras); WELRORA.PluggableDeviceFactory.IPluggableDevice builds on it.
    /// </summary>
    public interface IBasicPluggableDeviceClass
    {
    }
}
