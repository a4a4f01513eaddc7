/*
 * Serializable exception derived from UtilsManagedException that attaches the GetTypeException
 * code from UtilsManagedApplicationErrors to its message and optional inner exception. The
 * protected constructor restores it during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged {
    [Serializable]
    public class GetTypeException : UtilsManagedException {
        public GetTypeException() {
        }

        public GetTypeException(string message)
            : base(message, UtilsManagedApplicationErrors.GetTypeException) {
        }

        public GetTypeException(string message, Exception inner)
            : base(message, UtilsManagedApplicationErrors.GetTypeException, inner) {
        }

        protected GetTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
