/*
 * Exception for coefficient data that cannot be processed, such as a section list with more scale
 * values than sections. The message constructors default the application error to
 * FilterCoefficientsException and set severity to Major.
 */
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using System;
using System.Linq;

namespace WELRORA.SharedClasses
{
    [Serializable]
    public class FilterCoefficientsException : SharedClassesException
    {
        const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.FilterCoefficientsException;
        const ErrorSeverity defaultSeverity = ErrorSeverity.Major;

        /// <summary>
        /// The parameterless constructor sets neither severity nor application error, leaving
        /// whatever the base class assigns.
        /// </summary>
        public FilterCoefficientsException()
        {
        }

        public FilterCoefficientsException(string message)
            : base(message, SharedClassesApplicationErrors.FilterCoefficientsException)
        {
            ErrorSeverity = defaultSeverity;
        }

        public FilterCoefficientsException(string message, SharedClassesApplicationErrors applicationError)
            : base(message, applicationError)
        {
            ErrorSeverity = defaultSeverity;
        }

        public FilterCoefficientsException(string message, SharedClassesApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        // Constructor needed for serialization when exception propagates from a remoting server to the client.
        protected FilterCoefficientsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

    }
}
