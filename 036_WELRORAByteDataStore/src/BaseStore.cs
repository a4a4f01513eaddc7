using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using WELRORA.UtilsManaged;

namespace WELRORA.ByteDataStore {
	/// <summary>
	/// This class provides the basic functionality to store and retrieve a byte array of a machine configuration class
	/// There are support functions to compress and to inflate the byte array. And to add and strip a CRC.
	/// </summary>
	public class BaseStore : IStoreExtended {

		/// <summary>
		/// Read from the chip on the first Store or Retrieve call and cached; stays 0 until then.
		/// </summary>
		public int MaxCapacity { get; private set; }

		/// <summary>
		/// Constructor. Provides means to get and set the configuration byte array. 
		/// </summary>
		public BaseStore(IStoreSizeLimited storeSizeLimited) : this("NoName", storeSizeLimited) {
		}

		/// <summary>
		/// The name appears only in trace, progress and exception messages.
		/// </summary>
		public BaseStore(string name, IStoreSizeLimited storeSizeLimited) {
			this.name = name;
			this.storeSizeLimited = storeSizeLimited;
		}
		/// <summary>
		/// Adds a checksum to a byte array, compresses it and puts the size of the compressed data in front of it.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static byte[] CompressByteArrayForEeprom(byte[] data) {
			// The checksum covers the raw data and is compressed with it, so only the size header
			// sits outside. For example, 100 bytes become 102 with the CRC, then N compressed
			// bytes, then N + 4 with the header.
			byte[] dataWithCrc = ChecksumDecorator.Decorate(data);
			byte[] compressedDataWithSize = CompressionDecorator.Decorate(dataWithCrc);
			byte[] returnData = SizeDecorator.Decorate(compressedDataWithSize);
			return returnData;
		}

		/// <summary>
		/// Removes the size field, decompresses a byte array and checks if the checksum comes out right.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static byte[] DecompressByteArrayFromEeprom(byte[] data) {
			// get compressed data from byte array 
			return ChecksumDecorator.RemoveDecoration(CompressionDecorator.RemoveDecoration(SizeDecorator.RemoveDecoration(data)));
		}
		
		/// <summary>
		/// Stores a byte array to the Eeprom
		/// </summary>
		/// <param name="data"></param>
		public virtual void Store(byte[] data, int offset) {
			// Store may be called with any offset, but the effective capacity below, which
			// Retrieve uses, is fixed by the offset of the first call only.
			Trace.WriteLine(string.Format("{0}({1} bytes, offset = {2} in '{3}')",
				MethodInfo.GetCurrentMethod().Name,
				data.Length,
				offset, name));

			// Later calls with a different offset reuse the effective capacity computed here.
			if (MaxCapacity == 0) {
				MaxCapacity = storeSizeLimited.GetMaxCapacity();
				effectiveCapacity = MaxCapacity - offset;  
				
			}
			if (offset + data.Length > MaxCapacity) {
				throw new InvalidDataStructureException(string.Format("Attempt to store {0} bytes at offset = {1}, in storage medium '{2}' with capacity = {3}",
					data.Length, offset, name, MaxCapacity), ApplicationErrorsByteDataStore.ProgrammingError);
			}

			uint totalBytesStored = 0;
			uint totalOffset = (uint)offset;
			uint bytesStored;

			Stopwatch sw = new Stopwatch();
			sw.Start();
			while (totalBytesStored < data.Length) {
				// A part write may store fewer bytes than asked, so the source index and chip
				// offset both advance by what was actually written.
				storeSizeLimited.StorePart(data, totalBytesStored, totalOffset, out bytesStored);
				// Without this check a medium that accepts nothing would keep the loop spinning
				// forever.
				if (bytesStored == 0) {
					throw new NoBytesRetrievedException(string.Format("Storing {0} [bytes] in '{1}', nothing stored", data.Length - totalBytesStored, name), 
						ApplicationErrorsByteDataStore.WriteError);
				}
				totalBytesStored += bytesStored;
				totalOffset += bytesStored;
				// This is integer arithmetic: 50 of 300 bytes gives 16, not 16.67.
				double percentageActual = (100 * totalBytesStored) / data.Length;
				// A new progress message goes out only when the percentage has moved by more than
				// 3 points since the last one.
				if (Math.Abs(percentageLastReported - percentageActual) > percentageThreshold) {
					Utils.ReportProgress((int)Math.Round(percentageActual),
					  string.Format(CultureInfo.InvariantCulture, "Stored {0,3:F0}% of {1} bytes in '{2}'", percentageActual, data.Length, name));
					percentageLastReported = percentageActual;
				}
			}
			sw.Stop();
			double bytesPerSecondStore = (totalBytesStored / sw.Elapsed.TotalSeconds);
			// Progress 0 follows the finished transfer.
			Utils.ReportProgress(0, string.Format("{0} [bytes] have been stored in '{1}'", data.Length, name));
		}

		/// <summary>
		/// Retrieves a byte array from the eeprom 
		/// </summary>
		public virtual byte[] Retrieve(int offset) {
			if (MaxCapacity == 0) {
				MaxCapacity = storeSizeLimited.GetMaxCapacity();
				effectiveCapacity = MaxCapacity - offset;
			}
			// The whole effective capacity is read, whatever was stored; the size header layer
			// trims it later.
			int bytesToRetrieve = effectiveCapacity;
			if (effectiveCapacity <= 0 || bytesToRetrieve > effectiveCapacity) {
				throw new InvalidDataStructureException(string.Format("Attempt to retrieve {0} bytes from storage medium '{1}' with capacity = {2}",
					bytesToRetrieve, name, effectiveCapacity), ApplicationErrorsByteDataStore.ReadError);
			}
			byte[] data = new byte[offset + bytesToRetrieve];

			uint totalBytesRetrieved = 0;
			uint bytesRetrieved;
			Stopwatch sw = new Stopwatch();
			sw.Start();
			while(totalBytesRetrieved <data.Length) {
				// RetrievePart gets only the buffer position, not a chip offset.
				storeSizeLimited.RetrievePart(data, totalBytesRetrieved, out bytesRetrieved);
				if (bytesRetrieved == 0) {
					throw new NoBytesRetrievedException(string.Format("Requested {0} [bytes], not getting more than {1} [bytes] from '{2}'", data.Length, totalBytesRetrieved, name) , 
						ApplicationErrorsByteDataStore.ReadError);
				}
				totalBytesRetrieved += bytesRetrieved; 
				double percentageActual = (100 * totalBytesRetrieved) / data.Length;
				if (Math.Abs(percentageLastReported - percentageActual) > percentageThreshold) {
					Utils.ReportProgress((int)Math.Round(percentageActual),
						string.Format(CultureInfo.InvariantCulture, "Retrieved {0,3:F0}% of {1} bytes from '{2}'", percentageActual, data.Length, name));
					percentageLastReported = percentageActual;
				}
			}
			sw.Stop();
			double bytesPerSecondRetrieved = (totalBytesRetrieved / sw.Elapsed.TotalSeconds);

			Utils.ReportProgress(0, string.Format("Retrieved configuration from '{0}'", name));

			if (offset != 0) {
				byte[] dataDeOffseted = new byte[effectiveCapacity];
				Array.Copy(data, offset, dataDeOffseted, 0, effectiveCapacity);
				return dataDeOffseted;
			} else {
				return data;
			}
		}

		private IStoreSizeLimited storeSizeLimited;
		private string name;
		private int effectiveCapacity;
		private double percentageLastReported; // flag to save on number of update messages send
		private const double percentageThreshold = 3; // make sure to send messages only when this is reached or 100 %
	}
}
