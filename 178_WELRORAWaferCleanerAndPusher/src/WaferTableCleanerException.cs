/*
 * Error codes and the exception type for the wafer table cleaner. Each exception carries the
 * WaferCleaner category and the enum value cast to int, both passed to the base application
 * exception.
 */
using System;
using WELRORA.WaferCleanerAndPusher;
using WELRORA.UtilsManaged;

namespace WELRORA.WaferCleanerAndPusher
{
	[WELRORA.UtilsManaged.ErrorCategoryAttribute(ErrorCategory.WaferCleaner)]
	public enum ApplicationErrorsWaferCleaner
	{
		/// <summary>
		/// The int code is the declaration position, so Unspecified is 0 and
		/// ConfigurationErrorDigitalIO is 5.
		/// </summary>
		Unspecified,
		Bypasses,
		TimeoutWaitingForWaferCleanerUp,
		TimeoutWaitingForWaferCleanerDown,
		UpAndDownSensorsWaferTableCleanerAreBothSet, 
		ConfigurationErrorDigitalIO,
	}

	[Serializable]
	public class WaferTableCleanerException : WELRORAApplicationException
	{
		private const ErrorCategory errorCategory = ErrorCategory.WaferCleaner;

		public WaferTableCleanerException(string message, ApplicationErrorsWaferCleaner error)
			: base(message, errorCategory, (int)error)
		{
		}
	}
}
