#define TRACE
using System;
using System.Diagnostics;
using System.IO;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigmaSimulator
{
	/// <summary>
	/// The exception that is thrown when one or more errors occurred while using the IStore interface 
	/// by the EepromSimulator
	/// </summary>
	public class SimulatorException : WELRORA.UtilsManaged.WELRORAApplicationException
	{
		public SimulatorException(string message) : base(message) { }
	}
	
	[Serializable]
	public class EepromSimulatorException : SimulatorException
	{
		public EepromSimulatorException(string message) : base(message) { }
	}
	
	/// <summary>
	/// Implementation of the EEPROM simulator.
	/// 
	/// This is a tester-independent implementation of storing data in the EEPROM of a device.
	/// 
	/// The critical methods are Store and Retrieve. The other methods are in fact not needed.
	/// 
	/// Except the toplevel test code (e.g in SpiManualTester), all the code uses IStore and has no
	/// knowledge whether we talk to an SPI device on the DE or directly to some eeprom memory chip.
	/// </summary>
	public class EepromSimulator : IStore, IDisposable
	{
		static protected TraceSwitch tsStorage = new TraceSwitch("logStorage", "");

		// configuration of the device
		readonly string fileName;

		readonly uint sizeofEeprom;				// Size of the eeprom memory
		readonly uint payLoadFromHostToDevice;  // max # of bytes to send from the host to the boot2 device
		readonly uint payLoadFromDeviceToHost;	// max # of bytes to send from the boot2 device to the host

		byte[] data;

		const byte byteValueWhenNotInitialized = 0xff; // = value of a byte when an eeprom memory is not initialized

		bool _disposed;


		/// <summary>
		/// Contents persist only through Dispose. A missing file starts as all 0xff. A shorter file
		/// is padded with 0xff: a 100-byte file with size 256 gets bytes 100 to 255 set to 0xff. A
		/// longer file is kept whole, so data.Length can exceed sizeofEeprom.
		/// </summary>
		public EepromSimulator(string fileName, uint sizeofEeprom, uint payLoadFromHostToDevice, uint payLoadFromDeviceToHost)
		{
			this.fileName = fileName;
			this.sizeofEeprom = sizeofEeprom;
			this.payLoadFromHostToDevice = payLoadFromHostToDevice;
			this.payLoadFromDeviceToHost = payLoadFromDeviceToHost;
			if (System.IO.File.Exists(fileName))
			{
				data = System.IO.File.ReadAllBytes(fileName);
				if (data.Length < sizeofEeprom)
				{
					// create a byte array of the proper length and copy the loaded values
					var dataToSave = new byte[sizeofEeprom];
					for (int i = 0; i < dataToSave.Length; i++)
					{
						if (i < data.Length)
						{
							dataToSave[i] = data[i];
						}
						else
						{
							// fake an erased EEPROM chip:
							dataToSave[i] = byteValueWhenNotInitialized;								
						}
					}
					data = dataToSave;
				}
			}
			else
			{
				Trace.WriteLine(string.Format("File '{0}' (for implementing the simulation of stored eeprom data) does not yet exist", fileName));
				data = new byte[sizeofEeprom];
				// data must be allocated before Clear, which fills the whole buffer.
				Clear();
			}
		}
		
		/// <summary>
		/// Clear the Eeprom memory, i.e. set it to the value when not initialized yet,
		/// i.e. the typical fresh eeprom value.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = byteValueWhenNotInitialized;
			}
		}

		/// <summary>
		/// Get the configuration of the eeprom memory (i.e. the hardware config)
		/// </summary>
		/// <param name="sizeofEeprom">Size of the eeprom memory</param>
		/// <param name="payLoadFromHostToDevice">Max # of data bytes to send from host-to-device</param>
		/// <param name="totallyStored">Number of bytes that are in use</param>
		/// <param name="byteValueWhenNotInitialized">Value of a byte in the memory after it has been freshly reset</param>
		public void GetConfig(out uint sizeofEeprom, out uint payLoadFromHostToDevice, out uint totallyStored, out byte byteValueWhenNotInitialized)
		{
			sizeofEeprom = this.sizeofEeprom;
			payLoadFromHostToDevice = this.payLoadFromHostToDevice;
			// Reports the full memory size, not the number of bytes written so far.
			totallyStored = this.sizeofEeprom;
			byteValueWhenNotInitialized = EepromSimulator.byteValueWhenNotInitialized;
		}

		/// <summary>
		/// Store n bytes in the eeprom memory in-situ to a given targetAddress. 
		/// To store from the first byte in memory, specify targetAddress=0.
		/// To append to what has been stored already, specify targetAddress to be one after the last byte of the stored range.
		/// </summary>
		/// <param name="targetAddress">Address of the memory to store to. A value of 0 refers to the first address of the eeprom memory</param>
		/// <param name="data">The source data which is to be stored on the device</param>
		/// <param name="sourceAddress">Address in the source data buffer to start from.</param>
		/// <param name="n">Number of bytes to store on the device.</param>
		/// <param name="sizeofEeprom">The size of the eeprom board itself.</param>
		/// <param name="stored">Number of bytes that have been actually stored , may be smaller than n.</param>
		/// <param name="totallyStored">Total number bytes stored in the eeprom chip, equals targetAddress + # bytes stored.</param>
		public void Store(uint targetAddress, byte[] data, int sourceAddress, uint n, out uint sizeofEeprom, out uint stored, out uint totallyStored)
		{
			// The check uses the full requested n, not the per-call payload, so an oversized
			// request throws even if its first chunk would fit.
			if (targetAddress + n > this.sizeofEeprom)
			{
				throw new EepromSimulatorException("Store: index beyond array");
			}
			// send the data to the device
			uint targetAddress2 = targetAddress;
			uint n2 = n;
			// At most payLoadFromHostToDevice bytes are written per call. The caller repeats,
			// advancing by the stored count. Example: payload 32 and n 100 give stored 32.
			if (n2 > payLoadFromHostToDevice) { n2 = payLoadFromHostToDevice; }
			for (int i = 0; i < n2; i++)
			{
				// If the source array is shorter than sourceAddress + n2, this throws after a
				// partial write.
				this.data[targetAddress2++] = data[i + sourceAddress];
			}

			sizeofEeprom = this.sizeofEeprom;
			stored = n2;
			// Reports the end of the requested range even when fewer bytes were written. Example:
			// target 0, n 100, payload 32 gives stored 32 and totallyStored 100.
			totallyStored = targetAddress + n;
		}

		/// <summary>
		/// Read the data from the eeprom memory of the device. 
		/// </summary>
		/// <param name="n">Total number of bytes as to be copied to the host application .</param>
		/// <param name="destAddress">Memory address in the device's memory to start copying from. The first byte has address 0x0</param>
		/// <param name="data">bytes which were read from the device.</param>
		/// <param name="nrOfBytesToCopy">Number of valid bytes in the byte array of th "data" variable</param>
		public void Retrieve(uint n, uint destAddress, out byte[] data, out uint nrOfBytesToCopy)
		{
			uint byteAddress = destAddress;
			// Whole request must lie within sizeofEeprom; the clamps below keep the copy inside
			// both the declared size and the buffer.
			if (byteAddress + n > sizeofEeprom)
			{
				throw new EepromSimulatorException(
					$"Retrieve: Attempt to read {n} bytes from offset {byteAddress} in memory of size {sizeofEeprom}");
			}

			uint nBytes = n;
			if (nBytes > sizeofEeprom - destAddress)
			{
				nBytes = sizeofEeprom - destAddress;
			}

			if (nBytes > this.data.Length - destAddress)
			{
				nBytes = (uint)(this.data.Length - destAddress);
			}

			nrOfBytesToCopy = nBytes;
			// Each reply is capped at payLoadFromDeviceToHost. Example: n 100 and payload 64
			// return 64 bytes, and the caller continues at destAddress + 64.
			if (nrOfBytesToCopy > payLoadFromDeviceToHost) { nrOfBytesToCopy = payLoadFromDeviceToHost; }

			// read the data from the device
			try
			{
				// A request for 0 bytes yields an empty array.
				data = new byte[nrOfBytesToCopy];
				for (int i = 0; i < data.Length; i++)
				{
					data[i] = this.data[byteAddress++];
				}
			}
			catch (System.IndexOutOfRangeException e)
			{
				Trace.WriteLine(e);
				throw;
			}
		}

		#region IDisposable members

		/// <summary>
		/// The file is written only on an explicit Dispose. A second call does nothing, and an
		/// undisposed simulator never saves its changes.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					File.WriteAllBytes(fileName, data);
				}
				_disposed = true;
			}
		}

		public void Dispose()
		{
			// dispose managed state (managed objects).
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
