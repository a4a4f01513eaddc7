/*
 * Defines the exception types the wafer loader code raises, each built on
 * WELRORAApplicationException so that it carries a message, an error category and a numeric code.
 * The two families differ only in the category they pass to the base: ClientServerDetector for
 * WaferLoaderException and ClientServerManipulator for MinoVelWaferLoaderException. The
 * ApplicationErrors value is cast to int to form the code. The subclasses add no state and only
 * choose which family they report under.
 */
using System;
namespace WELRORA.MinoVel.WaferLoader
{
	[Serializable]
	public class WaferLoaderException : UtilsManaged.WELRORAApplicationException
	{
		private const UtilsManaged.ErrorCategory errorCategory = UtilsManaged.ErrorCategory.ClientServerDetector;

		internal WaferLoaderException()
		{
		}

		/// <summary>
		/// The category is written out in the base call rather than read from errorCategory, so
		/// changing the constant alone does not change the category reported.
		/// </summary>
		internal WaferLoaderException(string message, ApplicationErrors error) : base(message, UtilsManaged.ErrorCategory.ClientServerDetector, (int)error)
		{
		}

		internal WaferLoaderException(string message, ApplicationErrors error, Exception inner) : base(message, UtilsManaged.ErrorCategory.ClientServerDetector, (int)error, inner)
		{
		}
	}

	[Serializable]
	public class MinoVelWaferLoaderException : UtilsManaged.WELRORAApplicationException
	{
		private const UtilsManaged.ErrorCategory errorCategory = UtilsManaged.ErrorCategory.ClientServerManipulator;

		internal MinoVelWaferLoaderException()
		{
		}

		internal MinoVelWaferLoaderException(string message, ApplicationErrors error) : base(message, UtilsManaged.ErrorCategory.ClientServerManipulator, (int)error)
		{
		}

		internal MinoVelWaferLoaderException(string message, ApplicationErrors error, Exception inner) : base(message, UtilsManaged.ErrorCategory.ClientServerManipulator, (int)error, inner)
		{
		}

		/// <summary>
		/// Deserialization constructor, which hands the serialized state to the base's
		/// serialization constructor.
		/// </summary>
		internal MinoVelWaferLoaderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// Passes the message and error straight through, so a disconnection reports under
	/// ClientServerManipulator with the caller's error code.
	/// </summary>
	public class MinoVelWaferLoaderDisconnectedException : MinoVelWaferLoaderException
	{
		internal MinoVelWaferLoaderDisconnectedException(string message, ApplicationErrors error) : base(message, error)
		{
		}
	}

	[Serializable]
	class WaferTypeUnknownException : WaferLoaderException
	{
		public WaferTypeUnknownException(string message, ApplicationErrors applicationError) : base(message, applicationError)
		{
		}

		public WaferTypeUnknownException(string message, ApplicationErrors applicationError, System.Exception inner) : base(message, applicationError, inner)
		{
		}
	}
}
