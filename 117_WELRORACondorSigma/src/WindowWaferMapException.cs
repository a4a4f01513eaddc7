/*
 * Wafer-map window error type whose message-taking constructors set severity to Error; the
 * parameterless form leaves severity to the base class.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [Serializable]
    public class WindowWaferMapException : CondorSigmaException
    {
        const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        public WindowWaferMapException() : base() { }

        /// <summary>
        /// A message alone is reported as an unknown application error.
        /// </summary>
        public WindowWaferMapException(string message) : this(message, ApplicationErrors.Unknown) { }

        public WindowWaferMapException(string message, ApplicationErrors applicationError) : base(message, applicationError)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        /// <summary>
        /// The inner exception's error number becomes this exception's application error, so the
        /// original code carries over.
        /// </summary>
        public WindowWaferMapException(string message, CondorSigmaException inner) : base(message, (ApplicationErrors)inner.ErrorNumber, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }
    }
}
