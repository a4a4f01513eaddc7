using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Reported (usually through Utils.ReportError, without stopping) when a sanity check finds a
    /// setting or a device state that is probably wrong.
    /// </summary>
    [Serializable]
    public class SanityException : WELRORAApplicationException
    {
        public SanityException(string message)
            : base(message, SanityExceptionErrors.Unspecified)
        {
        }

        public SanityException(string message, SanityExceptionErrors error)
            : base(message, error)
        {
        }

        public SanityException(string message, SanityExceptionErrors error, Exception inner)
            : base(message, error, inner)
        {
        }

        protected SanityException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
