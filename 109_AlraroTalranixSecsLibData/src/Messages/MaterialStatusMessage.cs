/*
 * Abstract base that stamps stream 3 onto subclasses through inherited metadata; subclasses supply
 * the function.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(S = 3)]
    public abstract class MaterialStatusMessage : ReservedMessage
    {
        internal MaterialStatusMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }
    }
}
