using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Alraro.Talranix.SecsLib.Items;
using System.Xml.Schema;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    /// <summary>
    /// Represents a Collection of Class Alarm that
    /// contains all Alarms used by Gem
    /// this Class is using a Dictionary with teh Generic
    /// UInt4Item as Key and Alarm as Value to map the Alarm
    /// to the Alarmkey.
    /// </summary>
    [Serializable()]
    [XmlRoot("AlarmCollection")]
    public class AlarmCollection : IDictionary<UInt4Item, Alarm>, IXmlSerializable
    {
        #region Member
        /// <summary>
        /// Keyed by the alarm's own AlId. Lookups rely on how UInt4Item implements equality and
        /// hashing.
        /// </summary>
        private Dictionary<UInt4Item, Alarm> dict;
        internal Dictionary<UInt4Item, Alarm> Dict
        {
            get { return dict; }
            set { dict = value; }
        }
        #endregion

        /// <summary>
        /// Creates a New Dictionary as Variable.
        /// A collection of alarms used by Gem.
        /// </summary>
        public AlarmCollection()
        {
            Dict = new Dictionary<UInt4Item, Alarm>();
        }

        /// <summary>
        /// add a new alarm to the list
        /// </summary>
        /// <param name="a">parameterlist</param>
        public void Add(Alarm a)
        {

            // Adding a duplicate ID throws a plain Exception, while the event collection only logs
            // its duplicates.
            if (Dict.ContainsKey(a.AlId))
            {
                throw new Exception("AlarmID: " + a.AlId + " already in use!");
            }
            Dict.Add(a.AlId, a);
        }

        /// <summary>
        /// Gets an Alarm from the Alarmlist
        /// </summary>
        /// <param name="id">uint of alarm id, not item</param>
        /// <returns>returns Alarm, or NULL</returns>
        public Alarm GetAlarm(UInt32 id)
        {
            return GetAlarm(new UInt4Item(id));
        }

        /// <summary>
        /// Gets an Alarm from the Alarmlist
        /// </summary>
        /// <param name="id">use UInt4Item as key, do not pass uint values</param>
        /// <returns>returns Alarm, or NULL</returns>
        public Alarm GetAlarm(UInt4Item id)
        {
            // A zero-length item has no value to look up, so null is returned early.
            if (id.Length == 0)
            {
                return null;
            }

            if (ContainsKey(id))
            {
                return this[id];
            }

            return null;
        }

        /// <summary>
        /// Gets an Alarm from the Alarmlist
        /// 
        /// dont use this directly, use only the UINT or UIN4Item version instead
        /// </summary>
        /// <param name="id">Item as Key</param>
        /// <returns>returns Alarm, or NULL</returns>
        public Alarm GetAlarm(Item item)
        {

            // Any failure during conversion or lookup is swallowed, so the caller always gets
            // either an Alarm or null and never an exception.
            try
            {
                if (item.GetType() == typeof(UInt4Item))
                {
                    UInt4Item key = (UInt4Item)item;

                    if (ContainsKey(key))
                    {
                        return this[key];
                    }
                }
                else
                {
                    //wenn nicht UInt4Item verwenden wir die stringrepräsentation, für den schlüssel
                    //z.B. beim Host remote noch nicht wissend welchen Typ das fremde ID hat

                    UInt4Item key;
                    // A non-UInt4Item key is rebuilt from its string form, e.g. an item whose text
                    // is "42" finds alarm 42.
                    key = new UInt4Item(item.ToString());

                    if (ContainsKey(key))
                    {
                        return this[key];
                    }

                }

            }
            catch { }
           


            return null;
        }

        /// <summary>
        /// Get all Alarms as Enumeration
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Alarm> GetAllAlarms()
        {
            return this.Values;
        }

        /// <summary>
        /// returns a Collection
        /// of the enabled alarms
        /// </summary>
        /// <returns></returns>
        public ListItem GetEnabledAlarms()     
        {
            ListItem ret = new ListItem();
            foreach (Alarm val in this.Values)
            {
                if (val.Enabled == true)
                {
                    // A new UInt4Item is built from the value, so the returned list does not share
                    // ID objects with the stored alarms.
                    ret.AddItem(new UInt4Item(val.AlId.Value));
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets all set alarms from the list
        /// </summary>
        /// <returns></returns>
        public ListItem GetSetAlarms()
        {
            ListItem ret = new ListItem();
            foreach (Alarm val in this.Values)
            {
                if (val.AlarmSet == true)
                {
                    ret.AddItem(new UInt4Item(val.AlId.Value));
                }
            }

            return ret;
        }

        /// <summary>
        /// adds a alarm to the alarmlist
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(UInt4Item key, Alarm value)
        {
            if (Dict.ContainsKey(key))
            {
                throw new Exception("AlarmID: " + value.AlId + " already in use!");
            }
            // The dictionary key must carry the same numeric value as the alarm's AlId. This keeps
            // GetAlarm(UInt32) consistent with the stored entries.
            if (key.Value != value.AlId.Value) { throw new Exception("Key and AlarmID are not equals"); }

            Dict.Add(key, value);
        }

        /// <summary>
        /// checks if the key ( alarmid ) exists.
        /// returns true if key exists
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(UInt4Item key)
        {
            return Dict.ContainsKey(key);
        }

        /// <summary>
        /// gets a list of all alarms keys
        /// </summary>
        public ICollection<UInt4Item> Keys
        {
            get { return Dict.Keys; }
        }

        /// <summary>
        /// removes a alarm from the alarmslist
        /// by given key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Remove(UInt4Item key)
        {
            return Dict.Remove(key);
        }

        /// <summary>
        /// tries to get a alarm by given key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(UInt4Item key, out Alarm value)
        {
            return Dict.TryGetValue(key, out value);
        }

        /// <summary>
        /// get list of all alarms, not keys or items.
        /// only alarms.
        /// </summary>
        public ICollection<Alarm> Values
        {
            get { return Dict.Values; }
        }

        /// <summary>
        /// gets or sets a alarm
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Alarm this[UInt4Item key]
        {
            get
            {
                return Dict[key];
            }
            set
            {
                // The indexer writes directly into the dictionary, bypassing the duplicate and
                // key/AlId checks done by Add.
                Dict[key] = value;
            }
        }

        /// <summary>
        /// adds a new kvp key value pair
        /// key is alarms key( alarmid ) 
        /// value is the alarm.
        /// </summary>
        /// <param name="item"></param>
        public void Add(KeyValuePair<UInt4Item, Alarm> item)
        {
            UInt4Item key;
            Alarm value;

            key = item.Key;
            value = item.Value;

            this.Add(key, value);
        }

        /// <summary>
        /// clears all alarms in the alarmslist
        /// removes all
        /// </summary>
        public void Clear()
        {
            Dict.Clear();
        }

        /// <summary>
        /// checks if the given keyvaluepair in the alarmslist does exists
        /// returns true if the keyvaluepair ( key ( alarmid) and value ( alarm)) does exist
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(KeyValuePair<UInt4Item, Alarm> item)
        {
            // Key and value are checked separately, so a pair can report true even when that key
            // maps to a different alarm.
            if (Dict.ContainsKey(item.Key) && Dict.ContainsValue(item.Value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// not supported
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(KeyValuePair<UInt4Item, Alarm>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// returns the count of all alarms in the alarmslist
        /// </summary>
        public int Count
        {
            get { return Dict.Count; }
        }

        /// <summary>
        /// returns always false.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// removes a keyvaluepair ( key ( alarmid) and value ( alarm)) from the alarmslist.
        /// </summary>
        /// <param name="item">the keyvaluepair ( key ( alarmid) and value ( alarm))</param>
        /// <returns></returns>
        public bool Remove(KeyValuePair<UInt4Item, Alarm> item)
        {
            // Removes by key only; the alarm value of the pair is not compared.
            return Dict.Remove(item.Key);
        }

        /// <summary>
        /// gets a enumarator of all alarms
        /// as keyvaluepairs ( key ( alarmid) and value ( alarm))
        /// </summary>
        /// <returns>all alarms as enum. keyvaluepairs</returns>
        public IEnumerator<KeyValuePair<UInt4Item, Alarm>> GetEnumerator()
        {
            return Dict.GetEnumerator();
        }

        /// <summary>
        /// gets a enumerator of all alarms.
        /// </summary>
        /// <returns>all alarms enum</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Dict.GetEnumerator();
        }

        #region IXmlSerializable Members

        /// <summary>
        /// not implemented
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return(null);
        }

        /// <summary>
        /// read all Alarms from XML File
        /// create new Alarm, and add it to Alarmslist
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // An empty alarmcollection element has no alarms; stop on it as the loop below would.
            if (reader.IsEmptyElement && reader.LocalName.ToLower().Equals("alarmcollection"))
            {
                return;
            }
            // Loops until the closing or empty alarmcollection element. Matching is
            // case-insensitive, and every element named "alarm" found before that point becomes an
            // entry.
            while (reader.Read() && 
                (
                    !reader.LocalName.ToLower().Equals("alarmcollection") || 
                    (
                        reader.NodeType != System.Xml.XmlNodeType.EndElement && 
                        !reader.IsEmptyElement
                    )
                )
            )
            {
                if (reader.LocalName.ToLower().Equals("alarm"))
                {
                    Alarm a = new Alarm();
                    a.ReadXml(reader);
                    if (a != null)
                    {
                        // A duplicate or zero ID in the file throws from Add and stops the load
                        // part way through.
                        this.Add(a.AlId, a);
                    }
                }

            }
        }

        /// <summary>
        /// write all alarms to xml-file
        /// 
        /// write alarm description info for
        ///     alarmid
        ///     description
        ///     docudescription
        ///     enabled
        ///     event_set
        ///     event_clear
        ///     category
        ///     alarmset
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            // Any serialization error is written to the console and passed on to the caller.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Alarm));
                foreach (UInt4Item key in this.Keys)
                {
                    Alarm a;
                    if (this.TryGetValue(key, out a))
                    {
                        serializer.Serialize(writer, a);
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
