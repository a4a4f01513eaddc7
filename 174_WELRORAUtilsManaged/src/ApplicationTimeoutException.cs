/*
 * Exception for a device or a wait that did not answer in time. It offers the usual message and
 * inner-exception constructors of the application exception base, plus the serialization
 * constructor a [Serializable] exception needs.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A device or a wait did not answer in time.
    /// </summary>
    [Serializable]
    public class ApplicationTimeoutException : WELRORAApplicationException
    {
        public ApplicationTimeoutException()
        {
        }

        public ApplicationTimeoutException(string message)
            : base(message)
        {
        }

        public ApplicationTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ApplicationTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
