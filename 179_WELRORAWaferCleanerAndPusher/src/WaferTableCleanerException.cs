using System;
using WELRORA.UtilsManaged;

namespace WELRORA.WaferCleanerAndPusher
{
    /// <summary>
    /// Exception present to enclose all problems with wafer table cleaner
    /// </summary>
    [Serializable]
    public class WaferTableCleanerException : WELRORAApplicationException
    {
        /// <summary>
        /// Every instance reports this category, and the specific cause goes in ErrorNumber.
        /// </summary>
        const ErrorCategory errorCategory = ErrorCategory.WaferTableCleaner;

        public WaferTableCleanerException(string message, ApplicationErrorsWaferCleaner error)
            : base(message)
        {
            ErrorCategory = errorCategory;
            // The enum value is stored as a plain int, so the enum numbering must stay stable for
            // anything that interprets the number.
            ErrorNumber = (int)error;
        }
    }
}
