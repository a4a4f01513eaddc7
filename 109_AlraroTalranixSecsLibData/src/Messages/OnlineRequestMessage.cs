/*
 * Defines the online request, a header-only message from host to equipment that must be answered.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x11,
        Mnemonic = "RONL",
        Direction = MessageAllowedDirection.HostToEquipmentOnly,
        ReplyOption = MessageReplyOption.Required,
        HeaderOnly = true)]
    public sealed class OnlineRequestMessage : EquipmentStatusMessage
    {
        #region Construct/Destruct
        internal OnlineRequestMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods
        public static OnlineRequestMessage Create()
        {
            // No body is built, as HeaderOnly = true implies. Settings.Default.IsHost selects
            // HostToEquipment when true and EquipmentToHost otherwise.
            return new OnlineRequestMessage(null, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
        #endregion

    }
}
