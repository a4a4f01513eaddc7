/*
 * Serializable exception derived from UtilsManagedException that tags its message, and any inner
 * exception, with the CommunicatingInUIThreadException code from UtilsManagedApplicationErrors.
 * The parameterless constructor supplies no code, and the protected constructor rebuilds an
 * instance during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged {
    [Serializable]
    public class CommunicatingInUIThreadException : UtilsManagedException {
        public CommunicatingInUIThreadException() {
        }

        public CommunicatingInUIThreadException(string message)
            : base(message, UtilsManagedApplicationErrors.CommunicatingInUIThreadException) {
        }

        public CommunicatingInUIThreadException(string message, Exception inner)
            : base(message, UtilsManagedApplicationErrors.CommunicatingInUIThreadException, inner) {
        }

        protected CommunicatingInUIThreadException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
