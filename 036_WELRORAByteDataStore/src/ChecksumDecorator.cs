/*
 * Prefixes data with a two-byte CRC-16 when storing and checks and strips that prefix when
 * retrieving. It works either as a layer around another IStoreExtended or through the static
 * Decorate and RemoveDecoration pair, which must stay symmetric.
 */
using System;
using System.Collections.Generic;
using WELRORA.UtilsManaged;

namespace WELRORA.ByteDataStore {
	public class ChecksumDecorator : StoreDecorator {
		public ChecksumDecorator(IStoreExtended decoratedStore) : base(decoratedStore) {
		}
		
		public override void Store(byte[] data, int offset) {
			decoratedStore.Store(Decorate(data), offset);
		}

		public override byte[] Retrieve(int offset) {
			return RemoveDecoration(decoratedStore.Retrieve(offset));
		}

		public static byte[] Decorate(byte[] dataIn) {
			List<byte> data = new List<byte>();
			ushort crc = UtilsCRC.GetCRC_16(0, dataIn, 0, dataIn.Length);
			// High byte first: RemoveDecoration rebuilds the value as (b0 << 8) + b1, so a CRC of
			// 0x1234 is stored as 0x12, 0x34.
			data.Add((byte)((crc >> 8) & 0xFF));
			data.Add((byte)(crc & 0xFF));
			data.AddRange(dataIn);
			return data.ToArray();
		}
		public static byte[] RemoveDecoration(byte[] dataIn) {
			int index = 0;
			if (dataIn.Length < 2) {
				throw new InvalidDataStructureException(
					string.Format("Attempt to calculate 2 byte checksum of data array with size {0}", dataIn.Length),
					ApplicationErrorsByteDataStore.ProgrammingError);
			}
			ushort crcInEeprom = (ushort)((dataIn[index++] << 8) + dataIn[index++]);
			ushort crcStart = 2; // start of CRC calculation 
			// The CRC is recomputed from index 2, past the stored prefix; a mismatch throws with
			// ChecksumError and returns no data.
			ushort crcCalculated = UtilsCRC.GetCRC_16(0, dataIn, crcStart, dataIn.Length);

			if (crcInEeprom != crcCalculated) {
				throw new InvalidDataStructureException("Checksum mismatch", ApplicationErrorsByteDataStore.ChecksumError);
			}
			byte[] data = new byte[dataIn.Length - crcStart];
			Buffer.BlockCopy(dataIn, crcStart, data, 0, data.Length);

			return data;
		}
	}
}
