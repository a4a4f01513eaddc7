/*
 * Exception type for the MethodsAOI code. Its constructors pass a fixed MethodsAOI category and
 * the MethodAOIErrors value, cast to int, to the base class. They are internal, so only this
 * assembly can raise it.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.MethodsAOI
{
    [Serializable]
    public class MethodAOIException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.MethodsAOI;

        #region Constructors

        internal MethodAOIException()
        {
        }

        internal MethodAOIException(string message, MethodAOIErrors error) :
            base(message, errorCategory, (int)error)
        {
        }

        internal MethodAOIException(string message, MethodAOIErrors error, System.Exception inner) :
            base(message, errorCategory, (int)error, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute needs.
        /// </summary>
        internal MethodAOIException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion Constructors
    }
}
