/*
 * Defines the online acknowledge, whose body is one binary byte holding an OnlineAcknowledge code.
 * Create writes that byte, and OnLack returns the body.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x12,
        Mnemonic = "ONLA",
        Direction = MessageAllowedDirection.EquipmentToHostOnly,
        HeaderOnly = false)]
    public sealed class OnlineAcknowledgeMessage : EquipmentStatusMessage
    {
        #region Construct/Destruct
        internal OnlineAcknowledgeMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods
        public static OnlineAcknowledgeMessage Create(OnlineAcknowledge onlack)
        {
            // The OnlineAcknowledge value is cast to one byte. Direction follows
            // Settings.Default.IsHost, which gives HostToEquipment on the host side and
            // EquipmentToHost otherwise.
            return new OnlineAcknowledgeMessage(new BinaryItem(new Byte[] { (Byte)onlack }), Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
        #endregion

        #region Properties

        public BinaryItem OnLack
        {
            // Casts the entire body; anything other than a BinaryItem throws InvalidCastException.
            get { return (BinaryItem)Item; }
        }
        #endregion

    }
}
