using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A firmware or memory image that cannot be flashed (file missing, too large for the chip).
    /// </summary>
    [Serializable]
    public class FlashException : WELRORAApplicationException
    {
        public FlashException()
        {
        }

        public FlashException(string message)
            : base(message)
        {
        }

        public FlashException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected FlashException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
