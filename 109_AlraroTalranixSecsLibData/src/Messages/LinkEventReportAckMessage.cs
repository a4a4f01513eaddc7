/*
 * Wraps an acknowledgement whose body is one binary item, allowed only from equipment to host by
 * its metadata. Create stores the item, and Lrack casts the body back to BinaryItem.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x24, Mnemonic = "DRA"  , Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class LinkEventReportAckMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal LinkEventReportAckMessage(Item item, MessageDirection direction)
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
        /// The direction comes from Settings.Default.IsHost: HostToEquipment for a host process,
        /// EquipmentToHost otherwise.
        /// </summary>
        public static LinkEventReportAckMessage Create(BinaryItem lrack)
        {
            return new LinkEventReportAckMessage(lrack, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        #endregion
        #region Message Body Data Properties

        public BinaryItem Lrack
        {
            get { return (BinaryItem) Item; }
        }

        #endregion
    }
}
