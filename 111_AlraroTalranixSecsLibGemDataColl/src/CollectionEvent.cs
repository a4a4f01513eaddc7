using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    /// <summary>
    /// Represents a Collection used in Gem
    /// </summary>
    [Serializable()]
    [XmlRoot("Event")]
    public class CollectionEvent : DataCollectionItem, ICustomAttributeType, IXmlSerializable
    {
        /// <summary>
        /// Creates a new EventID for Event,
        /// returns the UInt4Item of event.
        /// </summary>
        /// <param name="id">UInt32 of Event</param>
        /// <returns>returns the UInt4Item of Event</returns>
        public static UInt4Item CreateEcId(UInt32 id)
        {
            // Any parse failure gives ID 0, the same fallback used for alarm IDs.
            return new UInt4Item(id);
        }

        /// <summary>
        /// Creates new EventID from String.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static UInt4Item CreateEcId(String id)
        {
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
        /// Returns and sets the EventID of 
        /// current event.
        /// </summary>
        public UInt4Item EcId
        {
            get;
            set;
        }

        /// <summary>
        /// returns the current EventID as
        /// UINT
        /// </summary>
        public UInt32 EcIdWrapper
        {
            get { return EcId.Value; }
        }

        /// <summary>
        /// if enabled, the event will sent by machine,
        /// if disabled the event will not sent
        /// you can also disable and enable all events.
        /// </summary>
        private bool bEnabled;
        /// <summary>
        /// Returns or sets the status of 
        /// event.
        /// true if enabled, false if disabled.
        /// </summary>
        public bool Enabled
        {
            get { return bEnabled; }
            set
            {
                this.bEnabled = value;
                OnUpdateEnabledEventsEvent(EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> UpdateEnabledEventsEvent;
        protected virtual void OnUpdateEnabledEventsEvent(EventArgs e)
        {
            if (UpdateEnabledEventsEvent != null)
                UpdateEnabledEventsEvent(this, e);
        }


        /// <summary>
        /// List with all Reports of Event
        /// </summary>
        public List<UInt4Item> EventReports
        {
            get;
            set;
        }

        /// <summary>
        /// Returns or sets the Name of the
        /// Event
        /// </summary>
        public String Name
        {
            get;
            set;
        }

        /// <summary>
        /// Returns or sets the Description of
        /// the Event.
        /// This is not the Name of the Event.
        /// </summary>
        public String DocuDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Returns or sets the occurs of
        /// the Event.
        /// </summary>
        public String Occurs
        {
            get;
            set;
        }

        /// <summary>
        /// Returns or sets the GemCollectionEvent Type    
        /// default ist CustomEvent 
        /// see GemCollectionEvent for more info
        /// </summary>
        public GemCollectionEvent Qualifier
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates new Event to use in Gem
        /// </summary>
        /// <param name="q">GemCollectionEvent</param>
        /// <param name="ecid">UInt4Item as EventID</param>
        /// <param name="name">String as Name</param>
        internal CollectionEvent(GemCollectionEvent q, UInt4Item ecid, string name)
        {
            // New events start enabled. The constructor sets the backing field directly, so no
            // change notification is raised.
            this.bEnabled = true;
            this.Qualifier = q;
            this.EcId = ecid;
            this.Name = name;
            this.DocuDescription = name;
            this.EventReports = new List<UInt4Item>();
        }

        /// <summary>
        /// Creates new Event to use in Gem
        /// </summary>
        /// <param name="q">GemCollectionEvent</param>
        /// <param name="id">UInt32 as EventID</param>
        /// <param name="name">String as Name</param>
        internal CollectionEvent(GemCollectionEvent q, UInt32 id, string name)
        {
            this.bEnabled = true;
            this.Qualifier = q;
            this.EcId = new UInt4Item(id);
            this.Name = name;
            this.DocuDescription = name;
            this.EventReports = new List<UInt4Item>();
        }

        /// <summary>
        /// Creates new Event to use in Gem
        /// </summary>
        /// <param name="ecid">UInt4Item as EventID</param>
        /// <param name="name">String as Name</param>
        public CollectionEvent(UInt4Item ecid, string name)
        {
            this.bEnabled = true;
            this.Qualifier = GemCollectionEvent.CustomEvent;
            this.EcId = ecid;
            this.Name = name;
            this.DocuDescription = name;
            this.EventReports = new List<UInt4Item>();
        }

        /// <summary>
        /// Creates new Event to use in Gem
        /// </summary>
        /// <param name="id">UInt32 as EventID</param>
        /// <param name="name">String as Name</param>
        public CollectionEvent(UInt32 id, string name)
        {
            this.bEnabled = true;
            this.Qualifier = GemCollectionEvent.CustomEvent;
            this.EcId = new UInt4Item(id);
            this.Name = name;
            this.DocuDescription = name;
            this.EventReports = new List<UInt4Item>();
        }

        /// <summary>
        /// constructor of CollectionEvent, sets 
        /// default EventID to 0
        /// Name = Unknown
        /// </summary>
        public CollectionEvent()
        {
            // DocuDescription is left null here. ReadXml fills it from the name when the attribute
            // is missing.
            this.bEnabled = true;
            this.Qualifier = GemCollectionEvent.CustomEvent;
            this.EcId = new UInt4Item(0);
            this.Name = "Unknown";
            this.EventReports = new List<UInt4Item>();
        }

        /// <summary>
        /// Adds a new Report to list
        /// </summary>
        /// <param name="r">new Report</param>
        public void AddReport(EventReport r)
        {
            // A report ID is kept at most once per event; adding it again does nothing.
            if (!this.EventReports.Contains(r.RptId))
            {
                this.EventReports.Add(r.RptId);
            }
        }

        /// <summary>
        /// removes all reports from
        /// event
        /// </summary>
        public void ClearReports()
        {
            EventReports.Clear();
        }

        /// <summary>
        /// removes a single report from events reports list
        /// </summary>
        /// <param name="r">EventReport to remove.</param>
        public void RemoveReport(EventReport r)
        {
            if (EventReports.Contains(r.RptId))
            {
                EventReports.Remove(r.RptId);
            }
        }

        #region ICustomAttributeType Members
        /// <summary>
        /// returns the event id of this event
        /// </summary>
        /// <returns>event id as UInt32</returns>
        object ICustomAttributeType.GetValue()
        {
            return EcId.Value;
        }

        #endregion


        #region IXmlSerializable Members

        /// <summary>
        /// not defined
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// read all xml informations and set configuration for
        /// collecteventitem.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            string value = reader.GetAttribute("key");            
            // Unlike CreateEcId, a missing or malformed key throws here rather than falling back
            // to 0.
            EcId = new UInt4Item((UInt32.Parse(value)));

            Name = reader.GetAttribute("name");

            string s = reader.GetAttribute("qualifier");
            if (s != null)
            {
                // Parsing is case-insensitive, and an unknown name throws. Without the attribute,
                // the CustomEvent default set by the constructor stays.
                Qualifier = (GemCollectionEvent)Enum.Parse(typeof(GemCollectionEvent), s, true);
            }

            if ((value = reader.GetAttribute("enabled")) != null)
            {
                this.Enabled = Boolean.Parse(value);
            }

            if ((value = reader.GetAttribute("docuDescription")) != null)
            {
                DocuDescription = value;
            }
            else
            {
                DocuDescription = Name;
            }

            // Steps from the event element to its "reports" child. The reads below assume the
            // layout WriteXml produces, where every report is an empty element carrying a key.
            reader.Read();

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("reports");
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    value = reader.GetAttribute("key");
                    // Report IDs are appended to any already present, without the duplicate check
                    // that AddReport does.
                    UInt4Item id = new UInt4Item(UInt32.Parse(value));
                    EventReports.Add(id);
                    reader.ReadStartElement("report");
                }
            }
            // Moves past the end of the reports element, leaving the reader positioned for the
            // collection's loop.
            reader.Read();
        }

        /// <summary>
        /// write event
        /// write event informations to xml 
        /// for
        ///     key
        ///     name
        ///     docudescription
        ///     qualifier
        ///     enabled
        ///     all reports assigned to event    
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("key", EcId.Value.ToString());
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("docuDescription", DocuDescription);
            writer.WriteAttributeString("qualifier", Qualifier.ToString());
            writer.WriteAttributeString("enabled", Enabled.ToString());

            // The reports element is always written, even with no reports, so ReadXml finds the
            // structure it expects.
            writer.WriteStartElement("reports");
            foreach (UInt4Item item in EventReports)
            {
                writer.WriteStartElement("report");
                writer.WriteAttributeString("key", item.Value.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

        }

        #endregion
    }
}
