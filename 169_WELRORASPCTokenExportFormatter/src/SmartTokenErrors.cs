using System;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCTokenExportFormatter
{
    /// <summary>Represents errors that occur when using the SPC token export formatter.</summary>
    [ErrorCategoryAttribute(ErrorCategory.SmartTokenFormatter)]
    public enum SpcTokenErrors
    {
        /// <summary>An unkown error occured.</summary>
        Unkown,

        /// <summary>Error evaluating a token.</summary>
        EvaluationError
    }

    /// <summary>Represents some kind of error using <see cref="SmartTokenExportFormatter"/>.</summary>
    public class SpcTokenException : WELRORAApplicationException
    {
        /// <summary>
        /// Every instance is filed under this category, the same one the attribute on
        /// SpcTokenErrors names, so the two must be changed together. The constructors pass the
        /// enum value cast to int as the error code, so Unkown becomes 0 and EvaluationError
        /// becomes 1. Reordering or inserting enum members changes the codes already in use.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.SmartTokenFormatter;

        /// <summary>Initializes a new instance of the <see cref="SpcTokenException"/> class with a specified error message.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="error">Specific smart token formatter error.</param>
        public SpcTokenException(string message, SpcTokenErrors error) : base(message, errorCategory, (int)error) { }

        /// <summary>Initializes a new instance of the <see cref="SpcTokenException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="error">Specific smart token formatter error.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public SpcTokenException(string message, SpcTokenErrors error, Exception inner) : base(message, errorCategory, (int)error, inner) { }
    }
}
