/*
 * Base exception for the communicators in this namespace, derived from ApplicationException and
 * marked serializable so an instance can be rebuilt from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.NuGet.Communicators
{
    [Serializable]
    public class CommunicatorException : ApplicationException
    {
        public CommunicatorException()
        {
        }

        public CommunicatorException(string message)
                : base(message)
        {
        }

        public CommunicatorException(string message, Exception innerException)
                : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor; the TCP client and listener exceptions chain their own
        /// protected constructors to it.
        /// </summary>
        protected CommunicatorException(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }
    }
}
