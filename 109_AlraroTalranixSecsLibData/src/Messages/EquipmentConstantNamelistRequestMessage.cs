/*
 * Builds and reads a request that lists equipment-constant IDs as one flat list; it needs a reply
 * and is allowed only from host to equipment. Create copies the IDs in order and picks the
 * direction from the host setting. Ecid casts them back lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x1D, Mnemonic = "ECNR" , Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class EquipmentConstantNamelistRequestMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal EquipmentConstantNamelistRequestMessage(Item item, MessageDirection direction)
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

        public static EquipmentConstantNamelistRequestMessage Create(IEnumerable<INumericItem> ecids)
        {
            ListItem list = new ListItem();
            // The input order is kept. An empty sequence gives an empty list, which Ecid then
            // yields as no IDs.
            foreach (INumericItem ecid in ecids)
                list.AddItem((Item)ecid);

            return new EquipmentConstantNamelistRequestMessage(list, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        #endregion
        #region Message Body Data Properties

        public IEnumerable<INumericItem> Ecid
        {
            get
            {
                // Each cast runs as the caller advances, so a non-numeric element throws during
                // enumeration rather than when the property is fetched.
                foreach( Item item in ((ListItem) Item).Items)
                    yield return (INumericItem)item;
            }
        }

        #endregion
    }
}
