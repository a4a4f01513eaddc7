using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Exception for aborted measurements that could still be saved.
    /// </summary>
    public class PreservableAbortedMeasurementException : SharedClassesException
    {
        /// <summary>
        /// This constant is not read; both constructors assign ErrorSeverity.Warning directly.
        /// </summary>
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Warning;
        /// <summary>
        /// Measurement being processed during abort.
        /// </summary>
        public IMeasurement UnFinishedMeasurement { get; set; }

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner">Exception that caused the abort</param>
        /// <param name="unFinishedMeasurement">Unfinished measurement</param>
        public PreservableAbortedMeasurementException(string message, Exception inner, IMeasurement unFinishedMeasurement)
            : base(message, SharedClassesApplicationErrors.ErrorDuringMeasurement, inner)
        {
            // Holds the partial measurement so a handler can still save it; it is stored as given,
            // including null.
            UnFinishedMeasurement = unFinishedMeasurement;
            // Warning rather than Severe, since the measurement data is still usable.
            ErrorSeverity = ErrorSeverity.Warning;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="error">Error code</param>
        /// <param name="inner">Exception that caused the abort</param>
        /// <param name="unFinishedMeasurement">Unfinished measurement</param>
        public PreservableAbortedMeasurementException(string message, SharedClassesApplicationErrors error, Exception inner, IMeasurement unFinishedMeasurement)
            : base(message, error, inner)
        {
            // Same as the other constructor, except that the caller supplies the error code
            // instead of ErrorDuringMeasurement.
            UnFinishedMeasurement = unFinishedMeasurement;
            ErrorSeverity = ErrorSeverity.Warning;
        }
    }
}
