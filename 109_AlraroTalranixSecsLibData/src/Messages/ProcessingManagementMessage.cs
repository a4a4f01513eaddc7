/*
 * Abstract base that stamps stream 16 onto subclasses through inherited metadata; subclasses
 * supply the function.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(S = 16)]
    public abstract class ProcessingManagementMessage : ReservedMessage
    {
        internal ProcessingManagementMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }
    }
}
