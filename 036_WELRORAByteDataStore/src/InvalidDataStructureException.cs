/*
 * Exception for stored data that fails a structural check, with the error code chosen by the
 * thrower; here it signals checksum mismatches, empty decompression results and capacity overruns.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.ByteDataStore {
	[Serializable]
	public class InvalidDataStructureException : ByteDataStoreException {

		public InvalidDataStructureException() { }
		public InvalidDataStructureException(string message, ApplicationErrorsByteDataStore applicationError) : base(message, applicationError) { }
		public InvalidDataStructureException(string message, ApplicationErrorsByteDataStore applicationError, Exception inner) : base(message, applicationError, inner) { }
		protected InvalidDataStructureException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}
}
