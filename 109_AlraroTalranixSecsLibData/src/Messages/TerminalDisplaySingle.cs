/*
 * Defines the single-line terminal display message from host to equipment, which requires a reply;
 * Create builds its two-entry body.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x03,
        Mnemonic = "VTN",
        ReplyOption = MessageReplyOption.Required,
        Direction = MessageAllowedDirection.HostToEquipmentOnly,
        HeaderOnly = false)]
    public sealed class TerminalDisplaySingle : TerminalServiceMessage
    {
        #region Construct/Destruct

        internal TerminalDisplaySingle(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        /// <summary>
        /// {TID, TEXT}
        /// </summary>
        /// <param name="tid">Terminal Identifier</param>
        /// <param name="message">Ascii Text of the message</param>
        public static TerminalDisplaySingle Create(Byte tid, string message)
        {
            // Entry 0 holds tid as a one-byte binary item and entry 1 holds the text as ASCII. For
            // tid 1 and "Hi" the body is [binary 1, "Hi"]. Direction is fixed to HostToEquipment.
            return new TerminalDisplaySingle(new ListItem(
                                                    new BinaryItem(new Byte[] { tid }),
                                                    new AsciiItem(message)
                                                  ),
                                        MessageDirection.HostToEquipment);
        }
        #endregion

    }
}
