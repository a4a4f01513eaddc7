/*
 * Abstract base that stamps stream 2 onto subclasses through inherited metadata; subclasses supply
 * the function number.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(S = 2)]
    public abstract class EquipmentControlAndDiagnosticsMessage : ReservedMessage
    {
        protected EquipmentControlAndDiagnosticsMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }
    }
}
