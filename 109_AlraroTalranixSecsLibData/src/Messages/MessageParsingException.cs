/*
 * Signals malformed message content; Parse lets it through unchanged and also wraps assertion
 * failures in it.
 */
using System;
using Alraro.Talranix.SecsLib.Common.CustomException;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    public class MessageParsingException : ParsingException
    {
        public MessageParsingException() { }
        public MessageParsingException(string message) : base(message) { }
        public MessageParsingException(string message, Exception inner) : base(message, inner) { }
    }
}
