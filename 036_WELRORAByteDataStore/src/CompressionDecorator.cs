/*
 * Compresses data on store and decompresses it on retrieve through UtilsCompress, either as a
 * decorator layer or through its static pair. Retrieve failures become ByteDataStore exceptions
 * with DecompressionError or ChecksumError codes, and the raw input is first dumped to the trace.
 */
using System.Diagnostics;
using System.IO;
using WELRORA.UtilsManaged;

namespace WELRORA.ByteDataStore {

	public class CompressionDecorator : StoreDecorator {
		public CompressionDecorator(IStoreExtended decoratedStore) : base(decoratedStore) {
		}

		public override void Store(byte[] data, int offset) {
			decoratedStore.Store(Decorate(data), offset);
		}

		public override byte[] Retrieve(int offset) {
			return RemoveDecoration(decoratedStore.Retrieve(offset));
		}


		/// <summary>
		/// Compress a byte array. 
		/// </summary>
		/// <param name="dataIn"></param>
		/// <returns></returns>
		public static byte[] Decorate(byte[] dataIn) {
			return UtilsCompress.compress(dataIn);
		}

		/// <summary>
		/// decompress the compressed array back to the raw byte array
		/// </summary>
		/// <param name="dataIn">The data in.</param>
		/// <returns></returns>
		public static byte[] RemoveDecoration(byte[] dataIn) {
			// An empty buffer is rejected with DecompressionError before the decompressor sees it.
			if (dataIn.Length == 0) {
				throw new InvalidDataStructureException(string.Format("Attempt to decompress a byte array of size {0}",
				dataIn.Length), ApplicationErrorsByteDataStore.DecompressionError);
			}
			try {
				byte[] dataDecompressed = UtilsCompress.decompress(dataIn);
				// A non-empty input that inflates to nothing is also treated as corrupt, and the
				// input bytes are traced before throwing.
				if (dataDecompressed.Length == 0) {
					string message = string.Format("A byte array of size {0} was decompressed to a byte array of size {1}", dataIn.Length, dataDecompressed.Length);
					Trace.WriteLine(message);
					Trace.WriteLine("Dump:");
					Trace.WriteLine(Utils.byteArray2a(dataIn));
					throw new InvalidDataStructureException(message, ApplicationErrorsByteDataStore.DecompressionError);
				}
				return dataDecompressed;
			} catch (InvalidDataException e) {
				// An InvalidDataException from the decompressor is rethrown as the retriable type
				// with ChecksumError, keeping the original as the inner exception.
				string message = "Checksum error while decompressing";
				Trace.WriteLine(message);
				Trace.WriteLine("Dump:");
				Trace.WriteLine(Utils.byteArray2a(dataIn));
				throw new InvalidDataStructureRetriableException(message, ApplicationErrorsByteDataStore.ChecksumError, e);

			}
		}
	}
}
