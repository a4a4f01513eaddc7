/*
 * Gives byte-sized port reads and writes through an unmanaged port-access library, behind
 * IBasicPortIO. The constructor opens the driver and Dispose closes it, so reads and writes belong
 * between those calls. Each access narrows the 64-bit address to 16 bits and, when the logPortIO
 * switch is verbose, traces the address and data in hex.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WELRORA.UtilsManaged;

namespace WELRORA.NibbleBasedPortIo.TVicPort {
    public class TVicPort : IBasicPortIO, IDisposable
    {
        /// <summary>
        /// Static, so one switch level, read from configuration by name, governs tracing for every
        /// instance.
        /// </summary>
        private static TraceSwitch ts = new TraceSwitch("logPortIO","");

        public TVicPort() {
            Trace.WriteLine("TVicPort");
            OpenTVicPort();
        }

        #region interface members
        public void WritePortByte(UInt64 portAddr, byte data){
            if (ts.TraceVerbose) {
                Trace.WriteLine(String.Format("WritePortByte({0:X3}, {1:X2})", portAddr, data));
            }
            // The cast keeps only the low 16 bits, so 0x10378 reaches the driver as 0x0378.
            WritePort((UInt16)portAddr, data);
        }
        
        public byte ReadPortByte(UInt64 portAddr){
            if (ts.TraceVerbose) {
                Trace.WriteLine(String.Format("ReadPortByte({0:X3})", portAddr));
            }
            byte result=ReadPort((UInt16)portAddr);
            if (ts.TraceVerbose) {
                // The "<" line follows the request line, pairing each read with its value.
                Trace.WriteLine(String.Format("< {0:X2}", result));
            }
            return result;
        }
        #endregion interface members
        
        #region IDisposable members
        /// <summary>
        /// The driver is closed only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing){
            if (disposing) {
                CloseTVicPort();
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable members
        
        #region module members
        [DllImport("TVicPort.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern UInt32 OpenTVicPort();

        [DllImport("TVicPort.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void CloseTVicPort();
        
        [DllImport("TVicPort.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern UInt32 IsDriverOpened();
        
        [DllImport("TVicPort.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern byte ReadPort(UInt16 PortAddr);
        
        [DllImport("TVicPort.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern void WritePort(UInt16 PortAddr, byte bValue);
        #endregion module members
    }
}
