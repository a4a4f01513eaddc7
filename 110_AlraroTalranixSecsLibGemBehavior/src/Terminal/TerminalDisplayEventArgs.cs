/*
 * Payload for a host terminal display request. One constructor fills a single TID and Message, the
 * other fills a MessageBlock and sets IsMultiBlock; handlers answer through Result.
 */
using System;

using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Terminal
{
    public class TerminalDisplayEventArgs : EventArgs
    {
        public String Message
        {
			get;
			private set;
        }

        public UInt32 TID
        {
            get;
            private set;
        }

        public String[] MessageBlock
        {
            get;
            private set;
        }

        public AcknowledgeCodeS10 Result { get; set; }

        public Boolean IsMultiBlock
        {
            get;
            private set; 
        }

        public TerminalDisplayEventArgs()
        {
        }

        public TerminalDisplayEventArgs(UInt32 tid, String message)
        {
            TID = tid;
            Message = message;
            IsMultiBlock = false;
            // Result defaults to NotAccepted, so a request counts as refused unless a handler sets
            // another code.
            Result = AcknowledgeCodeS10.NotAccepted;
        }

        public TerminalDisplayEventArgs(String[] messages)
        {
            // TID stays 0 and Message stays null for multi-block requests.
            MessageBlock = messages;
            IsMultiBlock = true;
            Result = AcknowledgeCodeS10.NotAccepted;
        }
    }
}
