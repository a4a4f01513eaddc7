/*
 * Prefixes data with its length as a 4-byte int on store. On retrieve it detects a blank medium,
 * validates the length and returns exactly that many bytes, dropping whatever trailing bytes the
 * underlying store handed back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace WELRORA.ByteDataStore {
	public class SizeDecorator : StoreDecorator {
		// header size is fixed at 4 bytes to store the size of the data
		private const ushort headerSize = 4;

		/// <summary>
		/// Fill value that an unwritten medium reads back as; the header counts as blank only if
		/// all 4 bytes equal it.
		/// </summary>
		private readonly byte byteValueWhenNotInitialized;

		public SizeDecorator(byte byteValueWhenNotInitialized, IStoreExtended decoratedStore) : base(decoratedStore) {
			this.byteValueWhenNotInitialized = byteValueWhenNotInitialized;
		}

		public override void Store(byte[] data, int offset) {
			decoratedStore.Store(Decorate(data), offset);
		}


		public override byte[] Retrieve(int offset) {
			byte[] dataIn = decoratedStore.Retrieve(offset);
			if (!IsInitialized(dataIn)) {
				throw new NotInitializedException("The eeprom is blank");
			}
			byte[] data = RemoveDecoration(dataIn);
			int storageConsumption = data.Length + headerSize;
			
			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, 
				"{0} [bytes] stored in section with capacity of {1} [bytes], {2:F1}% full",
				storageConsumption, decoratedStore.MaxCapacity, 100.0 * storageConsumption / MaxCapacity));
			return data;
		}
		public static byte[] Decorate(byte[] dataIn) {
			List<byte> data = new List<byte>();
			int sizeOfArray = dataIn.Length;
			// BitConverter uses the platform byte order, so writer and reader need the same
			// endianness; 10 payload bytes give a 14-byte result.
			byte[] arraySizeBytes = BitConverter.GetBytes(sizeOfArray);
			data.AddRange(arraySizeBytes);
			data.AddRange(dataIn);
			return data.ToArray();
		}
		
		public static byte[] RemoveDecoration(byte[] dataIn) {
			int index = 0;
			int sizeOfArray = BitConverter.ToInt32(dataIn, index);
			index += 4;
			// A length of -1 (an all-0xFF header) or 0 means never written; other negatives and
			// lengths beyond the buffer minus its header are corrupt, so a 100-byte buffer allows
			// at most 96.
			if ((sizeOfArray < -1)) {
				throw new NotInitializedException("Sanity check failed");
			} else if ((sizeOfArray == 0) || (sizeOfArray == -1)) {
				// indicates that the eeprom has never been written
				throw new NotInitializedException("Never been written");
			} else if (sizeOfArray > (dataIn.Length - headerSize)) {
				// sanity check failed
				throw new NotInitializedException(string.Format("Sanity check failed. Data size cannot exceed {0} - {1} = {2} [bytes], but the data indicates a size of {3} [bytes]",
					dataIn.Length, headerSize, dataIn.Length - headerSize, sizeOfArray));
			}
			// copy the data part of the buffer
			
			byte[] data = new byte[sizeOfArray];
			Buffer.BlockCopy(dataIn, index, data, 0, data.Length);

			return data;
		}
		private bool IsInitialized(byte[] bytes) {
			for (int index = 0; index < headerSize; index++) {
				if (bytes[index] != byteValueWhenNotInitialized) {
					return true;
				}
			}
			return false;
		}
	}
}
