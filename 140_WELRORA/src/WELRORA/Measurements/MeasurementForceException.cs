/*
 * Represents force-measurement failures under the fixed KMM error category: the internal
 * constructors pass a message and an ApplicationErrors value, cast to int, to the base application
 * exception, optionally with an inner exception.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Measurements
{
    [Serializable]
    public class MeasurementForceException : WELRORAApplicationException
    {
        const ErrorCategory errorCategory = ErrorCategory.KMM;

        internal MeasurementForceException()
        {
        }
        internal MeasurementForceException(string message, ApplicationErrors error)
            : base(message, errorCategory, (int)error)
        {
        }
        internal MeasurementForceException(string message, ApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
        }

        /// <summary>
        /// Lets the [Serializable] exception be rebuilt from SerializationInfo through the base
        /// class.
        /// </summary>
        protected MeasurementForceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

    }
}
