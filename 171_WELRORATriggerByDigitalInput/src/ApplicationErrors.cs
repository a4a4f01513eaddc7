/*
 * Error codes for digital-input trigger failures, tagged with their error category.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.TriggerByDigitalInput
{
	[ErrorCategoryAttribute(ErrorCategory.TriggerByDigitalInput)]
	public enum ApplicationErrors
	{
		Unspecified,
		ConfigurationErrorDigitalIO = 2
	}
}
