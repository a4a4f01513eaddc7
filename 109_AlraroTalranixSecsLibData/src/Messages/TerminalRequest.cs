using System;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// [S10F1] Terminal Request (T) Primary to Host
    /// <para>Terminal Service is optionally available on many pieces of semiconductor production equipment.</para> 
    /// <para>Use of this function is limited to specific operator and maintenance functions.</para>
    /// </summary>
    [System.Serializable()]
    [Metadata(
        F = 0x01,
        Mnemonic = "TRN",
        ReplyOption = MessageReplyOption.Required,
        Direction = MessageAllowedDirection.EquipmentToHostOnly,
        HeaderOnly = false)]
    public sealed class TerminalRequest : TerminalServiceMessage
    {
        #region Construct/Destruct

        internal TerminalRequest(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        /// <summary>
        /// {TID, TEXT}
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static TerminalRequest Create(string message)
        {
            // The TID is a one-byte binary item, and new Byte[1] makes its value zero. The text is
            // an ASCII item. Direction is always equipment-to-host, matching the metadata.
            return new TerminalRequest(new ListItem(
                                                    new BinaryItem(new Byte[1]),
                                                    new AsciiItem(message)
                                                  ),
                                        MessageDirection.EquipmentToHost);
        }
        #endregion

    }
}
