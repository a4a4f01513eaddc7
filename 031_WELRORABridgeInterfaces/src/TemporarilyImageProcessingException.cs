/*
 * Subclasses ImageProcessingException without adding state, so it can be caught separately while
 * keeping the same error code, category and default Error severity.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.BridgeInterfaces
{
    [Serializable]
    public class TemporarilyImageProcessingException : ImageProcessingException
    {
        public TemporarilyImageProcessingException(String message, ImageProcessingErrors applicationError, Exception inner) :
            base(message, applicationError, inner)
        {
        }

        protected TemporarilyImageProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
