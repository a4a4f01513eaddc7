/*
 * Exception type for the SECS/GEM layer. The two message constructors stamp each instance with the
 * SecsGem category, Warning severity and the numeric value of the given ApplicationErrors code,
 * while the settable classification picks the host alarm. The two subclasses only fix the code,
 * one for a missing measurement result and one for a rejected remote command.
 */
using System;

namespace WELRORA.SecsGemUsingWeitblick
{
	[Serializable()]
	internal class SecsGemUsingTalranixException : WELRORA.UtilsManaged.WELRORAApplicationException
	{
		/// <summary>
		/// Used by both message constructors; the parameterless constructor does not assign
		/// category, severity or number.
		/// </summary>
		private const UtilsManaged.ErrorCategory errorCategory = UtilsManaged.ErrorCategory.SecsGem;
		private const UtilsManaged.ErrorSeverity defaultErrorSeverity = UtilsManaged.ErrorSeverity.Warning;

		/// <summary>The alarm the host is told of for this error.</summary>
		public UtilsManaged.SecsGemErrorClassification SecsGemErrorClassification { get; set; }

		internal SecsGemUsingTalranixException()
			: base()
		{
			// No specific implementation.
		}

		internal SecsGemUsingTalranixException(string message, ApplicationErrors applicationError)
			: base(message)
		{
			ErrorCategory = errorCategory;
			ErrorSeverity = defaultErrorSeverity;
			ErrorNumber = (int)applicationError;
		}

		internal SecsGemUsingTalranixException(string message, ApplicationErrors applicationError, Exception inner)
			: base(message, inner)
		{
			ErrorCategory = errorCategory;
			ErrorSeverity = defaultErrorSeverity;
			ErrorNumber = (int)applicationError;
		}
	}

	class MeasurementResultNotFoundException : SecsGemUsingTalranixException
	{
		internal MeasurementResultNotFoundException(string message) : base(message, ApplicationErrors.MeasurementResultNotFound) { }
	}

	class RemoteCommandException : SecsGemUsingTalranixException
	{
		internal RemoteCommandException(string message) : base(message, ApplicationErrors.RemoteCommandRejected) { }
	}
}
