/*
 * Defines the exception for when the test result definition cannot be determined. It adds no
 * members of its own, and each constructor passes straight to the base.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma {

    /// <summary>
    /// Die vorliegende Exception sollte geworfen werden sobald die Testergebnisdefiniton nicht ermittelbar ist.
    /// </summary>
    [Serializable]
    public class TestResultDefinitionNotAvailableException : WELRORAApplicationException {

        public TestResultDefinitionNotAvailableException() { }

        public TestResultDefinitionNotAvailableException(string message) : base(message) { }

        /// <summary>
        /// Keeps the causing exception as the inner exception, so the original error stays
        /// reachable.
        /// </summary>
        public TestResultDefinitionNotAvailableException(string message, Exception inner) : base(message, inner) { }

        protected TestResultDefinitionNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
