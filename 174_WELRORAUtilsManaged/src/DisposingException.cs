using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Thrown when a device object is disposed while a command is still being carried out.
    /// </summary>
    [Serializable]
    public class DisposingException : WELRORAApplicationException
    {
        public DisposingException(string message)
            : base(message)
        {
        }

        protected DisposingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
