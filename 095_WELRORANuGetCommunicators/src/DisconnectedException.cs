/*
 * Signals that the remote TCP peer closed the connection; both client communicators throw it when
 * a stream read returns zero bytes.
 */
using System;

namespace WELRORA.NuGet.Communicators
{
    public class DisconnectedException : CommunicatorException
    {
        public DisconnectedException(string message)
                : base(message)
        {
        }

        public DisconnectedException(string message, Exception innerException)
                : base(message, innerException)
        {
        }
    }
}
