/*
 * Exception raised when a filter file cannot be opened or its contents cannot be interpreted.
 * Every constructor except the serialization one sets severity to Major, and the message
 * constructors also tag the error as FilterFormatException.
 */
using System;
using WELRORA.UtilsManaged;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    [Serializable()]
    public class FilterFormatException : WELRORA.CondorSigma.SharedClassesException
    {
        const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.FilterFormatException;
        const ErrorSeverity defaultSeverity = ErrorSeverity.Major;

        /// <summary>
        /// The header parser uses this form for malformed array sizes; it sets an error number
        /// directly instead of passing an application error to the base.
        /// </summary>
        public FilterFormatException()
        {
            ErrorSeverity = defaultSeverity;
            ErrorNumber = 6;
        }

        public FilterFormatException(String message)
            : base(message, SharedClassesApplicationErrors.FilterFormatException)
        {
            ErrorSeverity = defaultSeverity;
        }

        public FilterFormatException(String message, Exception inner)
            : base(message, SharedClassesApplicationErrors.FilterFormatException, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        protected FilterFormatException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
