using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A byte channel to a device (named pipe, serial port): commands are written with WriteFile,
    /// whatever the device sends arrives through DataReceived.
    /// </summary>
    public interface IReadFileWriteFileAsync : IDataSender
    {
        event EventHandler<DataReceivedEventArgs> DataReceived;
    }
}
