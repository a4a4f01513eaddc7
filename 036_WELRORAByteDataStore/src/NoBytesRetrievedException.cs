/*
 * Exception with a caller-chosen error code; BaseStore throws it when a partial store or retrieve
 * reports zero bytes moved, which would otherwise leave its transfer loop spinning.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.ByteDataStore {
	[Serializable]
	public class NoBytesRetrievedException : ByteDataStoreException {
		public NoBytesRetrievedException() {
		}

		public NoBytesRetrievedException(string message, ApplicationErrorsByteDataStore applicationError) : base(message, applicationError) {
		}

		public NoBytesRetrievedException(string message, ApplicationErrorsByteDataStore applicationError, Exception inner) : base(message, applicationError, inner) {
		}

		protected NoBytesRetrievedException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) {
		}
	}
}
