/*
 * Exception the TCP listener communicators throw in their receive loops when a read fills the
 * whole buffer or returns zero bytes, and wrap around an InvalidOperationException from accepting.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.NuGet.Communicators.TCP
{
    [Serializable]
    public class TcpListenerCommunicatorException : CommunicatorException
    {
        public TcpListenerCommunicatorException()
        {
        }

        public TcpListenerCommunicatorException(string message)
            : base(message)
        {
        }

        public TcpListenerCommunicatorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, which passes the data on to the matching constructor of
        /// CommunicatorException.
        /// </summary>
        protected TcpListenerCommunicatorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
