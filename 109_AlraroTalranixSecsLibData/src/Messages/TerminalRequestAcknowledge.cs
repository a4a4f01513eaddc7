using System;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// [S10F2] Terminal Request Acknowledge
    /// </summary>
    [System.Serializable()]
    [Metadata(
        F = 0x02,
        Mnemonic = "TRA",
        ReplyOption = MessageReplyOption.Never,
        Direction = MessageAllowedDirection.HostToEquipmentOnly,
        HeaderOnly = false)]
    public sealed class TerminalRequestAcknowledge : TerminalServiceMessage
    {
        #region Construct/Destruct

        internal TerminalRequestAcknowledge(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        /// <summary>
        /// The body is one binary byte holding the acknowledge code. The direction passed in is
        /// host-to-equipment, as the metadata allows.
        /// </summary>
        public static TerminalRequestAcknowledge Create(AcknowledgeCodeS10 ackc10)
        {
            return new TerminalRequestAcknowledge(new BinaryItem(new Byte[] { (Byte)ackc10 }), MessageDirection.HostToEquipment);
        }
        #endregion

    }
}
