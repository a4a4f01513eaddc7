/*
 * Performs byte-wide port reads and writes by passing the address and value straight to two native
 * functions, logging each call when the logPortIO switch is verbose.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WELRORA.UtilsManaged;

namespace WELRORA.NibbleBasedPortIo.Port95NT
{
    public class Port95NT : WELRORA.UtilsManaged.IBasicPortIO
    {
        [DllImport ("dlportio.dll")]
        static extern byte DlPortReadPortUchar (int PortAddr);

        [DllImport ("dlportio.dll")]
        static extern void DlPortWritePortUchar (int PortAddr, byte bValue);

        /// <summary>
        /// Static, so all instances share one switch; at verbose level a write logs one line and a
        /// read logs two.
        /// </summary>
        static TraceSwitch ts = new TraceSwitch ("logPortIO", "");

        public Port95NT()
        {
            Trace.WriteLine("Port95NT");
        }

        public void WritePortByte(UInt64 portAddr, Byte data)
        {
            if (ts.TraceVerbose) Trace.WriteLine(string.Format("WritePortByte({0:X3}, {1:X2})", portAddr, data));
            // In an unchecked context this cast keeps only the low 32 bits of the address.
            DlPortWritePortUchar((int)portAddr, data);
        }

        public Byte ReadPortByte(UInt64 portAddr)
        {
            if (ts.TraceVerbose) Trace.WriteLine(string.Format("ReadPortByte({0:X3})", portAddr));

            Byte data = DlPortReadPortUchar((int)portAddr);
            
            if (ts.TraceVerbose) Trace.WriteLine(string.Format("< {0:X2}", data));
            return data;
        }
        
    }
}
