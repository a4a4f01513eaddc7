using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{   
    /// <summary>
    /// Represents an Alarms used by Gem
    /// </summary>
    [Serializable()]
    [XmlRoot("Alarm")]
    public class Alarm : DataCollectionItem, IXmlSerializable
    {
        /// <summary>
        /// Set up the Alarm Type,
        /// the AlarmID has to be unique.
        /// </summary>
        /// <param name="id">UInt32, for the AlarmID</param>
        /// <param name="desc">String.desription</param>
        public Alarm(UInt32 id, String desc)
        {
            // Defaults: alarm category warning, not set, no linked set or clear events. The long
            // description starts out equal to the short one.
            Category = AlarmType.EquipmentStatusWarning;
            AlId = new UInt4Item(id);
            Description = desc;
            DocuDescription = Description;
            EventSet = null;
            EventClear = null;
            AlarmSet = false;
        }

        /// <summary>
        /// Parameterless form used by XML loading. The ID 0 and "unknown" stay in place only if the
        /// XML does not replace them.
        /// </summary>
        public Alarm()
        {
            Category = AlarmType.EquipmentStatusWarning;
            AlId = new UInt4Item(0);
            Description = "unknown";
            DocuDescription = Description;
            EventSet = null;
            EventClear = null;
            AlarmSet = false;
        }

        /// <summary>
        /// create a new AlarmID of UInt4Item
        /// the id will be returned
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static UInt4Item CreateAlId(UInt32 id)
        {
            return new UInt4Item(id);
        }

        /// <summary>
        /// create a new AlarmID of UInt4Item
        /// the id will be returned
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static UInt4Item CreateAlId(String id)
        {
            // Any parse failure (null, empty, non-numeric, negative or above UInt32.MaxValue)
            // yields ID 0 instead of an exception, so bad input can collide with another alarm
            // whose ID is 0.
            try
            {
                return new UInt4Item(UInt32.Parse(id));
            }
            catch
            {
                return new UInt4Item(0);
            }
        }

        /// <summary>
        /// Returns The AlarmID as UInt32
        /// </summary>
        public UInt32 AlIdWrapper
        {
            get { return AlId.Value; }
        }

        private bool bEnabled;
        /// <summary>
        /// Returns and sets, if the alarms is enabled,
        /// the enabled status is only updated and not used.
        /// </summary>
        public bool Enabled
        {
            get { return bEnabled; }
            // The change event fires on every assignment, even when the value stays the same, and
            // also while loading from XML.
            set
            {
                this.bEnabled = value;
                OnEnabledChangedAlarmEvent(EventArgs.Empty);
            }
        }
        /// <summary>
        /// EventHandler For Enabled Changed
        /// </summary>
        public event EventHandler<EventArgs> EnabledChangedAlarmEvent;
        protected virtual void OnEnabledChangedAlarmEvent(EventArgs e)
        {
            if (EnabledChangedAlarmEvent != null)
                EnabledChangedAlarmEvent(this, e);
        }
        /// <summary>
        /// Returns and sets the Alarm Category.
        /// </summary>
        public AlarmType Category
        {
            get;
            set;
        }
        /// <summary>
        /// Returns and sets the EventID of the event, 
        /// which should be sent at set status.
        /// </summary>
        public UInt4Item EventSet
        {
            get;
            set;
        }
        /// <summary>
        /// Returns and sets the EventID of the event,
        /// which should be sent at clear status
        /// </summary>
        public UInt4Item EventClear
        {
            get;
            set;
        }
        /// <summary>
        /// Returns and sets the short description of the Alarm.
        /// </summary>
        public String Description
        {
            get;
            set;
        }
        /// <summary>
        /// Returns and sets the long description of the alarm,
        /// if this is not set it is the description of the alarm.
        /// </summary>
        public String DocuDescription
        {
            get;
            set;
        }
        /// <summary>
        /// Returns and sets the AlarmID.
        /// </summary>
        public UInt4Item AlId
        {
            get;
            set;
        }
        /// <summary>
        /// Returns or sets the status of 
        /// Alarm.
        /// true if alarm is set, false if alarm is cleared.
        /// </summary>
        public bool AlarmSet
        {
            get;
            internal set;
        }
        /// <summary>
        /// Set the alarm,
        /// also sends an event
        /// </summary>
        public void SetAlarm()
        {
            // Subscribers are notified on every call, even if the alarm was already in this state.
            this.AlarmSet = true;
            OnUpdateSetAlarmsEvent(EventArgs.Empty);
        }
        /// <summary>
        /// Clear the Alarms,
        /// also sends an event
        /// </summary>
        public void ClearAlarm()
        {
            this.AlarmSet = false;
            OnUpdateSetAlarmsEvent(EventArgs.Empty);
        }
        /// <summary>
        /// EventHandler For Set/Clear Alarms
        /// </summary>
        public event EventHandler<EventArgs> UpdateSetAlarmsEvent;
        protected virtual void OnUpdateSetAlarmsEvent(EventArgs e)
        {
            if (UpdateSetAlarmsEvent != null)
                UpdateSetAlarmsEvent(this, e);
        }



        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Set AlarmID
        /// Set Description
        /// Set DocuDescription
        /// Set Enabled (Falls "enabled" im XML vorhanden)
        /// Set Optional (falls vorhanden)
        ///     event_set
        ///     event_clear
        ///     category
        ///     alarmset
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            String value;

            value = reader.GetAttribute("key");
            // A missing or malformed "key" attribute gives AlId 0 and does not throw.
            AlId = CreateAlId(value);

            Description = reader.GetAttribute("description");

            value = reader.GetAttribute("docuDescription");
            if (value != null)
            {
                DocuDescription = value;
            }
            else
            {
                DocuDescription = Description;
            }

            // Boolean.Parse accepts only "True"/"False" in any case and throws on other text. If
            // the attribute is missing, Enabled keeps its current value.
            if ((value = reader.GetAttribute("enabled")) != null)
            {
                this.Enabled = Boolean.Parse(value);
            }

            value = reader.GetAttribute("event_set");
            // The literal text "null" and an empty string are read as "no event", which matches
            // WriteXml leaving the attribute out when the value is null.
            if (value == null || value == "null" || value == "")
            {
                EventSet = null;
            }
            else
            {
                EventSet = new UInt4Item(value);
            }

            value = reader.GetAttribute("event_clear");
            if (value == null || value == "null" || value == "")
            {
                EventClear = null;
            }
            else
            {
                EventClear = new UInt4Item(value);
            }


            if ((value = reader.GetAttribute("category")) != null && value != "")
            {
                // Category names are matched without regard to case. An unknown name throws
                // ArgumentException.
                Category = (AlarmType)Enum.Parse(typeof(AlarmType), value, true);
            }

            if ((value = reader.GetAttribute("alarmset")) != null && value != "")
            {
                AlarmSet = bool.Parse(value);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Every attribute written here is read back by ReadXml under the same name. Renaming
            // one on only one side loses that value on reload.
            writer.WriteAttributeString("key", AlId.Value.ToString());
            writer.WriteAttributeString("description", Description);
            writer.WriteAttributeString("docuDescription", DocuDescription);
            writer.WriteAttributeString("enabled", Enabled.ToString());

            if (EventSet != null)
            {
                writer.WriteAttributeString("event_set", EventSet.Value.ToString());
            }

            if (EventClear != null)
            {
                writer.WriteAttributeString("event_clear", EventClear.Value.ToString());
            }

            writer.WriteAttributeString("category", Category.ToString());
            writer.WriteAttributeString("alarmset", AlarmSet.ToString());
        }

        #endregion
    }
}
