using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Error types specific to measurement results.
    /// </summary>
    public enum MeasurementResultErrors
    {
        /// <summary>
        /// The AF contact time is negative.
        /// </summary>
        InvalidAFContactTime,

        /// <summary>
        /// The AF contact time is so small, it is probably zero.
        /// This might indicate that the wafer is not properly seated,
        /// so the first focus time would likely register a very small value.
        /// </summary>
        WarningAFContactTimeIsZero,

        /// <summary>
        /// The AF contact time is not zero, but lower than the minimum expected.
        /// </summary>
        WarningAFContactTimeTooSmall,

        /// <summary>
        /// The AF contact time is not zero, but higher than the maximum allowed.
        /// </summary>
        ErrorAFContactTimeTooLong,
    }

    /// <summary>
    /// An exception that can be thrown when analyzing measurement results.
    /// </summary>
    [Serializable]
    public class MeasurementResultException : WELRORAApplicationException
    {
        /// <summary>
        /// Every exception of this class reports this one category; the specific
        /// MeasurementResultErrors value is passed on as its integer code.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.SigmaMeasurementResults;
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MeasurementResultException"/> class.
        /// </summary>
        internal MeasurementResultException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MeasurementResultException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="error">The error code.</param>
        internal MeasurementResultException(string message, MeasurementResultErrors error)
            : base(message, errorCategory, (int)error)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MeasurementResultException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="error">The error code.</param>
        /// <param name="inner">The inner exception.</param>
        internal MeasurementResultException(string message, MeasurementResultErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MeasurementResultException"/> class.
        /// </summary>
        /// <param name="info">Serialized object data about the exception being
        /// thrown.</param>
        /// <param name="context">Contextual information about the source or
        /// destination.</param>
        protected MeasurementResultException(
            SerializationInfo info,
            StreamingContext context
        ) : base(info, context)
        {
        }
    }
}
