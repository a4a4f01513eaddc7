using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    [Serializable()]
    [XmlRoot("EventCollection")]
    public class CollectionEventCollection : IDictionary<UInt4Item, CollectionEvent>, IXmlSerializable
    {
        #region Members
        private Dictionary<UInt4Item, CollectionEvent> dict;

        /// <summary>
        /// Maps each standard event kind to at most one event. The constructor creates entries for
        /// every value from EquipmentOffline through ConnectionChange, so the enum order sets the
        /// range.
        /// </summary>
        private Dictionary<GemCollectionEvent, CollectionEvent> gemEventMap;
        #endregion

        #region IDictionary<UInt4Item,CollectionEvent> Members

        public int Count
        {
            get { return Dict.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// gets all existing keys ( event ids ) as ICollection
        /// </summary>
        public ICollection<UInt4Item> Keys
        {
            get { return Dict.Keys; }
        }

        /// <summary>
        /// CollectionsEventclass
        /// constructor
        /// creates a Dictionary to map EventIDs and GemEvents
        /// with DataCollectionEvent Values.
        /// </summary>
        public CollectionEventCollection()
            : base()
        {
            Dict = new Dictionary<UInt4Item, CollectionEvent>();
            GemEventMap = new Dictionary<GemCollectionEvent, CollectionEvent>();
            // Relies on the standard event kinds being consecutive enum values in this range.
            for (GemCollectionEvent ev = GemCollectionEvent.EquipmentOffline; ev <= GemCollectionEvent.ConnectionChange; ev++)
            {
                GemEventMap.Add(ev, null);
            }
        }

        /// <summary>
        /// Add a new CollectionEvent to
        /// the CollectionsList
        /// </summary>
        /// <param name="e"></param>
        public void Add(CollectionEvent e)
        {
            if (Dict.ContainsKey(e.EcId))
            {
                // A duplicate ID is only logged here and the first event is kept. The qualifier
                // mapping below still runs for the rejected event.
                Logger.LogManager.GetInstance().CreateLogger("Gem.DataCollection").Error("Collection event id " + e.EcId.Value + " already in use");
            }
            else
            {
                Dict.Add(e.EcId, e);
            }

            // The first event registered for a standard kind wins; later ones do not replace it.
            if (e.Qualifier != GemCollectionEvent.CustomEvent && gemEventMap[e.Qualifier] == null)
            {
                gemEventMap[e.Qualifier] = e;
            }
        }

        /// <summary>
        /// Adds a new Collectionevent to
        /// the Events
        /// </summary>
        /// <param name="key">UInt4Item as Id</param>
        /// <param name="value">CollectionEvent that should be added</param>
        public void Add(UInt4Item key, CollectionEvent value)
        {
            if (Dict.ContainsKey(key))
            {
                throw new Exception("EventID: " + key + "already in use");
            }
            Add(value);
        }

        /// <summary>
        /// add a new CollectionEvent to 
        /// the events list
        /// </summary>
        /// <param name="item"></param>
        public void Add(KeyValuePair<UInt4Item, CollectionEvent> item)
        {
            if (Dict.ContainsKey(item.Key))
            {
                throw new Exception("EventID already in use");
            }

            // Reference comparison of UInt4Item objects unless the type overloads !=. An equal ID
            // held in a different object can throw.
            if (item.Key != item.Value.EcId) throw new Exception("Given EventID is not equals");

            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// clear the collectioneventlist
        /// removes all events
        /// </summary>
        public void Clear()
        {
            // Only the ID dictionary is emptied; the standard-kind map still points at the old
            // events.
            Dict.Clear();
        }

        /// <summary>
        /// checks if the given CollectionEvents( Key ( Collectionevent id) 
        /// and Value ( Collectionevent ) ) does exists.
        /// returns true on item found
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(KeyValuePair<UInt4Item, CollectionEvent> item)
        {
            if (Dict.ContainsKey(item.Key) && Dict.ContainsValue(item.Value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// checks if the given Id ( as Key ) does exists
        /// </summary>
        /// <param name="key">UInt4Item as Id</param>
        /// <returns>return value true if found</returns>
        public bool ContainsKey(UInt4Item key)
        {
            return Dict.ContainsKey(key);
        }

        /// <summary>
        /// not supported
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(KeyValuePair<UInt4Item, CollectionEvent>[] array, int arrayIndex)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// gets given collectionevent by id (idtem as key) 
        /// </summary>
        /// <param name="id">UInt4Item as Key</param>
        /// <returns>the matched Collectionevent</returns>
        public CollectionEvent GetCollectionEvent(UInt4Item id)
        {
            if (id != null && Dict.ContainsKey(id))
            {
                return Dict[id];
            }
            return null;
        }

        /// <summary>
        /// gets given collectionevent by id (item as key) 
        /// </summary>
        /// <param name="id">Item as Key</param>
        /// <returns>the matched Collectionevent</returns>
        public CollectionEvent GetCollectionEvent(Item item)
        {
            if (item == null)
            {
                return null;
            }

            try
            {
                if (item.GetType() == typeof(UInt4Item))
                {
                    UInt4Item key = (UInt4Item)item;

                    if (Dict.ContainsKey(key))
                    {
                        return Dict[key];
                    }
                }
                else
                {
                    UInt4Item key;
                    // A non-UInt4Item key is looked up by its string form, as the alarm collection
                    // does.
                    key = new UInt4Item(item.ToString());

                    if (Dict.ContainsKey(key))
                    {
                        return Dict[key];
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// gets all active event ( only key as id, not CollectionEvents !!!)
        /// </summary>
        /// <returns></returns>
        public ListItem GetEnabledEvents()
        {
            ListItem ret = new ListItem();
            foreach (CollectionEvent val in Dict.Values)
            {
                if (val.Enabled == true)
                {
                    ret.AddItem(new UInt4Item(val.EcId.Value));
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets all events (key ( event id) and value ( event ) ) as enumerable
        /// </summary>
        /// <returns>all events as eumrable</returns>
        public IEnumerator<KeyValuePair<UInt4Item, CollectionEvent>> GetEnumerator()
        {
            return Dict.GetEnumerator();
        }

        /// <summary>
        /// gets a gemcollectionevent
        /// </summary>
        /// <param name="e">GemCollectionEvent to get.</param>
        /// <returns>returns the CollectionEvent for the defined GemCollectionEvent</returns>
        public CollectionEvent GetGemCollectionEvent(GemCollectionEvent e)
        {
            try
            {
                if (GemEventMap.ContainsKey(e)) { return GemEventMap[e]; }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// removes a event from event list
        /// uses the eventsid
        /// </summary>
        /// <param name="key">eventid to use to remove event</param>
        /// <returns></returns>
        public bool Remove(UInt4Item key)
        {
            // The event is removed from the ID dictionary only; any standard-kind mapping to it
            // stays.
            return Dict.Remove(key);
        }

        /// <summary>
        /// removes a event from event list
        /// uses given CollectionsEvent ( keyvaluepair with Key ( event id ) and value ( event ) )
        /// </summary>
        /// <param name="item">event ( keyvaluepair with Key ( event id ) and value ( event ) )</param>
        /// <returns></returns>
        public bool Remove(KeyValuePair<UInt4Item, CollectionEvent> item)
        {
            return Dict.Remove(item.Key);
        }

        /// <summary>
        /// removes a report to all events in eventslist
        /// </summary>
        /// <param name="report">report to remove</param>
        public void RemoveReportFromEvent(EventReport report)
        {
            foreach (CollectionEvent item in Dict.Values)
            {
                // A null report clears every event's report list rather than removing one report.
                if (report == null)
                {
                    item.ClearReports();
                }
                else if (item.EventReports.Contains(report.RptId))
                {
                    item.EventReports.Remove(report.RptId);
                }
            }
        }

        /// <summary>
        /// tries to find event related to given Key
        /// returns true if found,
        /// and sets the bound event to value
        /// </summary>
        /// <param name="key">key ( event id ) to search</param>
        /// <param name="value">out value ( set to event if found )</param>
        /// <returns></returns>
        public bool TryGetValue(UInt4Item key, out CollectionEvent value)
        {
            return Dict.TryGetValue(key, out value);
        }

        /// <summary>
        /// update event ID for given CollectionsEvent e to 
        /// th new UIN4Item id.
        /// </summary>
        /// <param name="e">CollectionEvent to update</param>
        /// <param name="id">UInt4Item new ID for event</param>
        public void Update(CollectionEvent e, UInt4Item id)
        {
            if (id.Equals(e.EcId))
            {
                return;
            }

            // The new ID must be free. The old entry is removed before the ID changes so that the
            // key still matches.
            if (Dict.ContainsKey(id))
            {
                throw new DataCollectionException("Collection event id already in use");
            }

            Dict.Remove(e.EcId);
            e.EcId = id;
            this.Add(e);
        }

        /// <summary>
        /// gets all existing values as ICollection
        /// (no key,id, or such just the values themselfes)
        /// </summary>
        public ICollection<CollectionEvent> Values
        {
            get { return Dict.Values; }
        }

        /// <summary>
        /// Gets and Sets a CollectionEvent from/to CollectionList,
        /// uses given key as Index
        /// </summary>
        /// <param name="key">UInt4Item as Key</param>
        /// <returns>CollectionEvent</returns>
        public CollectionEvent this[UInt4Item key]
        {
            get
            {
                return Dict[key];
            }
            set
            {
                Dict[key] = value;
            }
        }

        #endregion

        /// <summary>
        /// for internal use only
        /// bound to classvariable Dict ( dictionary )
        /// provides access to Class variable
        /// </summary>
        internal Dictionary<UInt4Item, CollectionEvent> Dict
        {
            get { return dict; }
            set { dict = value; }
        }

        /// <summary>
        /// for internal use only
        /// bound to classvariable GemEventMap ( dictionary )
        /// provides access to Class variable
        /// </summary>
        internal Dictionary<GemCollectionEvent, CollectionEvent> GemEventMap
        {
            get { return gemEventMap; }
            set { gemEventMap = value; }
        }

        #region IEnumerable Members

        /// <summary>
        /// get all events as enumerable
        /// </summary>
        /// <returns>all events as enumerable</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Dict.GetEnumerator();
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// not defined!!!
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// read all events from xmlfile
        /// sets the configuration for the given events.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // Same loop as the alarm collection: stops at the closing or empty eventcollection
            // element, matching names case-insensitively.
            while (reader.Read() && !(reader.LocalName.ToLower().Equals("eventcollection") && ((reader.NodeType == System.Xml.XmlNodeType.EndElement) || reader.IsEmptyElement)))
            {
                if (reader.LocalName.ToLower().Equals("event"))
                {
                    CollectionEvent ce = new CollectionEvent();
                    ce.ReadXml(reader);
                    if (ce != null)
                    {
                        // Add throws on a duplicate ID and ends the load. An event read from the
                        // file overrides any earlier mapping for its standard kind.
                        Add(ce.EcId, ce);

                        if (ce.Qualifier != GemCollectionEvent.CustomEvent)
                        {
                            GemEventMap[ce.Qualifier] = ce;

                        }

                    }

                }
            }

            // Any standard kind not found in the file gets a disabled placeholder whose ID is the
            // enum's numeric value.
            for (GemCollectionEvent e  = GemCollectionEvent.EquipmentOffline; e <= GemCollectionEvent.ConnectionChange; e++)
            {
                try
                {
                    if (GemEventMap[e] == null)
                    {
                        GemEventMap[e] = new CollectionEvent(e, new UInt4Item((UInt32)e), e.ToString());
                        GemEventMap[e].Enabled = false;
                        // If that numeric ID is already taken, Add only logs it, but the map still
                        // holds the placeholder.
                        Add(GemEventMap[e]);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// write all events as xml to xmlfile
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CollectionEvent));
                foreach (UInt4Item key in Keys)
                {
                    CollectionEvent ce;
                    if (TryGetValue(key, out ce))
                    {
                        serializer.Serialize(writer, ce);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(GetType().Name + ": " + ex.Message);
                throw;
            }
        }

        #endregion
    }
}
