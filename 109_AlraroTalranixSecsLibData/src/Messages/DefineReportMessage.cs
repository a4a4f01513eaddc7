/*
 * Builds and reads a report-definition request whose body is a two-element list: a data ID, then a
 * list of [RPTID, VID list] pairs. Three factories cover an empty definition list, definitions
 * built from dictionaries, and a ListItem the caller has already built. EventReport walks the same
 * nesting back into DefineReportItem objects. Every level is read by position and cast, so the
 * body must keep this exact shape for the properties to work.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x21, Mnemonic = "DR", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class DefineReportMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal DefineReportMessage(Item item, MessageDirection direction)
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
        /// Removes all reports.
        /// </summary>
        public static DefineReportMessage Create(INumericOrAsciiItem dataid)
        {
            // Element 0 is the data ID and element 1 is an empty list; Dataid and EventReport read
            // indexes 0 and 1, so the empty list must still be present.
            ListItem list = new ListItem();
            list.AddItem((Item)dataid);
            list.AddItem(new ListItem());

            return new DefineReportMessage(list, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        /// <summary>
        /// Each dictionary entry gives one inner list of its RPTID and VID list.
        /// Example: {5: [1,2], 6: [3]} gives the inner lists [5, [1,2]] and [6, [3]].
        /// </summary>
        public static DefineReportMessage Create(INumericItem dataid, IEnumerable<IDictionary<INumericItem, IEnumerable<INumericItem>>> reports)
        {
            ListItem list = new ListItem();
            list.AddItem((Item)dataid);

            ListItem outerList = new ListItem();
            list.AddItem(outerList);

            // Several dictionaries are flattened into one outer list, first in sequence order and
            // then in each dictionary's enumeration order. An empty sequence leaves the outer list
            // empty, the same shape the single-argument overload produces.
            foreach (IDictionary<INumericItem, IEnumerable<INumericItem>> dictionary in reports)
            {
                foreach (KeyValuePair < INumericItem, IEnumerable<INumericItem> > kv in dictionary)
                {
                    ListItem innerList = new ListItem();
                    outerList.AddItem(innerList);

                    ListItem listVids = new ListItem();
                    innerList.AddItem((Item)kv.Key);
                    innerList.AddItem(listVids);

                    foreach (INumericItem item in kv.Value)
                        listVids.AddItem((Item)item); 
                }
            }

            return new DefineReportMessage(list, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        /// <summary>
        /// Wraps the caller's list as it is and always marks it HostToEquipment instead of
        /// consulting the host setting. The list must already have the [dataid, [[rptid,
        /// [vid...]]...]] shape, or the properties fail when they cast it.
        /// </summary>
        public static DefineReportMessage Create(ListItem item)
        {
            return new DefineReportMessage(item, MessageDirection.HostToEquipment);
        }
        #endregion
        #region Message Body Data Properties

        public INumericOrAsciiItem Dataid
        {
            get { return (INumericOrAsciiItem)((ListItem)Item).Items[0]; }
        }

        /// <summary>
        /// A new list is built on each read, so adding to or removing from the returned list leaves
        /// the message body as it is. Example: a body [7, [[5, [1, 2]]]] yields one report with
        /// Rptid 5 and VidList 1, 2.
        /// </summary>
        public List<DefineReportItem> EventReport
        {
            get 
            {
                List<DefineReportItem> reports = new List<DefineReportItem>();

                // Each entry of the outer list is cast to ListItem by the foreach, so an entry
                // that is not a ListItem throws while the property is being read.
                foreach (ListItem outer in ((ListItem)((ListItem)Item).Items[1]))
                {
                    DefineReportItem report = new DefineReportItem();
                    report.Rptid = (INumericItem)outer.Items[0];
                    foreach (Item item in ((ListItem)outer.Items[1]))
                        report.VidList.Add((INumericOrAsciiItem)item);

                    reports.Add(report);
                }

                return reports;
            }
        }

        #endregion
    }
}
