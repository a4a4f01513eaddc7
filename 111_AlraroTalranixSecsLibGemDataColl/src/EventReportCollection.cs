/*
 * Stores event reports in a dictionary keyed by report id and exposes it through IDictionary.
 * Add(key, value) and Add(pair) both end in Add(EventReport), which throws when the report's RptId
 * is already present, while the indexer setter writes without that check. ReadXml and WriteXml
 * store the collection as a sequence of EventReport elements.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// The Collection of EventReports for an EquipmentConfiguration class.
	/// </summary>
    [XmlRoot("EventReportCollection")]
	[Serializable]
	public class EventReportCollection : IDictionary<UInt4Item, EventReport>, IXmlSerializable
	{
		#region Properties and Fields
		private Dictionary<UInt4Item, EventReport> dict;

		internal Dictionary<UInt4Item, EventReport> Dict
		{
			get { return dict; }
			set { dict = value; }
		}
		#endregion

		public EventReportCollection()
		{
			Dict = new Dictionary<UInt4Item, EventReport>();
		}

		public void Add( EventReport er)
		{
			// A duplicate id is rejected with an exception rather than replacing the stored
			// report.
			if (Dict.ContainsKey(er.RptId))
				throw new Exception("ReportID already in use");
			Dict.Add( er.RptId, er);
		}

		public Boolean ContainsEventReport( EventReport er)
		{
			return Dict.ContainsKey( er.RptId);
		}

		public EventReport GetEventReport( Item item)
		{
			try
			{
				// A UInt4Item is used as the key directly; any other item is converted through
				// ToString and the UInt4Item string constructor, and any exception there yields
				// null just like a missing id.
				if (item.GetType() == typeof(UInt4Item))
				{
					UInt4Item temp = (UInt4Item)item;
					if (ContainsKey(temp))
					{
						return Dict[temp];
					}
				}
				else
				{
					UInt4Item nItem = new UInt4Item(item.ToString());
					if (ContainsKey(nItem))
					{
						return Dict[nItem];
					}
				}
			}
			catch
			{}
			return null;
		}
		#region IDictionary<UInt4Item,EventReport> Implementierung

		public void Add(UInt4Item key, EventReport value)
		{
			// The key only takes part in the duplicate check; the report is stored under its own
			// RptId, so a key that differs from value.RptId is not the one used.
			if (Dict.ContainsKey(key))
				throw new Exception("Collections contains id already");
			else
				this.Add(value);
		}

		public Boolean ContainsKey(UInt4Item key)
		{
			return Dict.ContainsKey(key);
		}

		public ICollection<UInt4Item> Keys
		{
			get { return Dict.Keys; }
		}

		public Boolean Remove(UInt4Item key)
		{
			return Dict.Remove(key);
		}

		public Boolean TryGetValue(UInt4Item key, out EventReport value)
		{
			return Dict.TryGetValue(key, out value);
		}

		public ICollection<EventReport> Values
		{
			get { return Dict.Values; }
		}

		public EventReport this[UInt4Item key]
		{
			get
			{
				return this.Dict[key];
			}
			set
			{
				// The setter stores under key without the duplicate check, replacing an existing
				// entry, and does not compare key with the report's RptId.
				this.Dict[key] = value;
			}
		}

		#endregion

		#region ICollection<KeyValuePair<UInt4Item,EventReport>> Implementierung

		public void Add(KeyValuePair<UInt4Item, EventReport> item)
		{
			if (Dict.ContainsKey(item.Key))
				throw new Exception("Collection already contains this id");
			else
				Add(item.Key, item.Value);
		}

		public void Clear()
		{
			Dict.Clear();
		}

		public Boolean Contains(KeyValuePair<UInt4Item, EventReport> item)
		{
			EventReport value;
			// Matches only when the stored report is the same object as item.Value, since == on
			// EventReport compares references.
			if (Dict.TryGetValue(item.Key, out value) && value == item.Value)
				return true;
			else
				return false;
		}

		public void CopyTo(KeyValuePair<UInt4Item, EventReport>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<UInt4Item, EventReport>>)Dict).CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return Dict.Count; }
		}

		public Boolean IsReadOnly
		{
			get { return false; }
		}

        public Object NodeType { get; private set; }

        public Boolean Remove(KeyValuePair<UInt4Item, EventReport> item)
		{
			// Removes by key alone; item.Value is not compared.
			return Dict.Remove(item.Key);
		}

		#endregion

		#region IEnumerable<KeyValuePair<UInt4Item,EventReport>> Implementierung

		public IEnumerator<KeyValuePair<UInt4Item, EventReport>> GetEnumerator()
		{
			return Dict.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return Dict.GetEnumerator();
		}

		#endregion


        /// <summary>
        /// Gets the XML Schema.
        /// </summary>
        /// <returns>The XML schema or null.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Serializes the given XML code into a new configuratoin.
        /// </summary>
        /// <param name="reader">The XML reader which provides the XML code.</param>
        public void ReadXml(XmlReader reader)
        {
            // An empty EventReportCollection element has no end tag, so it returns at once instead
            // of reading past it into the next section.
            if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement
                && reader.LocalName.ToLower().Equals("eventreportcollection"))
                return;
            // Reads until the closing EventReportCollection tag; every EventReport element met on
            // the way is parsed and added.
            while (reader.Read()
                  && (!reader.LocalName.ToLower().Equals("eventreportcollection") || (reader.NodeType != XmlNodeType.EndElement && !reader.IsEmptyElement)))
            {
                if (reader.LocalName.ToLower().Equals("eventreport") && reader.NodeType == XmlNodeType.Element)
                {
                    EventReport temp = new EventReport();
                    temp.ReadXml(reader);
                    if (temp != null)
                    {
                        // A repeated report id throws from Add, ending the read with the reports
                        // added so far kept.
                        Add(temp.RptId, temp);
                    }

                }
            }
        }

        /// <summary>
        /// Writes the XML code.
        /// </summary>
        /// <param name="writer">The XML writer to serialize to.</param>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // Writes each report as its own EventReport element. An error is printed to the
                // console and passed on to the caller.
                XmlSerializer serializer = new XmlSerializer(typeof(EventReport));
                foreach (UInt4Item key in Keys)
                {
                    EventReport er;
                    if (TryGetValue(key, out er))
                    {
                        serializer.Serialize(writer, er);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(this.GetType().Name + ": " + ex.Message);
                throw;
            }
        }
	}
}
