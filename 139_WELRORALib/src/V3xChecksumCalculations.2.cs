/*
 * Computes and verifies XOR checksums over byte blocks read from a head table, with the XOR seeded
 * from 0xAA.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;

using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	[ComVisibleAttribute(false)]
	public static class V3xChecksumCalculations
	{
		const byte magicCrcValue = 0xAA;
		private static TraceSwitch ts = new TraceSwitch("logChecksumCalculations", "");
		
		public static byte CalculateChecksum(byte[] blob, int length)
		{
			// Seeding with 0xAA means a block followed by this byte XORs to 0xAA: for bytes 0x01
			// and 0x02 the result is 0xA9, and 0x01 ^ 0x02 ^ 0xA9 = 0xAA, which CheckChecksum
			// expects.
			byte crcValue = magicCrcValue;
			for (int i = 0; i < length; i++)
				crcValue ^= blob[i];
			return crcValue;
		}

		public static void CheckChecksum(byte[] blob, int startAddress, int length, Type t)
		{
 			if (ts.TraceVerbose)
			{
				Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "CheckChecksum(startAddress={0:X4}, length={1})", startAddress, length));
				Trace.WriteLine(Utils.byteArray2a(blob));
			}
			
			// A range past the end of the blob is reported as a checksum error rather than an
			// index error.
			if (startAddress + length > blob.Length)
  				throw new CheckSumException("Checksum error while reading head table");
 			
			bool found0xFF = false;
			int crcValue = 0x00;
			for (int i = startAddress; i < startAddress + length; i++)
			{
				crcValue ^= blob[i];
				
				if (blob[i] != blob[0])
					found0xFF = true;
			}

 			if (crcValue != magicCrcValue)
			{
				Trace.WriteLine("Panic: Checksum Error in " + t.Name);
				Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "  Checksum = {0:X4}, {1:X4} expected", crcValue, magicCrcValue));
				// If every byte in the range equals blob[0], the block is treated as unprogrammed;
				// any differing byte makes it a checksum error.
				if (found0xFF)
					throw new CheckSumException("Checksum error while reading head table");
  				else
   					throw new EpromNotProgrammedException("Head table not programmed");
 			}
 		}
	}
}
