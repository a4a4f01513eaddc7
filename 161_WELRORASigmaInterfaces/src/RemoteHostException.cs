/*
 * Exception for remote host errors. It uses the RemoteHostError category and the integer value of
 * the given RemoteHostErrors member as its code, and it is set to highest severity and shown in a
 * message box.
 */
namespace WELRORA.SigmaInterfaces
{
    using System;
    using WELRORA.UtilsManaged;

    [Serializable()]
    public class RemoteHostException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.RemoteHostError;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Highest;

        /// <summary>
        /// Both constructors set the severity and message-box flag after the base constructor has
        /// run.
        /// </summary>
        public RemoteHostException(string message, RemoteHostErrors error)
            : base(message, errorCategory, (int)error)
        {
            this.ErrorSeverity = defaultErrorSeverity;
            this.ShowInMessageBox = true;
        }
        public RemoteHostException(string message, RemoteHostErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
            this.ErrorSeverity = defaultErrorSeverity;
            this.ShowInMessageBox = true;
        }
    }
}
