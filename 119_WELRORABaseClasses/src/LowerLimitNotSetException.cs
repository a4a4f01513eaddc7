/*
 * Serializable application exception with no state of its own; each of its four constructors
 * forwards its message, inner exception or serialization data unchanged to
 * WELRORAApplicationException.
 */
using System;
using System.Runtime.Serialization;

using WELRORA.UtilsManaged;

namespace WELRORA.BaseClasses
{
    [Serializable]
    public class LowerLimitNotSetException : WELRORAApplicationException
    {
        public LowerLimitNotSetException()
        { }

        public LowerLimitNotSetException(string message)
            : base(message)
        { }

        public LowerLimitNotSetException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute relies on.
        /// </summary>
        protected LowerLimitNotSetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
