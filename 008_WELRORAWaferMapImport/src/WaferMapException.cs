/*
 * Defines the wafer map error codes and the exception that carries them, cast to int, under the
 * wafer map error category.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.WaferMapImport
{
	[ErrorCategory(ErrorCategory.WaferMap)]
	enum ApplicationErrorsWaferMap
	{
		Unspecified,
		SameRefPoints,
		SameIndex,
		MatrixCalculationException
	}

	[Serializable]
	public class WaferMapException : WELRORAApplicationException
	{
		const ErrorCategory errorCategory = ErrorCategory.WaferMap;
		const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

		/// <summary>
		/// Both constructors mark the error as severity Error and set ShowInMessageBox.
		/// </summary>
		internal WaferMapException(string message, ApplicationErrorsWaferMap error) : base(message, errorCategory, (int)error)
		{
			ErrorSeverity = defaultErrorSeverity;
			ShowInMessageBox = true;
		}

		internal WaferMapException(string message, ApplicationErrorsWaferMap error, Exception inner) : base(message, errorCategory, (int)error, inner)
		{
			ErrorSeverity = defaultErrorSeverity;
			ShowInMessageBox = true;
		}

		/// <summary>
		/// This is the deserialization constructor; severity and the message box flag are not set
		/// here.
		/// </summary>
		protected WaferMapException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
