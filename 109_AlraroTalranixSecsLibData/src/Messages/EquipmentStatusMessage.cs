/*
 * Abstract base that stamps stream 1 onto subclasses through inherited metadata; subclasses supply
 * the function.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(S = 1)]
    public abstract class EquipmentStatusMessage : ReservedMessage
    {
        internal EquipmentStatusMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }
    }
}
