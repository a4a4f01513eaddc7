/*
 * Abstract base that stamps stream 6 onto subclasses through inherited metadata; subclasses supply
 * the function.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(S = 6)]
    public abstract class DataCollectionMessage : ReservedMessage
    {
        internal DataCollectionMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }
    }
}
