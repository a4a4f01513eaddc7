/*
 * Defines the data collection messages that carry trace acknowledgements, event reports, annotated
 * event reports, and their requests and acknowledgements. Each message type has an internal
 * constructor taking a body item and a direction, and a static Create that assembles the body from
 * nested list items. Its accessors read the same body back by fixed positions, so Create and the
 * accessors define one layout and must change together. Event report bodies hold a data id, an
 * event id, and then a list of reports, each a report id with a list of values. Most Create
 * methods pick the direction from the IsHost setting; the trace acknowledgement always uses
 * HostToEquipment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable()]
    [Metadata(
         F = (byte)2,
         Mnemonic="TDA",
         Direction=MessageAllowedDirection.HostToEquipmentOnly)]
    public sealed class TraceDataAcknowledgeMessage : DataCollectionMessage
    {
        internal TraceDataAcknowledgeMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { 
        }

        /// <summary>
        /// Unlike the other Create methods, this one fixes the direction to HostToEquipment
        /// whatever IsHost says, and the given binary item becomes the whole body.
        /// </summary>
        public static TraceDataAcknowledgeMessage Create(BinaryItem item)
        {
            return new TraceDataAcknowledgeMessage(item, MessageDirection.HostToEquipment);
        }
    }

    [Serializable()]
    [Metadata(
        F = (byte)11,
        Mnemonic="ERS",
        ReplyOption=MessageReplyOption.Required, 
        HeaderOnly=false)]
    public sealed class EventReportSendMessage : DataCollectionMessage
    {
        internal EventReportSendMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {

        }


        /// <summary>
        /// Builds the body as data id, event id, then one entry per report holding its report id
        /// and the current values of its variables.
        /// </summary>
        public static EventReportSendMessage Create(INumericItem dataId, INumericItem ceId, IEnumerable<EventReport> reports)
        {
            ListItem mainItem = new ListItem();
            // Data id and event id go to positions 0 and 1, where Dataid and Ceid read them; the
            // report list goes to position 2.
            mainItem.AddItem((Item)dataId);
            mainItem.AddItem((Item)ceId);

            ListItem reportListItem = new ListItem();
            foreach (EventReport report in reports)
            {
                List<Item> variableItems = new List<Item>();
                foreach (Item variable in report.Variables)
                {
                    // Each variable's value is looked up in the shared equipment configuration
                    // when Create runs, so the message holds the values as they were at that
                    // moment.
                    Item vItem = EquipmentConfiguration.Instance.VariableCollection.GetVariableValue(variable);
                    if (vItem != null)
                    {
                        variableItems.Add(vItem);
                    }
                    else
                    {
                        // A variable with no value is replaced by a text item naming it, which
                        // keeps the value list the same length and order as report.Variables; for
                        // a variable whose text form is 42, the item reads Missing variable item
                        // 42.
                        variableItems.Add(new AsciiItem(String.Format("Missing variable item {0}", variable.ToString())));
                    }
                }

                // Each report is a two-item list: position 0 is the report id and position 1 is
                // the value list that ReportList unpacks.
                ListItem reportItem = new ListItem(
                                new Item[] 
                                            {
                                                report.RptId,
                                                new ListItem(variableItems.ToArray())
                                            });

                reportListItem.AddItem(reportItem);
            }

            mainItem.AddItem(reportListItem);


            return new EventReportSendMessage(mainItem,Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public INumericItem Dataid
        {
            get { return (INumericItem)((ListItem)Item).Items[0]; }
        }

        public INumericItem Ceid
        {
            get { return (INumericItem)((ListItem)Item).Items[1]; }
        }


        /// <summary>
        /// Builds a new list of report views on every read, so changing the returned list does not
        /// change the message body.
        /// </summary>
        public List<EventReportSendItem> ReportList
        {
            get
            {
                List<EventReportSendItem> reportList = new List<EventReportSendItem>();

                // Position 2 must hold a list of two-item lists whose second item is itself a
                // list; a body of any other shape fails with a cast or index error while reading.
                ListItem reportItemMain = (ListItem)((ListItem)Item).Items[2];

                foreach (ListItem reportItem in reportItemMain.Items)
                {
                    EventReportSendItem report = new EventReportSendItem();
                    report.Rptid = (INumericItem)reportItem.Items[0];

                    foreach (Item item in ((ListItem)reportItem.Items[1]).Items)
                    {
                        report.V.Add(item);
                    }

                    reportList.Add(report);
                }

                return reportList;
            }
        }
    }

    [Serializable()]
    [Metadata(
         F = (byte)12,
         Mnemonic="ERA",
         Direction=MessageAllowedDirection.HostToEquipmentOnly)]
    public sealed class EventReportAcknowledgeMessage : DataCollectionMessage
    {
        internal EventReportAcknowledgeMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {

        }

        public static EventReportAcknowledgeMessage Create(byte ackc)
        {
            // The single acknowledge code byte becomes the whole body as a binary item, not as a
            // list.
            return new EventReportAcknowledgeMessage(new BinaryItem(new byte[] { ackc }), 
                Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }


        public INumericItem Dataid
        {
            // Because Create builds a binary body, this property and Ceid return null for messages
            // built by Create, and they read positions only when the body is a list.
            get { ListItem list = Item as ListItem; return list != null ? (INumericItem)list.Items[0] : null; }
        }

        public INumericItem Ceid
        {
            get { ListItem list = Item as ListItem; return list != null ? (INumericItem)list.Items[1] : null; }
        }


        public List<EventReportSendItem> ReportList
        {
            get
            {
                List<EventReportSendItem> reportList = new List<EventReportSendItem>();

                // When the body is a list, the report list is read from index 2 of it. A body that
                // is not a list gives an empty result.
                ListItem body = Item as ListItem;
                if (body == null)
                {
                    return reportList;
                }

                ListItem reportItemMain = (ListItem)body.Items[2];

                foreach (ListItem reportItem in reportItemMain.Items)
                {
                    EventReportSendItem report = new EventReportSendItem();
                    report.Rptid = (INumericItem)reportItem.Items[0];

                    foreach (Item item in ((ListItem)reportItem.Items[1]).Items)
                    {
                        report.V.Add(item);
                    }

                    reportList.Add(report);
                }

                return reportList;
            }
        }
    }

    /// <summary>
    /// Unlike the plain event report send, this message takes values from the caller already paired
    /// with their variable ids, instead of looking them up in the equipment configuration.
    /// </summary>
    [Serializable()]
    [Metadata(
     F = (byte)13,
        Mnemonic="AERS",
        Direction=MessageAllowedDirection.EquipmentToHostOnly, 
        ReplyOption=MessageReplyOption.Required, 
        HeaderOnly=false)]
    public sealed class AnnotatedEventReportSendMessage : DataCollectionMessage
    {
        internal AnnotatedEventReportSendMessage(Item item, MessageDirection direction)
            :base(item, direction)
        {

        }

        /// <summary>
        /// Each dictionary in reports maps a report id to a sequence of dictionaries of variable id
        /// to value; every key of every dictionary becomes its own report, so one input dictionary
        /// can produce several reports.
        /// </summary>
        public static AnnotatedEventReportSendMessage Create(INumericItem dataId, INumericItem ceId, 
            IEnumerable<IDictionary<INumericItem, IEnumerable<IDictionary<INumericItem, Item>>>> reports)
        {
            ListItem mainItem = new ListItem();
            mainItem.AddItem((Item)dataId);
            mainItem.AddItem((Item)ceId);

            ListItem reportsItems = new ListItem();
            foreach (IDictionary<INumericItem, IEnumerable<IDictionary<INumericItem, Item>>> report in reports)
            {
                foreach (KeyValuePair<INumericItem, IEnumerable<IDictionary<INumericItem, Item>>> reportItemInstance in report)
                {
                    // Each key gives one report list: the report id followed by its variable list.
                    ListItem reportItem = new ListItem();
                    reportItem.AddItem((Item)reportItemInstance.Key);
                    ListItem reportItemR = new ListItem();
                    // A key whose sequence is empty still writes its report, with an empty pair
                    // list.
                    foreach (IDictionary<INumericItem, Item> vidVidElement in reportItemInstance.Value)
                    {
                        foreach (KeyValuePair<INumericItem, Item> kvp in vidVidElement)
                        {
                            // Each id and value pair is written as its own two-item list.
                            // Entries are written in the dictionary's enumeration order.
                            ListItem vidVidItem = new ListItem();
                            vidVidItem.AddItem((Item)kvp.Key);
                            vidVidItem.AddItem(kvp.Value);
                            reportItemR.AddItem(vidVidItem);
                        }
                    }

                    reportItem.AddItem(reportItemR);
                    reportsItems.AddItem(reportItem);
                }
            }

            // The finished body is data id, event id, then the reports, each a report id with a
            // list of id and value pairs; for report 5 holding variable 1 with value A, position 2
            // holds one report whose second item is a list containing the pair [1, A].
            mainItem.AddItem(reportsItems);
            

            return new AnnotatedEventReportSendMessage(mainItem, 
                Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public INumericItem Dataid
        {
            get { return (INumericItem)((ListItem)Item).Items[0]; }
        }

        public INumericItem Ceid
        {
            get { return (INumericItem)((ListItem)Item).Items[1]; }
        }


        public List<AnnotatedEventReportSendItem> ReportList
        {
            get
            {
                List<AnnotatedEventReportSendItem> reportList = new List<AnnotatedEventReportSendItem>();

                ListItem reportItemMain = (ListItem)((ListItem)Item).Items[2];

                foreach (ListItem reportItem in reportItemMain.Items)
                {
                    AnnotatedEventReportSendItem report = new AnnotatedEventReportSendItem();
                    report.Rptid = (INumericItem)reportItem.Items[0];

                    // Each entry of the value list is cast to a two-item list of id and value, the
                    // shape Create writes, and the pairs go into Vid_V in the order they appear in
                    // the body.
                    foreach (Item item in ((ListItem)reportItem.Items[1]).Items)
                    {
                        INumericItem vid = (INumericItem)((ListItem)item).Items[0];
                        Item v = ((ListItem)item).Items[1];
                        report.Vid_V.Add(vid, v);
                    }

                    reportList.Add(report);
                }

                return reportList;
            }
        }
    }

    [Serializable()]
    [Metadata(
        F = (byte)14,
        Mnemonic="AERA",
        Direction=MessageAllowedDirection.HostToEquipmentOnly, 
        ReplyOption=MessageReplyOption.Required, 
        HeaderOnly=false)]
    public sealed class AnnotatedEventReportAcknowledge : DataCollectionMessage
    {
        internal AnnotatedEventReportAcknowledge(Item item, MessageDirection direction)
            :base(item, direction)
        {

        }

        public static AnnotatedEventReportAcknowledge Create(BinaryItem ackc)
        {
            // The binary acknowledge item becomes the whole body, which Ackc6 casts back.
            return new AnnotatedEventReportAcknowledge(ackc, 
                Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public BinaryItem Ackc6
        {
            get { return (BinaryItem)Item; }
        }
    }

    /// <summary>
    /// Requests the report for one event; the event id may be numeric or text.
    /// </summary>
    [Serializable()]
    [Metadata(
        F = (byte)15,
        Mnemonic="ERR",
        Direction=MessageAllowedDirection.HostToEquipmentOnly,
        ReplyOption=MessageReplyOption.Required,
        HeaderOnly=false)]
    public sealed class EventReportRequest : DataCollectionMessage
    {
        internal EventReportRequest(Item item, MessageDirection direction)
            : base(item, direction)
        {

        }


        /// <summary>
        /// The base checks run before AssertItem is applied to the body.
        /// </summary>
        protected override void PerformAssertion()
        {
            base.PerformAssertion();

            AssertItem();
        }


        public static EventReportRequest Create(INumericOrAsciiItem ceid)
        {
            // The event id item is the whole body, with no surrounding list, which is why Ceid
            // casts Item directly.
            return new EventReportRequest((Item)ceid,
                Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public INumericOrAsciiItem Ceid
        {
            get { return (INumericOrAsciiItem)Item; }
        }
    }

    [Serializable()]
    [Metadata(F = (byte)16, Mnemonic= "ERD",
        Direction=MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly=false)]
    public sealed class EventReportData : DataCollectionMessage
    {
        internal EventReportData(Item item, MessageDirection direction)
            :base(item, direction)
        {

        }

        /// <summary>
        /// Assembles the same body layout as the event report send message, looking up values and
        /// replacing missing ones with text in the same way, so both Create methods and both
        /// ReportList readers must stay aligned.
        /// </summary>
        public static EventReportData Create(INumericItem dataId, INumericItem ceId, IEnumerable<EventReport> reports)
        {
            ListItem mainItem = new ListItem();
            mainItem.AddItem((Item)dataId);
            mainItem.AddItem((Item)ceId);

            ListItem reportListItem = new ListItem();
            foreach (EventReport report in reports)
            {
                List<Item> variableItems = new List<Item>();
                foreach (Item variable in report.Variables)
                {
                    Item vItem = EquipmentConfiguration.Instance.VariableCollection.GetVariableValue(variable);
                    if (vItem != null)
                    {
                        variableItems.Add(vItem);
                    }
                    else
                    {
                        variableItems.Add(new AsciiItem(String.Format("Missing variable item {0}", variable.ToString())));
                    }
                }

                ListItem reportItem = new ListItem(
                                new Item[] 
                                    			{
                                                report.RptId,
                                                new ListItem(variableItems.ToArray())
                                                 });

                reportListItem.AddItem(reportItem);
            }

            mainItem.AddItem(reportListItem);


            return new EventReportData(mainItem, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public INumericItem Dataid
        {
            get { return (INumericItem)((ListItem)Item).Items[0]; }
        }

        public INumericItem Ceid
        {
            get { return (INumericItem)((ListItem)Item).Items[1]; }
        }


        public List<EventReportSendItem> ReportList
        {
            get
            {
                List<EventReportSendItem> reportList = new List<EventReportSendItem>();

                // Reads position 2 exactly as the event report send message does, and fails the
                // same way on a body of another shape.
                ListItem reportItemMain = (ListItem)((ListItem)Item).Items[2];

                foreach (ListItem reportItem in reportItemMain.Items)
                {
                    EventReportSendItem report = new EventReportSendItem();
                    report.Rptid = (INumericItem)reportItem.Items[0];

                    foreach (Item item in ((ListItem)reportItem.Items[1]).Items)
                    {
                        report.V.Add(item);
                    }

                    reportList.Add(report);
                }

                return reportList;
            }
        }
    }

    /// <summary>
    /// Annotated counterpart of the event report request, with the same body made of the event id
    /// alone.
    /// </summary>
    [Serializable()]
    [Metadata(
        F = (byte)17,
        Mnemonic="AERR",
        Direction=MessageAllowedDirection.HostToEquipmentOnly,
        ReplyOption=MessageReplyOption.Required,
        HeaderOnly=false)]
    public sealed class AnnotatedEventReportRequest : DataCollectionMessage
    {

        internal AnnotatedEventReportRequest(Item item, MessageDirection direction)
            :base(item, direction)
        {

        }


        /// <summary>
        /// Uses the same check order as the plain event report request: the base checks first, then
        /// AssertItem.
        /// </summary>
        protected override void PerformAssertion()
        {
            base.PerformAssertion();

            AssertItem();
        }


        public static AnnotatedEventReportRequest Create(INumericOrAsciiItem ceid)
        {
            // As in the plain request, the event id item alone forms the body.
            return new AnnotatedEventReportRequest((Item)ceid,
                Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public INumericOrAsciiItem Ceid
        {
            get { return (INumericOrAsciiItem)Item; }
        }
    }
}
