/*
 * Same shape as InvalidDataStructureException but not derived from it, so a catch for one misses
 * the other; CompressionDecorator throws it for corrupt compressed data, wrapping the cause.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.ByteDataStore {
	[Serializable]
	public class InvalidDataStructureRetriableException : ByteDataStoreException {

		public InvalidDataStructureRetriableException() { }
		public InvalidDataStructureRetriableException(string message, ApplicationErrorsByteDataStore applicationError) : base(message, applicationError) { }
		public InvalidDataStructureRetriableException(string message, ApplicationErrorsByteDataStore applicationError, Exception inner) : base(message, applicationError, inner) { }
		protected InvalidDataStructureRetriableException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}
}
