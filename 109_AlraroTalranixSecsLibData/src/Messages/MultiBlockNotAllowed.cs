/*
 * Defines a terminal-service message that is sent only from equipment to host and never expects a
 * reply; its body is a single binary byte.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x07,
        Mnemonic = "MNN",
        ReplyOption = MessageReplyOption.Never,
        Direction = MessageAllowedDirection.EquipmentToHostOnly,
        HeaderOnly = false)]
    public sealed class MultiBlockNotAllowed : TerminalServiceMessage
    {
        #region Construct/Destruct

        internal MultiBlockNotAllowed(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        public static MultiBlockNotAllowed Create()
        {
            // The body is one zero byte, and the direction is fixed to EquipmentToHost, the only
            // direction the metadata permits.
            return new MultiBlockNotAllowed(
                                            new BinaryItem(new Byte[] { (Byte)0x00 }),
                                            MessageDirection.EquipmentToHost
                                            );
        }
        #endregion
    }
}
