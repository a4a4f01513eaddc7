/*
 * Wraps an acknowledgement whose whole body is a single binary item, allowed only from equipment
 * to host by its metadata. Create stores the caller's item directly as the body, and Tiack casts
 * that same item back.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x20, Mnemonic = "DTA"  , Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class DateTimeSetAckMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal DateTimeSetAckMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }

        #endregion
        #region Performance Assertions

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        #endregion
        #region Factory Method

        /// <summary>
        /// The direction comes from Settings.Default.IsHost: a host-side process marks the message
        /// HostToEquipment and any other process marks it EquipmentToHost, whatever direction the
        /// metadata allows.
        /// </summary>
        public static DateTimeSetAckMessage Create(BinaryItem tiack)
        {
            return new DateTimeSetAckMessage(tiack, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
        #endregion
        #region Message Body Data Properties

        public BinaryItem Tiack
        {
            get { return (BinaryItem) Item; }
        }

        #endregion
    }
}
