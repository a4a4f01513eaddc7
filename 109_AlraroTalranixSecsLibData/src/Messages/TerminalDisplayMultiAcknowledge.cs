/*
 * Defines the equipment's acknowledge to a multi-line terminal display; it never expects a reply.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x06,
        Mnemonic = "VMA",
        ReplyOption = MessageReplyOption.Never,
        Direction = MessageAllowedDirection.EquipmentToHostOnly,
        HeaderOnly = false)]
    public sealed class TerminalDisplayMultiAcknowledge : TerminalServiceMessage
    {
        #region Construct/Destruct

        internal TerminalDisplayMultiAcknowledge(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        public static TerminalDisplayMultiAcknowledge Create(AcknowledgeCodeS10 ackc10)
        {
            // The AcknowledgeCodeS10 value is cast to one byte and forms the whole binary body.
            // Direction is fixed to EquipmentToHost.
            return new TerminalDisplayMultiAcknowledge(new BinaryItem(new Byte[] { (Byte)ackc10 }), MessageDirection.EquipmentToHost);
        }
    	#endregion
    }
}
