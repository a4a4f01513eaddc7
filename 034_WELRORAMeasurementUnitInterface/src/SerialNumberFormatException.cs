/*
 * Exception for serial numbers that fail a format check, derived from WELRORAApplicationException.
 * Each constructor passes straight to the base, including the protected one that rebuilds a
 * serialized instance.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.MeasurementUnitInterface
{
    #region Basic Exceptions

    [Serializable]
    public class SerialNumberFormatException : WELRORAApplicationException
    {
        public SerialNumberFormatException()
            : base() { }

        public SerialNumberFormatException(string message)
            : base(message) { }

        public SerialNumberFormatException(string message, System.Exception inner)
            : base(message, inner) { }

        protected SerialNumberFormatException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

    }

    #endregion Basic Exceptions

}
