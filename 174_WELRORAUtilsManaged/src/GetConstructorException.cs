/*
 * Serializable exception derived from UtilsManagedException that passes the
 * GetConstructorException code from UtilsManagedApplicationErrors along with its message and
 * optional inner exception. The protected constructor is used when an instance is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged {
    [Serializable]
    public class GetConstructorException : UtilsManagedException {
        public GetConstructorException() {
        }

        public GetConstructorException(string message)
            : base(message, UtilsManagedApplicationErrors.GetConstructorException) {
        }

        public GetConstructorException(string message, Exception inner)
            : base(message, UtilsManagedApplicationErrors.GetConstructorException, inner) {
        }

        protected GetConstructorException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
