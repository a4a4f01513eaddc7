/*
 * Base for messages in the reserved range. Both constructors reject a stream or function above 63.
 * The check runs after Message's constructor has finished, so it sees the final values, including
 * those taken from metadata.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    public abstract class ReservedMessage : Message
    {
        protected ReservedMessage(Item item, MessageDirection direction) : base(item, direction) 
        {
            if (Function > 63 || Stream > 63)
            {
                throw new InvalidOperationException(String.Format("Cannot create reserved message for stream {0} and function {1}. Stream and function must be below 64.", Stream, Function));
            }
        }

        protected ReservedMessage(byte stream, byte function, Item item, MessageDirection direction) : base(stream, function, item, direction)
        {
            if (Function > 63 || Stream > 63)
            {
                throw new InvalidOperationException(String.Format("Cannot create reserved message for stream {0} and function {1}. Stream and function must be below 64.", Stream, Function));
            }
        }
    }
}
