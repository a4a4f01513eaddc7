/*
 * Defines a shared exception for a measurement with no samples. Every constructor that takes a
 * message marks it Severe, and those that take an error code also copy that code into ErrorNumber.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;


namespace WELRORA.CondorSigma
{
    [Serializable]
    public class NoMeasurementSamplesException : SharedClassesException
    {
        private const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.NoMeasurementSamplesException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Severe;
        /// <summary>
        /// Sets neither severity nor error number, so both stay as the base constructor leaves
        /// them.
        /// </summary>
        public NoMeasurementSamplesException()
            : base()
        {
        }

        /// <summary>
        /// For callers that give only a message, this overload supplies the
        /// NoMeasurementSamplesException code itself.
        /// </summary>
        public NoMeasurementSamplesException(string message)
            : base(message, SharedClassesApplicationErrors.NoMeasurementSamplesException)
        {
            ErrorSeverity = defaultSeverity;
        }
        public NoMeasurementSamplesException(string message, SharedClassesApplicationErrors applicationError)
            : base(message, applicationError)
        {
            ErrorSeverity = defaultSeverity;
            // Casts the enum to its underlying integer, so whichever
            // SharedClassesApplicationErrors member is passed in becomes the numeric ErrorNumber.
            ErrorNumber = (int)applicationError;
        }



        public NoMeasurementSamplesException(string message, SharedClassesApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
            ErrorSeverity = defaultSeverity;
            ErrorNumber = (int)applicationError;
        }

        /// <summary>
        /// Used when deserializing, and hands all state to the base constructor.
        /// </summary>
        protected NoMeasurementSamplesException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
