/*
 * Defines the Get Attribute Request, a message that requires a reply and is not marked header-only
 * in its metadata.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// Primary/Secondary message: S13F1 Get Attribute Request (GAR)
    /// </summary>
    [System.Serializable()]
    [Metadata(
        F = 0x01,
        Mnemonic = "GAR",
        ReplyOption = MessageReplyOption.Required,
        HeaderOnly = false)]
    public sealed class GetAttributeRequestMessage : ObjectServicesMessage
    {
        #region Construct/Destruct

        internal GetAttributeRequestMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods

        public static GetAttributeRequestMessage Create()
        {
            // Builds it with a null body and a fixed EquipmentToHost direction;
            // Settings.Default.IsHost is not consulted here.
            return new GetAttributeRequestMessage(null, MessageDirection.EquipmentToHost);
        }

        #endregion

    }
}
