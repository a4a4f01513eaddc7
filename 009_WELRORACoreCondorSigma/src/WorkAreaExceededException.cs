/*
 * Exception for a work-area violation. When built with a message, it carries
 * ApplicationErrors.WorkAreaExceededException and Exclamation severity, is marked not to
 * accumulate, and is shown in a message box. The parameterless and serialization constructors only
 * call the base, so those settings are not applied there.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    [Serializable]
    public class WorkAreaExceededException : CoreCondorSigmaException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.WorkAreaExceededException;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Exclamation;

        public WorkAreaExceededException()
            : base()
        {
        }

        public WorkAreaExceededException(string message)
            : base(message, defaultError)
        {
            this.Accumulate = false;
            this.ErrorSeverity = defaultErrorSeverity;
            this.ShowInMessageBox = true;
        }

        public WorkAreaExceededException(string message, Exception inner)
            : base(message, defaultError, inner)
        {
            this.Accumulate = false;
            this.ErrorSeverity = defaultErrorSeverity;
            this.ShowInMessageBox = true;
        }

        protected WorkAreaExceededException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
