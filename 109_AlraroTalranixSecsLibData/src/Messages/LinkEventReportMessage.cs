/*
 * Builds and reads a request that links events to reports, with body [data ID, list of [CEID,
 * RPTID list] pairs]. The dictionary factory assembles that nesting and picks the direction from
 * the host setting. Create(Item) wraps a prebuilt item and marks it HostToEquipment. Dataid and
 * EventReport cast by position, so the body must keep exactly this shape.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x23, Mnemonic = "LER", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class LinkEventReportMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal LinkEventReportMessage(Item item, MessageDirection direction)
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
        /// Same nesting as report definition: each dictionary entry yields one inner list
        /// [CEID, RPTID list].
        /// </summary>
        public static LinkEventReportMessage Create(INumericItem dataid, IEnumerable<IDictionary< INumericItem, IEnumerable<INumericItem> >> reports)
        {
            ListItem list = new ListItem();
            // The data ID goes first and the outer list of event entries second; Dataid reads
            // index 0 and EventReport reads index 1.
            list.AddItem((Item)dataid);

            ListItem outerList = new ListItem();
            list.AddItem(outerList);

            foreach (IDictionary<INumericItem, IEnumerable<INumericItem>> dictionary in reports)
            {
                // Dictionary enumeration order sets the order of the event entries.
                foreach (KeyValuePair<INumericItem, IEnumerable<INumericItem>> kv in dictionary)
                {
                    ListItem innerList = new ListItem();
                    outerList.AddItem(innerList);

                    ListItem listRpts = new ListItem();
                    innerList.AddItem((Item)kv.Key);
                    innerList.AddItem(listRpts);

                    // An empty RPTID sequence still adds an empty list for that event. Example:
                    // {10: [5, 6]} gives [10, [5, 6]].
                    foreach (INumericItem item in kv.Value)
                        listRpts.AddItem((Item)item);
                }
            }

            return new LinkEventReportMessage(list, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        /// <summary>
        /// Accepts any Item, not only a ListItem. Reading Dataid or EventReport later casts the
        /// body to ListItem and throws if it is not one. The direction is fixed to HostToEquipment.
        /// </summary>
        public static LinkEventReportMessage Create(Item item)
        {
            return new LinkEventReportMessage(item, MessageDirection.HostToEquipment);
        }
        #endregion
        #region Message Body Data Properties

        public INumericItem Dataid
        {
            get { return (INumericItem)((ListItem)Item).Items[0]; }
        }

        /// <summary>
        /// A new list is built on each read. Each RPTID is cast to INumericItem by the inner
        /// foreach before being stored as INumericOrAsciiItem, so an RPTID that does not implement
        /// INumericItem throws here.
        /// </summary>
        public List<LinkEventReportItem> EventReport
        {
            get
            {
                List<LinkEventReportItem> events = new List<LinkEventReportItem>();

                foreach (ListItem outer in (ListItem)((ListItem)Item).Items[1])
                {
                    LinkEventReportItem @event = new LinkEventReportItem();
                    @event.Ceid = (INumericItem)outer.Items[0];
                    foreach (INumericItem item in (ListItem)outer.Items[1])
                        @event.RptidList.Add((INumericOrAsciiItem)item);

                    events.Add(@event);
                }

                return events;
            }
        }

        #endregion
    }
}
