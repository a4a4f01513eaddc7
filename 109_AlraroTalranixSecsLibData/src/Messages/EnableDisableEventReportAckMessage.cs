/*
 * Wraps an acknowledgement whose body is one binary item, allowed only from equipment to host by
 * its metadata. Create stores the item, and Erack casts the body back to BinaryItem.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x26, Mnemonic = "EERA"  , Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class EnableDisableEventReportAckMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal EnableDisableEventReportAckMessage(Item item, MessageDirection direction)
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
        /// The direction is fixed to EquipmentToHost without consulting Settings.Default.IsHost,
        /// unlike the other acknowledgement factories here; it matches the metadata's
        /// equipment-to-host-only rule.
        /// </summary>
        public static EnableDisableEventReportAckMessage Create(BinaryItem erack)
        {
            return new EnableDisableEventReportAckMessage(erack, MessageDirection.EquipmentToHost);
        }

        #endregion
        #region Message Body Data Properties

        public BinaryItem Erack
        {
            get { return (BinaryItem) Item; }
        }

        #endregion
    }
}
