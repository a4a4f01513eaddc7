using System.IO.Ports;

namespace WELRORA.SerialPortExport
{
    /// <summary>
    /// A static class for storing default values for <see cref="SerialPort"/>.
    /// </summary>
    public static class SerialPortDefaults
    {
        /// <summary>
        /// Default BaudRate.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.baudrate(v=vs.100).aspx/>
        /// </summary>
        public const int constDefaultBaudRate = 9600;

        /// <summary>
        /// Default Parity.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.parity(v=vs.100).aspx/>
        /// </summary>
        public const Parity constDefaultParity = Parity.None;

        /// <summary>
        /// Default Stop bits.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.stopbits(v=vs.100).aspx/>
        /// </summary>
        public const StopBits constDefaultStopBit = StopBits.One;

        /// <summary>
        /// Default data bits.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.databits(v=vs.100).aspx/>
        /// </summary>
        public const int constDefaultDataBits = 8;

        /// <summary>
        /// Default ReadTimeout in milliseconds.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.readtimeout(v=vs.100).aspx/>
        /// </summary>
        public const int constDefaultReadTimeOut = 500;

        /// <summary>
        /// Default WriteTimeout in milliseconds.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.writetimeout(v=vs.100).aspx/>
        /// </summary>
        public const int constDefaultWriteTimeOut = 500;
    }
}
