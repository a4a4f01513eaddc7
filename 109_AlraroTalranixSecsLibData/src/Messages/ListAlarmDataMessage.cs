/*
 * Builds and reads a message whose body is a list of alarm entries, each a three-item list of
 * alarm set flag, alarm id and description text. Create writes the items in that order and Lad
 * reads them back by the same positions, so the two must change together; the sending direction
 * comes from the IsHost setting.
 */
using System;
using System.Collections.Generic;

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
        F = (byte)6,
        Mnemonic = "LAD",
        Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class ListAlarmDataMessage : AlarmMessage
    {
        internal ListAlarmDataMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {

        }

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        public static ListAlarmDataMessage Create(IEnumerable<Alarm> alarms)
        {
            ListItem listItems = new ListItem();

            foreach (Alarm alarm in alarms)
            {
                // Null alarms are skipped, so the entry count can be smaller than the number of
                // alarms passed in.
                if (alarm == null)
                    continue;

                ListItem al = new ListItem();
                al.AddItem((BinaryItem)alarm.AlarmSet);
                al.AddItem(alarm.AlId);
                al.AddItem(new AsciiItem(alarm.Description));
                listItems.AddItem(al);
            }


            // A process configured as host marks the message HostToEquipment; any other process
            // marks it EquipmentToHost.
            return new ListAlarmDataMessage(listItems, Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }


        public List<ListAlarmDataItem> Lad
        {
            get
            {
                List<ListAlarmDataItem> ret = new List<ListAlarmDataItem>();

                // Each child of the body is cast to a list and read at positions 0 to 2, so a
                // child of another shape or with fewer items fails while reading.
                foreach (ListItem item in ((ListItem)Item).Items)
                {
                    ListAlarmDataItem alarmItem = new ListAlarmDataItem();
                    alarmItem.Alcd = (BinaryItem)item.Items[0];
                    alarmItem.Alid = (IntegerItem)item.Items[1];
                    alarmItem.Altx = (AsciiItem)item.Items[2];
                    ret.Add(alarmItem);
                }

                return ret;
            }
        }
    }
}
