/*
 * Abstract base that gives its subclasses stream 5 through inherited metadata; each subclass adds
 * its function.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(S = 5)]
    public abstract class AlarmMessage : ReservedMessage
    {
        internal AlarmMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }
    }
}
