/*
 * Serializable exception type that adds no state and passes each constructor's arguments straight
 * to WELRORAApplicationException.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Statistics {
    [Serializable]
    public class CannotCalculateCpkException : WELRORAApplicationException {
        public CannotCalculateCpkException() {
        }

        public CannotCalculateCpkException(string message)
            : base(message) {
        }

        public CannotCalculateCpkException(string message, Exception inner)
            : base(message, inner) {
        }

        /// <summary>
        /// Deserialization constructor, used by the runtime when a serialized instance is rebuilt.
        /// </summary>
        protected CannotCalculateCpkException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) {
        }
    }
}
