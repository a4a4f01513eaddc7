/*
 * Builds and reads the annotated event report message as a nested item tree. Create assembles a
 * data ID, an event ID and, for each report, a list that pairs every variable ID with its current
 * value, looked up in the shared equipment configuration when Create runs. Dataid, Ceid and
 * ReportList read the same tree back by fixed index positions, so they depend on the layout Create
 * writes. A tree of any other shape makes their casts throw instead of returning partial data. The
 * message direction comes from the IsHost setting.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// S6F18 EQ->Host
    /// </summary>
    [Serializable]
    [Metadata(F = 18, Mnemonic = "AERD", Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class AnnotatedEventReportData : DataCollectionMessage
    {
        /// <summary>
        /// Internal constructor, so code outside the assembly gets instances only through Create.
        /// </summary>
        internal AnnotatedEventReportData(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        /// <summary>
        /// Builds L[dataId, ceId, L[reports]]; each report becomes L[rptId, L[L[vid, value], ...]],
        /// one pair per variable with its current value.
        /// </summary>
        public static AnnotatedEventReportData Create(INumericItem dataId, INumericItem ceId,
                                             IEnumerable<EventReport> reports)
        {
            // Root layout: index 0 is the data ID, index 1 the event ID, index 2 the list of
            // reports. The accessors below read exactly these positions.
            var li = new ListItem();
            li.AddItem((Item) dataId);
            li.AddItem((Item) ceId);
            var lir = new ListItem();

            foreach (var report in reports)
            {
                var lir2 = new ListItem();
                lir2.AddItem(report.RptId);
                var lirv = new ListItem();
                // The explicit loop type casts each variable to UInt4Item, so a variable of any
                // other item type throws InvalidCastException here.
                foreach (UInt4Item varId in report.Variables)
                {
                    var lir3 = new ListItem();
                    // The ID is added as a new UInt4Item built from varId.Value, not as the
                    // report's own item instance.
                    lir3.AddItem(new UInt4Item(varId.Value));
                    // The value is read from the singleton configuration at build time, so the
                    // message holds a snapshot of it. A report with no variables yields an empty
                    // inner list.
                    lir3.AddItem(EquipmentConfiguration.Instance.VariableCollection.GetVariableValue(varId));
                    lirv.AddItem(lir3);
                }
                lir2.AddItem(lirv);
                lir.AddItem(lir2);
            }
            li.AddItem(lir);

            // IsHost true gives HostToEquipment; false gives EquipmentToHost.
            return new AnnotatedEventReportData(li, Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }


        public INumericItem Dataid
        {
            // Throws if the body is not a ListItem or if index 0 is not numeric.
            get { return (INumericItem) ((ListItem) Item).Items[0]; }
        }

        public INumericItem Ceid
        {
            get { return (INumericItem) ((ListItem) Item).Items[1]; }
        }

        /// <summary>
        /// Reading expects each report as L[rptId, L[L[vid, value], ...]], as Create writes them.
        /// </summary>
        public List<MessageDatasets.AnnotatedEventReportSendItem> ReportList
        {
            get
            {
                var list = new List<MessageDatasets.AnnotatedEventReportSendItem>();
                // Example: L[7, 100, L[L[5, L[L[1001, v1], L[1002, v2]]]]] yields one entry with
                // Rptid 5 and Vid_V holding 1001 -> v1 and 1002 -> v2.
                var il = (ListItem) ((ListItem)Item).Items[2];
                foreach (ListItem reportItems in il.Items)
                {
                    var aer = new MessageDatasets.AnnotatedEventReportSendItem();
                    aer.Rptid = (INumericItem) reportItems.Items[0];
                    foreach (ListItem pair in ((ListItem)reportItems.Items[1]).Items)
                    {
                        var vid = (INumericItem) pair.Items[0];
                        var val = pair.Items[1];
                        // Each pair adds one entry keyed by the VID item, in wire order.
                        aer.Vid_V.Add(vid, val);
                    }
                    list.Add(aer);
                }
                return list;
            }
        }
    }
}
