/*
 * Signals a failure while processing a message, with constructors that all pass a message and
 * optional inner exception to Exception; the parameterless one falls back to the default text, and
 * the protected one rebuilds the exception during serialization.
 */
using System;
using System.Runtime.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    [Serializable]
    public class MessageProcessingException : Exception
    {
        private const string DefaultMessage = "An exception occurred during message processing.";

        public MessageProcessingException()
            : this(DefaultMessage)
        {
        }

        /// <summary>
        /// When only an inner exception is given, the default text gets a pointer to it so the
        /// cause is not lost.
        /// </summary>
        public MessageProcessingException(Exception inner)
            : base(DefaultMessage + " Please see inner exception for detail.", inner)
        {
        }

        public MessageProcessingException(string message)
            : base(message)
        {
        }

        public MessageProcessingException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected MessageProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
