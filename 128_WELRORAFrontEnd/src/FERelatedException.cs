/*
 * Base exception for front-end errors. It forwards every standard constructor, including the
 * serialization one, to WELRORAApplicationException, and ADCFrontEndEepromDataFormatException
 * derives from it.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.FrontEnd
{
    [Serializable]
    public class FERelatedException : WELRORAApplicationException
    {
        public FERelatedException() : base() { }
        public FERelatedException(string message) : base(message) { }
        public FERelatedException(string message, Exception inner) : base(message, inner) { }
        protected FERelatedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
