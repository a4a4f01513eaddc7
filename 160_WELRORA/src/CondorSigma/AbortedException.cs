/*
 * Defines a shared exception for aborted motion. Constructors that take a message mark it as a
 * Warning, and UserAbort exposes a fixed operator-abort message that callers can use.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [Serializable]
    public class AbortedException : SharedClassesException
    {
        private const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.AbortedException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Warning;
        private const string userAbort = "Abort of all motion requested by operator"; 
        
        
        /// <summary>
        /// Read-only access to the constant operator-abort text, so callers build the exception
        /// with the same wording each time.
        /// </summary>
        public static string UserAbort
        {
            get { return AbortedException.userAbort; }
        }

        /// <summary>
        /// Sets no severity, so ErrorSeverity keeps whatever the base constructor assigns.
        /// </summary>
        public AbortedException()
            : base()
        {
        }
        public AbortedException(string message, SharedClassesApplicationErrors applicationError)
            : base(message, applicationError)
            {
                ErrorSeverity = defaultSeverity;
            }
        /// <summary>
        /// Fixes the error code to AbortedException whatever the inner exception is, unlike the
        /// overload above, which takes the code from the caller.
        /// </summary>
        public AbortedException(string message, System.Exception inner)
            : base(message, SharedClassesApplicationErrors.AbortedException, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        protected AbortedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
