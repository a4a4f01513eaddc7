/*
 * Defines the byte-store error codes and the exception that carries them. Each
 * ByteDataStoreException constructor given a code passes it as an integer, with the Communication
 * category, to the base application exception; the protected constructor serves serialization.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.ByteDataStore
{
	/// <summary>
	/// Values are implicit from zero at Unknown, so inserting or reordering members changes the
	/// codes passed on.
	/// </summary>
	public enum ApplicationErrorsByteDataStore : int
	{
		Unknown,
		ProgrammingError,
		SeeInnerException,
		WriteError,
		ReadError,
		ChecksumError,
		DecompressionError,
		HeaderTooSmall,
		NotInitialized,
		VerificationError,
		InvalidDataStructure
	}

	[Serializable]
	public class ByteDataStoreException : WELRORAApplicationException
	{
		private const ErrorCategory errorCategory = ErrorCategory.Communication;

		public ByteDataStoreException() : base()
		{
		}

		public ByteDataStoreException(string message, ApplicationErrorsByteDataStore applicationError) :
			base(message, errorCategory, (Int32)applicationError)
		{
		}

		public ByteDataStoreException(string message, ApplicationErrorsByteDataStore applicationError, System.Exception inner) :
			base(message, errorCategory, (Int32)applicationError, inner)
		{
		}

		protected ByteDataStoreException(
							SerializationInfo info,
							StreamingContext context) : base(info, context)
		{
		}
	}
}
