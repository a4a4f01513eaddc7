/*
 * Defines the equipment's acknowledge to a single-line terminal display, sent only from equipment
 * to host and never replied to.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x04,
        Mnemonic = "VTA",
        ReplyOption = MessageReplyOption.Never,
        Direction = MessageAllowedDirection.EquipmentToHostOnly,
        HeaderOnly = false)]
    public sealed class TerminalDisplaySingleAcknowledge : TerminalServiceMessage
    {
        #region Construct/Destruct

        internal TerminalDisplaySingleAcknowledge(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        public static TerminalDisplaySingleAcknowledge Create(AcknowledgeCodeS10 ackc10)
        {
            // The body is the AcknowledgeCodeS10 value cast to one byte. Direction is fixed to
            // EquipmentToHost here.
            return new TerminalDisplaySingleAcknowledge(new BinaryItem(new Byte[] { (Byte)ackc10 }), MessageDirection.EquipmentToHost);
        }
        #endregion
    }
}
