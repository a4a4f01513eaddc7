using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Reported when text typed by the user cannot be read as a number (often a decimal separator
    /// that does not match the culture); the FormatException is the inner exception.
    /// </summary>
    [Serializable]
    public class FloatingPointFormatCultureException : WELRORAApplicationException
    {
        public FloatingPointFormatCultureException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected FloatingPointFormatCultureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
