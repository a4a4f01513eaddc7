/*
 * Abstract base that stamps stream 14 onto subclasses through inherited metadata; subclasses
 * supply the function.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(S = 14)]
    public abstract class ObjectServicesMessage : ReservedMessage
    {
        internal ObjectServicesMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }
    }
}
