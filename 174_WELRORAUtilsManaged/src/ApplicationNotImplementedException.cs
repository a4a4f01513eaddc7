using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Thrown by a function of the application that has not been implemented (yet); the message
    /// names the function.
    /// </summary>
    [Serializable]
    public class ApplicationNotImplementedException : WELRORAApplicationException
    {
        public ApplicationNotImplementedException(string message)
            : base(message)
        {
        }

        protected ApplicationNotImplementedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
