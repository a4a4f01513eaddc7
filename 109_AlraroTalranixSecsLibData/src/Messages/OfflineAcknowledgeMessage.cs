/*
 * Defines the offline acknowledge, whose body is one binary byte holding an OfflineAcknowledge
 * code. Create writes that byte, and Oflack returns the body.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [System.Serializable()]
    [Metadata(
        F = 0x10,
        Mnemonic = "OFLA",
        Direction = MessageAllowedDirection.EquipmentToHostOnly,
        HeaderOnly = false)]
    public sealed class OfflineAcknowledgeMessage : EquipmentStatusMessage
    {
        #region Construct/Destruct
        internal OfflineAcknowledgeMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        #endregion

        #region Creation methods
        public static OfflineAcknowledgeMessage Create(OfflineAcknowledge oflack)
        {
            // The enum value is cast to a byte. Direction comes from Settings.Default.IsHost, so a
            // caller on the host side gets HostToEquipment.
            return new OfflineAcknowledgeMessage(new BinaryItem(new Byte[] { (Byte)oflack }), Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
        #endregion

        #region Properties
        public BinaryItem Oflack
        {
            // Casts the whole body; a body that is not a BinaryItem throws InvalidCastException.
            get { return (BinaryItem)Item; }
        }
        #endregion
    }
}
