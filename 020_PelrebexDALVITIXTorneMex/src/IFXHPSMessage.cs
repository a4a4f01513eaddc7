/*
 * Holds a MessageID and an AckNeeded flag as plain settable properties for command and event
 * messages. The empty finalizer does no cleanup.
 */
using System;

namespace Pelrebex.DALVITIX.TorneMex
{
#pragma warning disable CA1062 // Validate arguments of public methods

    public class IFXHPSMessage
    {
        private String _messageID;
        private bool _ackNeeded;

        public IFXHPSMessage()
        {
        }

        ~IFXHPSMessage()
        {
        }

        public String MessageID
        {
            get { return _messageID; }
            set { _messageID = value; }
        }

        public bool AckNeeded
        {
            get { return _ackNeeded; }
            set { _ackNeeded = value; }
        }
    }

#pragma warning restore CA1062 // Validate arguments of public methods
}
