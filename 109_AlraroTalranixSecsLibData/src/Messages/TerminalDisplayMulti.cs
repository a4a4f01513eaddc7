/*
 * Defines the multi-line terminal display message from host to equipment. Its body is a two-entry
 * list: a one-byte terminal identifier, then a nested list with one ASCII item per text line.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x05,
        Mnemonic = "VTN",
        ReplyOption = MessageReplyOption.Required,
        Direction = MessageAllowedDirection.HostToEquipmentOnly,
        HeaderOnly = false)]
    public sealed class TerminalDisplayMulti : TerminalServiceMessage
    {
        #region Construct/Destruct

        internal TerminalDisplayMulti(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        /// <param name="tid">Terminal Identifier</param>
        /// <param name="message">Ascii Text of the message</param>
        public static TerminalDisplayMulti Create(Byte tid, string[] message)
        {
            ListItem l = new ListItem();
            // Lines keep their array order; an empty array yields an empty nested list.
            for (int i = 0; i < message.Length; i++)
            {
                l.AddItem(new AsciiItem(message[i]));
            }
            // The outer list holds the terminal identifier, then the lines. For tid 2 and lines
            // "A" and "B" the body is [binary 2, ["A", "B"]]. Direction is fixed to
            // HostToEquipment.
            return new TerminalDisplayMulti(new ListItem(
                                                        new BinaryItem(new Byte[] { tid }),
                                                        l
                                                       ),
                                        MessageDirection.HostToEquipment);
        }
        #endregion
    }
}
