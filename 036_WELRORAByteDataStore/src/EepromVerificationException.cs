/*
 * Both message-taking constructors fix the error code to VerificationError, so callers pass only a
 * message and optionally an inner exception; the protected constructor serves serialization.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.ByteDataStore {
	[Serializable]
	public class EepromVerificationException : ByteDataStoreException {

		public EepromVerificationException() { }
		public EepromVerificationException(string message) : base(message, ApplicationErrorsByteDataStore.VerificationError) { }
		public EepromVerificationException(string message, Exception inner) : base(message, ApplicationErrorsByteDataStore.VerificationError, inner) { }
		
		protected EepromVerificationException(SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}
}
