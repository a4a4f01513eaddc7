/*
 * Exception for when no tester is connected. Every constructor passes the NotConnected code to the
 * base class and then sets deferred severity, without changing the message box setting.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [Serializable]
    public class NoTesterConnectedException : CondorSigmaException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Deferred;
        private const ApplicationErrors defaultError = ApplicationErrors.NotConnected;
        /// <summary>
        /// Uses the fixed message "No tester connected" when no message is given.
        /// </summary>
        public NoTesterConnectedException() : base("No tester connected", defaultError)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public NoTesterConnectedException(string message)
            : base(message, defaultError)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public NoTesterConnectedException(string message, Exception inner)
            : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        /// <summary>
        /// Deserialization constructor. Severity is reassigned after the base constructor, so a
        /// deserialized instance ends up deferred whatever the serialized data held.
        /// </summary>
        protected NoTesterConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ErrorSeverity = defaultErrorSeverity;
        }
    }
}
