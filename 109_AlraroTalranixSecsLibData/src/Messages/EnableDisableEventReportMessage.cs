/*
 * Builds and reads a request whose body is [CEED boolean, list of CEIDs]; it needs a reply and is
 * allowed only from host to equipment. One factory wraps a prebuilt list and marks it
 * HostToEquipment. The other assembles the two elements and picks the direction from the host
 * setting. The properties read by position, and Ceid casts the IDs lazily as they are enumerated.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x25, Mnemonic = "EDER", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class EnableDisableEventReportMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal EnableDisableEventReportMessage(Item item, MessageDirection direction)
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

        public static EnableDisableEventReportMessage Create(ListItem item)
        {
            return new EnableDisableEventReportMessage(item, MessageDirection.HostToEquipment);
        }

        public static EnableDisableEventReportMessage Create(BooleanItem ceed, IEnumerable<INumericItem> ceids)
        {
            // CEED goes first and the CEID list second, matching indexes 0 and 1 read by Ceed and
            // Ceid. An empty ceids sequence still adds an empty list, so index 1 always exists.
            ListItem list = new ListItem();
            list.AddItem(ceed);

            ListItem listCeids = new ListItem();
            foreach (INumericItem ceid in ceids)
                listCeids.AddItem((Item)ceid);

            list.AddItem(listCeids);

            return new EnableDisableEventReportMessage(list, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
        #endregion
        #region Message Body Data Properties

        public BooleanItem Ceed
        {
            get { return (BooleanItem)((ListItem)Item).Items[0]; }
        }

        /// <summary>
        /// This is an iterator, so the casts run only as the caller enumerates. A non-numeric entry
        /// therefore fails partway through enumeration, not at the property get.
        /// </summary>
        public IEnumerable<INumericItem> Ceid
        {
            get
            {
                foreach (Item item in ((ListItem)((ListItem)Item).Items[1]).Items)
                    yield return (INumericItem)item;
            }
        }
        #endregion
    }
}
