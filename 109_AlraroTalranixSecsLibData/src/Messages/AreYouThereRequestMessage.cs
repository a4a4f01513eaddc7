/*
 * Header-only stream 1, function 1 request that requires a reply. The stream comes from the
 * inherited EquipmentStatusMessage metadata. Create sends no item and takes its direction from the
 * IsHost setting.
 */
using System;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 1, Mnemonic = "R", ReplyOption = MessageReplyOption.Required, HeaderOnly = true)]
    public sealed class AreYouThereRequestMessage : EquipmentStatusMessage
    {
        internal AreYouThereRequestMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {}

        public static AreYouThereRequestMessage Create()
        {
            return new AreYouThereRequestMessage(null, Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
    }
}
