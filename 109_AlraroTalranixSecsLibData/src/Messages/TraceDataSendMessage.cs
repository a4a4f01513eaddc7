/*
 * Builds and reads a trace data message whose body is a four-item list: trace id, sample length,
 * sample time as text, and a nested list of sampled values. Create fixes those positions and the
 * Trid, Smpln, Stime and Sv accessors read them back by index, so the layout and the indices must
 * stay in step.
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
    [Metadata(
        F = (byte)1,
        Mnemonic="TDS",
        ReplyOption=MessageReplyOption.Required,
        HeaderOnly=false,
        Direction=MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class TraceDataSendMessage : DataCollectionMessage
    {

        internal TraceDataSendMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {


        }

        public static TraceDataSendMessage Create(TraceReport report)
        {
            // Trace id and sample length are both written as unsigned 4-byte items, and the nested
            // values list keeps the order of report.Values.
            ListItem messageItem = new ListItem(
              new List<Item>
                  {
                      new UInt4Item(report.TraceId),
                      new UInt4Item(report.SampleLength),
                      new AsciiItem(Converter.TimeToString(report.SampleTime, 1)),
                      new ListItem(report.Values.ToArray())
                  }.ToArray());

            
            return new TraceDataSendMessage(messageItem, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }


        public INumericItem Trid
        {
            get { return (INumericItem)((ListItem)Item).Items[0]; }
        }


        public IntegerItem Smpln
        {
            get { return (IntegerItem)((ListItem)Item).Items[1]; }
        }


        
        public AsciiItem Stime
        {
            get { return (AsciiItem)((ListItem)Item).Items[2]; }
        }


        /// <summary>
        /// Sv is an iterator, so its casts run only when the result is enumerated, and each
        /// enumeration reads the body again.
        /// </summary>
        public IEnumerable<Item> Sv
        {
            get
            {
                ListItem svItem = (ListItem)((ListItem)Item).Items[3];
                foreach (Item svI in svItem.Items)
                {
                    yield return svI;
                }
            }
        }
    }
}
