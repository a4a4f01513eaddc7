/*
 * Base for image stores kept on one EEPROM chip; requests to the device and the results handed
 * back through the Handle methods meet in the shared storageSystemVariables. Store and Retrieve
 * pass the whole image to the store field; Store then flushes through the device, and Retrieve
 * retries on transient failures. RetrievePart and StorePart limit each transfer by capacity,
 * buffer size or package size, call the device, and then read the counts that HandleEepromData or
 * HandleEepromStored recorded, so those callbacks must have run before the device call returns.
 * TransmitFileContents pads a file, appends a checksum and stores the result.
 */
using System.Diagnostics;

using WELRORA.ByteDataStore;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.IO;

namespace WELRORA.ImageStoreImpl
{
	public abstract class ImageStoreImpl : IStore, IStoreSizeLimited
	{

		/// <summary>
		/// Controls whether the retry banner lines in Retrieve are traced.
		/// </summary>
		private static readonly TraceSwitch tsImageStore = new TraceSwitch("logImageStore", "");
		protected IStoreExtended store;
		protected IDeviceWithCommandsForFlashingEeprom device;
		protected const byte byteValueWhenNotInitialized = byte.MaxValue;
		public StorageSystemVariables storageSystemVariables;
		#region INTERFACE implementation
		public string Name { get; private set; }
		public int Chip { get; private set; }
		#endregion // implementation of INTERFACE(s)

		public abstract void Test();

		public ImageStoreImpl(string name, int chip, IDeviceWithCommandsForFlashingEeprom device)
		{
			this.Name = name;
			this.Chip = chip;
			this.device = device;
			this.storageSystemVariables = new StorageSystemVariables();
		}

		/// <summary>
		/// Each byte holds its index truncated to a byte, so the pattern wraps: for size 300, index
		/// 256 holds 0 and index 299 holds 43.
		/// </summary>
		protected byte[] GetTestData(int size)
		{
			byte[] bytesIn = new byte[size];
			for (int i = 0; i < bytesIn.Length; ++i)
			{
				bytesIn[i] = (byte)i;
			}
			return bytesIn;
		}


		#region IStore implementation

		/// <summary>
		/// Only the first call asks the device for the configuration. Later calls return the cached
		/// maxCapacity, which stays 0 until something writes it.
		/// </summary>
		public virtual int GetMaxCapacity()
		{
			if (!storageSystemVariables.configurationCached)
			{
				device.GetEepromConfig(Chip);
				storageSystemVariables.configurationCached = true;
			}
			return (int)storageSystemVariables.maxCapacity;
		}

		/// <summary>
		/// Shares the configurationCached flag with GetMaxCapacity, so whichever of the two runs
		/// first sends the one configuration request.
		/// </summary>
		public virtual int GetTotallyStored()
		{
			if (!storageSystemVariables.configurationCached)
			{
				device.GetEepromConfig(Chip);
				storageSystemVariables.configurationCached = true;
			}
			return (int)storageSystemVariables.totallyStored;
		}

		public void Clear()
		{
			device.ClearEeprom(Chip);
		}

		public void RetrievePart(byte[] data, uint destAddress, out uint retrieved)
		{
			// A destAddress equal to data.Length passes this check and leads to a zero-length read
			// below.
			if (destAddress > data.Length)
			{
				string msg = string.Format("Attempt to store data from address {0} in array of size {1}", destAddress, data.Length);
				throw new EepromException(msg, ApplicationErrorsStorage.AttemptToExceedMaxStorageSize);
			}
			// Set before the device request so that HandleEepromData knows which array to copy the
			// incoming bytes into.
			storageSystemVariables.receivedData = data;
			// Reads the smaller of the space left in the chip and the space left in the buffer.
			// For maxCapacity 100, a 64-byte buffer and destAddress 16, n = min(84, 48) = 48.
			uint n = storageSystemVariables.maxCapacity - destAddress;
			if (n > data.Length - destAddress)
			{
				n = (uint)(data.Length - destAddress);
			}
			if (n > 0)
			{
				device.RetrieveEepromData(Chip, n, destAddress);
				// This is the count that HandleEepromData recorded, which is smaller than n if it
				// clamped the chunk.
				retrieved = storageSystemVariables.retrieved;
			}
			else
			{
				retrieved = 0;
			}
		}

		public void StorePart(byte[] data, uint sourceAddress, uint destAddress, out uint stored)
		{
			if (sourceAddress > data.Length)
			{
				string msg = string.Format("Attempt to index array of size {0} beyond bounds (index = {1})", data.Length, sourceAddress);
				throw new EepromException(msg, ApplicationErrorsStorage.ProgrammingError);
			}
			// At most one package is sent per call. With 300 bytes from sourceAddress 0 and a
			// 128-byte package limit, n = 128, and stored reports what the device confirmed.
			uint n = (uint)data.Length - sourceAddress;
			if (n > storageSystemVariables.maxNrOfBytesToSendInOnePackage)
			{
				n = storageSystemVariables.maxNrOfBytesToSendInOnePackage;
			}
			device.StoreEepromData(Chip, sourceAddress, destAddress, n, data);
			stored = storageSystemVariables.stored;
		}

		public virtual void Store(byte[] data, int offset = 0)
		{
			store.Store(data, offset);
			device.FlushEepromData(Chip, (uint)offset, (uint)data.Length); // The data needs to physically move from the X-AXIS controller to the eeprom chip
		}

		public virtual byte[] Retrieve(int offset = 0)
		{
			byte[] bytes;
			// Allows three attempts in all. The first two failures are reported and retried. The
			// third is thrown: structure errors are wrapped, and timeouts are rethrown unchanged.
			int maxAttempts = 3;
			int nrOfRetries = 0;
			while (true)
			{
				try
				{
					// Reset on each attempt so that the running total built by HandleEepromData
					// does not carry over from a failed try.
					storageSystemVariables.totallyRetrieved = 0;
					bytes = store.Retrieve(offset);
					break;
				}
				catch (InvalidDataStructureRetriableException e)
				{
					if (++nrOfRetries >= maxAttempts)
					{
						throw new InvalidDataStructureException(
							string.Format("'{0}' has an invalid datastructure", Name),
							ApplicationErrorsByteDataStore.InvalidDataStructure, e);
					}
					Trace.WriteLineIf(tsImageStore.TraceInfo, "------------------------------------------- Retry -----------------------------------------------");
					Utils.ReportError(new InvalidDataStructureException(
						string.Format("Problems reading '{0}''s configuration", Name),
						ApplicationErrorsByteDataStore.InvalidDataStructure, e));
				}
				catch (ApplicationTimeoutException e)
				{
					if (++nrOfRetries >= maxAttempts)
					{
						throw;
					}
					Trace.WriteLineIf(tsImageStore.TraceInfo, "------------------------------------------- Retry -----------------------------------------------");
					Utils.ReportError(e);
				}
				Trace.WriteLine(string.Format("Retry reading '{0}' for the {1}st time", Name, nrOfRetries));
			}

			return bytes;
		}
		#endregion

		#region IStoreSizeLimited implementation

		public void HandleEepromConfig(uint size, uint totallyStored,
			uint maxNrOfBytesToSendInOnePackage,
			byte byteValueWhenNotInitialized)
		{

			// Fills in the limits that GetMaxCapacity, GetTotallyStored and StorePart later read.
			if (storageSystemVariables != null)
			{
				storageSystemVariables.maxCapacity = size;
				storageSystemVariables.totallyStored = totallyStored;
				storageSystemVariables.maxNrOfBytesToSendInOnePackage = maxNrOfBytesToSendInOnePackage;
			}
		}

		public void HandleEepromStored(uint size, uint stored, uint totallyStored)
		{
			if (storageSystemVariables != null)
			{
				storageSystemVariables.stored = stored;
			}
		}

		public void HandleEepromData(uint destAddress, byte[] data, int i, uint n)
		{
			// Rejects a chunk whose declared range runs past the packet, for example i = 10 and n
			// = 8 in a 16-byte packet.
			if (i + n > data.Length)
			{
				throw new EepromException("Data format error", ApplicationErrorsStorage.DataFormatError);
			}
			Debug.Assert(destAddress + n > destAddress, "Integer overflow");
			if (storageSystemVariables != null)
			{
				byte[] receivedData = storageSystemVariables.receivedData;
				if (receivedData != null)
				{
					if (destAddress > receivedData.Length)
					{
						throw new EepromException(string.Format("Attempt to index beyond array (destAddress = {0}, reserved size = {1} [bytes])", destAddress, receivedData.Length), ApplicationErrorsStorage.ProgrammingError);
					}
					// Clamps instead of failing. With a 64-byte target, destAddress 60 and n 10,
					// only 4 bytes are copied, and retrieved becomes 4.
					if (n > receivedData.Length - destAddress)
					{
						Trace.WriteLine(string.Format(
							"Sender sent {0} bytes to put from address {1} in array of size {2} [bytes]", n, destAddress, receivedData.Length));
						n = (uint)(receivedData.Length - destAddress);
					}
					System.Buffer.BlockCopy(data, i, receivedData, (int)destAddress, (int)n);
					storageSystemVariables.retrieved = (uint)n;
					storageSystemVariables.totallyRetrieved += storageSystemVariables.retrieved;
					// Cleared after one copy, so any further chunk arriving before the next
					// RetrievePart is not copied.
					storageSystemVariables.receivedData = null;
				}
			}
		}

		private static uint CalcChecksum(List<byte> dataIn)
		{
			// The input must already be padded to whole 4-byte words.
			Trace.Assert((dataIn.Count % 4) == 0);
			uint checksum = 0;
			for (int i = 0; i < dataIn.Count; i += 4)
			{
				// Reads each word little-endian, so bytes 01 02 03 04 become 0x04030201, and XORs
				// all the words together.
				uint d = (((((uint)dataIn[i + 3]) << 8) + dataIn[i + 2]) << 8) + dataIn[i + 1];
				d = (d << 8) + dataIn[i];
				checksum = checksum ^ d;
			}
			return checksum;
		}

		private static byte[] DecorateWithChecksum_4ByteAligned(byte[] dataIn)
		{
			List<byte> data2Send = new List<byte>();
			data2Send.AddRange(dataIn);
			// Pads with zeros to a multiple of four; a 10-byte file gets 2 zero bytes.
			switch (dataIn.Length % 4)
			{
				case 3:
					data2Send.Add(0);
					break;
				case 2:
					data2Send.Add(0);
					data2Send.Add(0);
					break;
				case 1:
					data2Send.Add(0);
					data2Send.Add(0);
					data2Send.Add(0);
					break;
			}
			uint checksum = CalcChecksum(data2Send);
			// Appends the checksum low byte first, in the same byte order that CalcChecksum uses
			// to read words.
			data2Send.Add((byte)(checksum));
			data2Send.Add((byte)(checksum >> 8));
			data2Send.Add((byte)(checksum >> 16));
			data2Send.Add((byte)(checksum >> 24));

			return data2Send.ToArray();
		}

		/// <summary>
		/// Transmits the data found in location in the file system to the X-AXIS controller
		/// </summary>
		/// <param name="location"></param>
		/// <returns>
		///    nr of bytes transmitted
		/// </returns>
		public int TransmitFileContents(string location)
		{
			Trace.WriteLine(string.Format("{0}('{1}', '{2}')", Utils.GetFunctionCallDescription(this,
				MethodInfo.GetCurrentMethod().Name), Name, location));

			if (File.Exists(location))
			{
				FileInfo fileInfo = new FileInfo(location);
				// This call may send the configuration request. A 10-byte file then needs 12
				// padded bytes plus 4 checksum bytes, 16 in all.
				int memoryCapacity = GetMaxCapacity();
				// The limit is checked against the file length after padding and checksum are
				// added.
				if (((fileInfo.Length + 3) / 4) * 4 + 4 <= memoryCapacity)
				{
					byte[] bytes = File.ReadAllBytes(location);
					bytes = DecorateWithChecksum_4ByteAligned(bytes);
					Trace.WriteLine(string.Format("Store {0} bytes", bytes.Length));
					// The returned length is that of the decorated image, so it includes padding
					// and checksum.
					Store(bytes, 0);
					return bytes.Length;
				}
				else
				{
					throw new FlashException(string.Format(
						"Attempt to store {0} [bytes] ('{1}') in {2}, a memory of size {3} [bytes]",
						fileInfo.Length, location, Name, memoryCapacity));
				}
			}
			else
			{
				throw new FlashException(string.Format("Cannot open '{0}'", location));
			}
		}


		#endregion // IStoreSizeLimited implementation
		/// <summary>
		/// Skips null entries and returns the first store whose Chip matches. If none matches, it
		/// throws ChipNotFound instead of returning null.
		/// </summary>
		public static ImageStoreImpl ChiptoImageStore(int chip, IEnumerable<ImageStoreImpl> imageStores)
		{
			foreach (ImageStoreImpl imageStore in imageStores)
			{
				if (imageStore != null)
				{
					if (imageStore.Chip == chip)
					{
						return imageStore;
					}
				}
			}
			string msg = string.Format("No storage found for {0}", chip);
			throw new EepromException(msg, ApplicationErrorsStorage.ChipNotFound);
		}
	}
}
