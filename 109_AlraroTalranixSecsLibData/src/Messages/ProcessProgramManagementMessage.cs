/*
 * Abstract base that stamps stream 7 onto subclasses through inherited metadata; subclasses supply
 * the function number.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(S = 7)]
    public abstract class ProcessProgramManagementMessage : ReservedMessage
    {
        internal ProcessProgramManagementMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }
    }
}
