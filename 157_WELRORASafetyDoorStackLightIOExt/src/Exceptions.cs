/*
 * Defines the exception types this extension raises. Each one is tagged with the
 * OptionalExtensions error category and an error number taken from the ApplicationErrors value
 * passed in. The timeout subtype is what the servo wait loop throws, so callers can catch it and
 * retry.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    [System.Serializable]
    public class OptionalExtensionsException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.OptionalExtensions;

        /// <summary>
        /// Application Exception
        /// </summary>
        /// <param name="message"></param>
        public OptionalExtensionsException(string message, ApplicationErrors applicationError)
            : base(message)
        {
            this.ErrorCategory = errorCategory;
            // The enum member is stored as its underlying integer, so the reported number is that
            // member's numeric value.
            this.ErrorNumber = (int)applicationError;
        }

        /// <summary>
        /// Application Exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public OptionalExtensionsException(string message, ApplicationErrors applicationError, System.Exception inner)
            : base(message, inner)
        {
            this.ErrorCategory = errorCategory;
            this.ErrorNumber = (int)applicationError;
        }
    }
    /// <summary>
    /// Derives from OptionalExtensionsException, so a catch for the base type also catches this
    /// timeout.
    /// </summary>
    [System.Serializable]
    public class LeadframeHandlingModuleTimeoutException : OptionalExtensionsException
    {
        /// <summary>
        /// Application Exception
        /// </summary>
        /// <param name="message"></param>
        public LeadframeHandlingModuleTimeoutException(string message, ApplicationErrors error) : base(message, error)
        {
        }
    }
}
