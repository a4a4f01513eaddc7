/*
 * Exception for a barcode that cannot be parsed. Both constructors pass the fixed
 * NoBarcodeParseException code to the base class, then set deferred severity and request a message
 * box.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [Serializable]
    public class NoBarcodeParseException : CondorSigmaException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Deferred;
        private const ApplicationErrors defaultError = ApplicationErrors.NoBarcodeParseException;

        public NoBarcodeParseException(string message)
            : base(message, defaultError)
        {
            // Assigned after the base constructor runs, so these values replace whatever the base
            // set.
            ErrorSeverity = defaultErrorSeverity;
            ShowInMessageBox = true;
        }

        public NoBarcodeParseException(string message, Exception inner)
            : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
            ShowInMessageBox = true;
        }
    }
}
