using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Thrown when an problem is detected while building and using a mehcanically corrected x-y table map
    /// </summary>
    [Serializable]
    public class XYTableMapException : CoreCondorSigmaException
    {
        /// <summary>
        /// The constructor passes these values literally instead of using the constants.
        /// </summary>
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Warning;
        private const ApplicationErrors defaultError = ApplicationErrors.XYTableMapException;

        /// <summary>
        /// XYTableMapException
        /// </summary>
        /// <param name="message"></param>
        public XYTableMapException(string message)
            : base(message, ApplicationErrors.XYTableMapException)
        {
            ErrorSeverity = ErrorSeverity.Warning;
        }
    }
}
