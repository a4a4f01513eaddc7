using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// An error of the Halcon image processing (033, 041). The code and its category come from the
    /// calling library's ApplicationErrors value.
    /// </summary>
    [Serializable]
    public class ComputerVisionException : WELRORAApplicationException
    {
        public ComputerVisionException(string message, Enum error) : base(message, error)
        {
        }

        public ComputerVisionException(string message, Enum error, Exception inner) : base(message, error, inner)
        {
        }

        protected ComputerVisionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
