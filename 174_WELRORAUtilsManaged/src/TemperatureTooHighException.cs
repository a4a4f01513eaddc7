using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Reported when a monitored temperature (e.g. of a sensor) gets hot or too hot.
    /// </summary>
    [Serializable]
    public class TemperatureTooHighException : SanityException
    {
        public TemperatureTooHighException(string message, SanityExceptionErrors error)
            : base(message, error)
        {
        }

        protected TemperatureTooHighException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
