/*
 * Header-only function-zero message for any stream, which the parser builds whenever function zero
 * arrives; an item is rejected, and Create always uses equipment-to-host.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0, HeaderOnly = true)]
    public sealed class AbortTransactionMessage : ReservedMessage
    {
        internal AbortTransactionMessage(byte stream, MessageDirection direction)
            : base(stream, 0, null, direction)
		{}

        public static AbortTransactionMessage Create(byte stream)
        {
            return new AbortTransactionMessage(stream, MessageDirection.EquipmentToHost);
        }
    }
}
