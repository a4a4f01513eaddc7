/*
 * Defines the exception type and error numbers for stacklight state failures; both constructors
 * pin the category to StacklightState and pass the enum value on as an integer, so Unspecified
 * becomes 0.
 */
using System;
using WELRORA.UtilsManaged;

namespace StacklightState
{
	[ErrorCategoryAttribute(ErrorCategory.StacklightState)]
	public enum StacklightStateErrors
	{
		Unspecified = 0,
	}

	public class StacklightStateException : WELRORAApplicationException
	{
		const ErrorCategory errorCategory = ErrorCategory.StacklightState;
		public StacklightStateException(string message, StacklightStateErrors errorNumber)
			: base(message, errorCategory, (int)errorNumber)
		{ }

		public StacklightStateException(string message, StacklightStateErrors errorNumber, Exception inner)
			: base(message, errorCategory, (int)errorNumber, inner)
		{ }
	}
}
