using System.IO.Ports;

namespace WELRORA.Methods.Model
{
    /// <summary>
    /// How the force gauge is connected: the serial port and its line settings.
    /// </summary>
    public interface ISerialPortSettings
    {
        string ComPort { get; }
        int BaudRate { get; }
        int DataBits { get; }
        Parity Parity { get; }
        StopBits StopBits { get; }
    }
}
