/*
 * Exception raised by the TCP client communicators; both client classes throw it from Send when no
 * stream has been opened yet, and it derives from CommunicatorException.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.NuGet.Communicators.TCP
{
    [Serializable]
    public class TcpClientCommunicatorException : CommunicatorException
    {
        public TcpClientCommunicatorException()
        {
        }

        public TcpClientCommunicatorException(string message)
            : base(message)
        {
        }

        public TcpClientCommunicatorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, which passes the data on to the matching constructor of
        /// CommunicatorException.
        /// </summary>
        protected TcpClientCommunicatorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
