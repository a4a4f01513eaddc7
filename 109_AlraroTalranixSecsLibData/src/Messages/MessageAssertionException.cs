/*
 * Raised when a message breaks its allowed-direction rule; as an AssertionException, Parse rewraps
 * it as MessageParsingException.
 */
using System;
using Alraro.Talranix.SecsLib.Common.CustomException;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    public class MessageAssertionException : AssertionException
    {
        public MessageAssertionException() { }
        public MessageAssertionException(string message) : base(message) { }
        public MessageAssertionException(string message, Exception inner) : base(message, inner) { }
    }
}
