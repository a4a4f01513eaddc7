/*
 * Supplies the choice lists and default values that the serial-port settings view offers, and
 * carries the ExportOverSerialPort instance whose properties those choices edit.
 * GetUserControlExportSettings creates one per call and passes in the export itself, so edits
 * change that export directly.
 */
using System;
using System.IO.Ports;

namespace WELRORA.SerialPortExport.ViewModels
{
    public class ViewModelSerialPortExportParameters
    {
        /// <summary>
        /// Static arrays shared by every instance; the defaults 9600 and 8 are among their values.
        /// </summary>
        private static Array _serialPortBaudrates = new[] {4800, 9600, 19200, 38400, 57600, 115200, 230400};
        private static Array _serialPortDataBits = new[] {5, 6, 7, 8};

        public Array SerialPortNames
        {
            // Queried from the system on every read, so ports attached after the view opened show
            // up when the value is read again.
            get { return SerialPort.GetPortNames(); }
        }

        public Array SerialPortBaudrates
        {
            get { return _serialPortBaudrates; }
        }

        public Array SerialPortStopBits
        {
            // StopBits.None is left out of the offered values.
            get { return new[] { StopBits.One, StopBits.OnePointFive, StopBits.Two }; }
        }

        public Array SerialPortDataBits
        {
            get { return _serialPortDataBits; }
        }

        public Array SerialPortParityValues
        {
            get { return Enum.GetValues(typeof(Parity)); }
        }

        public int DefaultBaudRate
        {
            get { return SerialPortDefaults.constDefaultBaudRate; }
        }

        public Parity DefaultParity
        {
            get { return SerialPortDefaults.constDefaultParity; }
        }

        public StopBits DefaultStopBit
        {
            get { return SerialPortDefaults.constDefaultStopBit; }
        }

        public int DefaultDataBits
        {
            get { return SerialPortDefaults.constDefaultDataBits; }
        }

        public int DefaultReadTimeOut
        {
            get { return SerialPortDefaults.constDefaultReadTimeOut; }
        }

        public int DefaultWriteTimeOut
        {
            get { return SerialPortDefaults.constDefaultWriteTimeOut; }
        }

        public ExportOverSerialPort ExportOverSerialPortSettings { get; private set; }

        public ViewModelSerialPortExportParameters(ExportOverSerialPort exportOverSerialPortSettings)
        {
            ExportOverSerialPortSettings = exportOverSerialPortSettings;
        }
    }
}
