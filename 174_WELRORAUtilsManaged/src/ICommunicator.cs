namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A channel to a device that sends a command and, when asked, returns the device's answer
    /// (the USB communicator of WELRORA.CommunicationsManaged).
    /// </summary>
    public interface ICommunicator
    {
        byte[] WriteFile(byte[] cmd, bool getAnswer);
    }
}
