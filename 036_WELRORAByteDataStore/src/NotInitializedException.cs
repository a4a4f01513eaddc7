/*
 * Two exceptions whose message constructors fix their error codes to HeaderTooSmall and
 * NotInitialized respectively, plus serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.ByteDataStore {
	[Serializable]
	public class HeaderTooSmallException : ByteDataStoreException {

		public HeaderTooSmallException() { }
		public HeaderTooSmallException(string message) : base(message, ApplicationErrorsByteDataStore.HeaderTooSmall) { }
		public HeaderTooSmallException(string message, Exception inner) : base(message, ApplicationErrorsByteDataStore.HeaderTooSmall, inner) { }

		protected HeaderTooSmallException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	/// SizeDecorator throws this when the header still holds the blank-medium fill value, when the
	/// stored length is 0 or -1, or when the length fails its sanity checks.
	/// </summary>
	[Serializable]
	public class NotInitializedException : ByteDataStoreException {

		public NotInitializedException() { }
		public NotInitializedException(string message) : base(message, ApplicationErrorsByteDataStore.NotInitialized) { }
		public NotInitializedException(string message, Exception inner) : base(message, ApplicationErrorsByteDataStore.NotInitialized, inner) { }

		protected NotInitializedException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}
}
