namespace WELRORA.Communication.Protocol
{
    /// <summary>
    /// A device that tells who it is when the link comes up (maker, model, serial number, software).
    /// </summary>
    public interface IIdentifiableDevice
    {
        string GetDeviceCompany();

        string GetDeviceModel();

        string GetDeviceSerialNumber();

        string GetDeviceSoftwareVersion();
    }
}
