using System;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.Base
{
    /// <summary>
    /// Missing errorcategory, add it here:
    /// - define new SigmaTekException class
    /// - make sure the ApplicationErrors enum and its descriptions contain an element equal to the one used in the exception 
    /// </summary>
    [Serializable]
    public class SigmaTekException : WELRORAApplicationException
    {
        /// <summary>
        /// Every exception in this file reports under the SigmaTek category; subclasses only pick
        /// the ApplicationErrors value.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.SigmaTek;
        public SigmaTekException(String message, ApplicationErrors error) : base(message, errorCategory, (int)error)
        {
            // Only this constructor sets Accumulate; the inner-exception constructor keeps the
            // base default.
            this.Accumulate = true;
        }

        public SigmaTekException(String message, ApplicationErrors error, System.Exception inner) : base(message, errorCategory, (int)error, inner) { }
    }

    /// <summary>
    /// Missing errorcategory, add it here:
    /// - define new SigmaTekException class
    /// - make sure the ApplicationErrors enum and its descriptions contain an element equal to the one used in the exception 
    /// </summary>
    [Serializable]
    public class AccessDeniedSigmaTekException : SigmaTekException
    {
        /// <summary>
        /// The constructor is internal, so only this assembly can raise it even though the type is
        /// public.
        /// </summary>
        internal AccessDeniedSigmaTekException(String message) : base(message, ApplicationErrors.AccessDenied) { }
    }

    /// <summary>
    /// Missing errorcategory, add it here:
    /// - define new SigmaTekException class
    /// - make sure the ApplicationErrors enum and its descriptions contain an element equal to the one used in the exception 
    /// </summary>
    [Serializable]
    class CannotFindAddressSigmaTekException : SigmaTekException
    {
        public CannotFindAddressSigmaTekException(String message) : base(message, ApplicationErrors.ObjectNotFound) { }
    }

    [Serializable]
    internal class PLCBootErrorOrWrongFirmware : SigmaTekException
    {
        /// <summary>
        /// This always wraps a cause, so it goes through the inner-exception constructor and never
        /// sets Accumulate.
        /// </summary>
        public PLCBootErrorOrWrongFirmware(string message, Exception inner) : base(message, ApplicationErrors.PlcNotRunningExpectedVersion, inner)
        {
        }
    }
}
