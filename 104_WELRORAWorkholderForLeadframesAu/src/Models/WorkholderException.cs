/*
 * Exception for workholder faults: both constructors that take a message set the category to
 * Workholder and pass the ApplicationErrors value on as an int code.
 */
namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Models
{
    using System;
    using WELRORA.UtilsManaged;

    [Serializable]
    public class WorkholderException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.Workholder;

        public WorkholderException()
        {
        }

        public WorkholderException(string message, ApplicationErrors error)
        : base(message, errorCategory, (int)error)
        {
        }

        public WorkholderException(string message, ApplicationErrors error, Exception inner)
        : base(message, errorCategory, (int)error, inner)
        {
        }
    }
}
