using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A failure reading, writing or addressing a chip memory (EEPROM/flash) of a device.
    /// </summary>
    [Serializable]
    public class EepromException : WELRORAApplicationException
    {
        public EepromException()
        {
        }

        public EepromException(string message, ApplicationErrorsStorage error)
            : base(message, error)
        {
        }

        public EepromException(string message, ApplicationErrorsStorage error, Exception inner)
            : base(message, error, inner)
        {
        }

        protected EepromException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
