/*
 * Wraps a single report ID item as the whole body of an individual report request. Create stores
 * the ID as given, Rptid casts it back, and PerformAssertion adds AssertItem after the base
 * checks.
 */
using System;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 19, Mnemonic = "IRR", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
    public sealed class IndividualReportRequest : DataCollectionMessage
    {
        internal IndividualReportRequest(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
            // Runs after the base checks; what AssertItem enforces is defined in the base classes.
            AssertItem();
        }

        public static IndividualReportRequest Create(INumericOrAsciiItem rptid)
        {
            // The cast to Item requires the argument's runtime type to derive from Item; otherwise
            // it throws InvalidCastException.
            return new IndividualReportRequest((Item) rptid, Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        /// <summary>
        /// Throws if the body was replaced by an item that does not implement INumericOrAsciiItem.
        /// </summary>
        public INumericOrAsciiItem Rptid
        {
            get { return (INumericOrAsciiItem) Item; }
        }
    }
}
