/*
 * Event data that carries one received message string, set once in the constructor.
 */
using System;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    internal class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The private setter keeps the message fixed after construction.
        /// </summary>
        public string Message { get; private set; }
    }
}
