/*
 * Defines the offline request, a header-only message from host to equipment that requires a reply.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x0F,
        Mnemonic = "ROFL",
        Direction = MessageAllowedDirection.HostToEquipmentOnly,
        ReplyOption = MessageReplyOption.Required,
        HeaderOnly = true)]
    public sealed class OfflineRequestMessage : EquipmentStatusMessage
    {
        #region Construct/Destruct
        internal OfflineRequestMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods
        public static OfflineRequestMessage Create()
        {
            // Passes a null body, as HeaderOnly = true implies. The direction is HostToEquipment
            // when Settings.Default.IsHost is true and EquipmentToHost otherwise.
            return new OfflineRequestMessage(null, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
        #endregion

    }
}
