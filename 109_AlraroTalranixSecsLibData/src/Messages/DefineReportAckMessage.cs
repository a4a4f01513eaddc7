/*
 * Wraps an acknowledgement whose whole body is one binary item, allowed only from equipment to
 * host by its metadata. Create stores the item unchanged, and Drack casts the body back to
 * BinaryItem.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x22, Mnemonic = "DRA"  , Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class DefineReportAckMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal DefineReportAckMessage(Item item, MessageDirection direction)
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
        /// Direction follows Settings.Default.IsHost: HostToEquipment when this process is the
        /// host, otherwise EquipmentToHost.
        /// </summary>
        public static DefineReportAckMessage Create(BinaryItem drack)
        {
            return new DefineReportAckMessage(drack, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        #endregion
        #region Message Body Data Properties

        public BinaryItem Drack
        {
            get { return (BinaryItem) Item; }
        }

        #endregion
    }
}
