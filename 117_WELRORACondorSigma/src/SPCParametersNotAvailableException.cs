/*
 * Defines the exception for when SPC parameters cannot be determined. Every constructor only
 * forwards its arguments to the matching WELRORAApplicationException constructor.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma {

    /// <summary>
    /// Die vorliegende Exception sollte geworfen werden sobald SPC-Parameter nicht ermittelbar sind.
    /// </summary>
    [Serializable]
    public class SPCParametersNotAvailableException : WELRORAApplicationException {

        public SPCParametersNotAvailableException() { }

        public SPCParametersNotAvailableException(string message) : base(message) { }

        public SPCParametersNotAvailableException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Used when the [Serializable] exception is deserialized. The base class restores its
        /// state from the serialization info.
        /// </summary>
        protected SPCParametersNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
