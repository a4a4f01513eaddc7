using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
    /// Represents a collection of variable item which
    /// map to an Id.
	/// </summary>
	[Serializable]
    [XmlRoot("VariableItemCollection")]
    public class VariableItemCollection
        : IDictionary<UInt4Item, VariableItem>,
        IXmlSerializable
	{
        /// <summary>
        /// Holds one slot per standard GEM variable, AlarmId up to but not including
        /// CustomVariableItem; a null slot means it is not defined yet.
        /// </summary>
        private Dictionary<GemVariableItem, VariableItem> gemVariableItemMap;
		/// <summary>
		/// Keys are UInt4Item, so lookups rely on UInt4Item equality and hashing by value.
		/// </summary>
		private Dictionary<UInt4Item, VariableItem> dict;
        private ILogger logger;

        /// <summary>
        /// Gets the collection of variable items
        /// </summary>
        public Dictionary<UInt4Item, VariableItem> VariableCollection
        {
            get { return dict; }
            set { dict = value; }
        }

        /// <summary>
        /// Gets or sets the map of well known variable items
        /// </summary>
        internal Dictionary<GemVariableItem, VariableItem> GemVariableItemMap
        {
            get { return gemVariableItemMap; }
            set { gemVariableItemMap = value; }
        }

        #region IDictionary implement

        /// <summary>
        /// Gets the VariableItem by the given index
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public VariableItem this[int id]
        {
            get
            {
                // Goes through the id's text form, so a negative index cannot name a valid id and
                // throws.
                return this[new UInt4Item(id.ToString())];
            }
        }

		/// <summary>
		/// Create an empty variable item collection and prepare
		/// the map of the well known GEM variables.
		/// </summary>
		public VariableItemCollection()
		{
            logger = LogManager.GetInstance().CreateLogger("EqConfig");

			dict = new Dictionary<UInt4Item, VariableItem>();
            
            //build the GemVariableItem mapping
            gemVariableItemMap = new Dictionary<GemVariableItem, VariableItem>();
            // Relies on the standard variables being numbered consecutively from AlarmId up to
            // CustomVariableItem.
            for (GemVariableItem e = GemVariableItem.AlarmId;
                e < GemVariableItem.CustomVariableItem; e++)
            {
                gemVariableItemMap.Add(e, null);
            }
		}

        /// <summary>
        /// Add a VariableItem to this collection
        /// </summary>
        /// <param name="v"></param>
        public void Add(VariableItem v)
        {
            if (v == null)
            {
                throw new ArgumentNullException("A VariableItem which is null can't be added");
            }
            // Ids must be unique; a repeat throws instead of replacing.
            if (this.ContainsKey(v.VId))
            {
                throw new DataCollectionException(String.Format("Data variable id already in use ({0})",
                    v.VId));
            }
            dict.Add(v.VId, v);

            if (v.Qualifier != GemVariableItem.CustomVariableItem)
            {
                //if it is GEM predefined one then update the
                //predefined VariableItems
                if (gemVariableItemMap[v.Qualifier] == null)
                {
                    gemVariableItemMap[v.Qualifier] = v;
                }
            }
        }

        /// <summary>
        /// Find out if this collection contains a given variable item
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public bool ContainsVariableItem(VariableItem v)
        {
            return ContainsKey(v.VId);
        }

        /// <summary>
        /// Updates a VariableItem
        /// </summary>
        /// <param name="v">The VariableItem to update</param>
        /// <param name="id">The id</param>
        public void Update(VariableItem v, UInt4Item id)
        {
            // Same id: nothing to do.
            if (id.Equals(v.VId))
            {
                return;
            }
            // The target id is checked before anything changes, so a clash leaves the collection
            // untouched.
            if (this.dict.ContainsKey(id))
            {
                throw new DataCollectionException("Variable id already in use");
            }
            // Removes under the old id before changing the key; the qualifier map is not touched
            // and still points to the same object.
            dict.Remove(v.VId);
            v.VId = id;
            Add(v);
        }

		/// <summary>
		/// Get the belonging variable item of a given (GEM predefined) variable
		/// </summary>
		/// <param name="v">The qualifier value of the VariableItem</param>
		/// <returns>The belonging variable item or null if v is not defined on this machine</returns>
		public VariableItem GetGemVariableItem(GemVariableItem v)
		{
			if (gemVariableItemMap.ContainsKey(v))
			{
				return gemVariableItemMap[v];
			}
			return null;
		}

		/// <summary>
		/// Sets the variable of the given variable item
		/// </summary>
		/// <param name="v">The variable item</param>
        /// <param name="item"></param>
		public void SetVariable(VariableItem v, Item item)
		{
			// Locks the collection, not the variable, so readers that do not take this lock can
			// still see the value change.
			lock (this)
			{
				v.Value = item;
			}
		}

        /// <summary>
        /// Gets the VariableItem by the given Id
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public VariableItem GetVariable(Item item)
        {
            try
            {
                // An exact UInt4Item is used as the key directly; any other item goes through its
                // text form.
                if (item.GetType() == typeof(UInt4Item))
                {
                    UInt4Item id = (UInt4Item)item;
                    lock (this)
                    {
                        if (this.ContainsKey(id))
                        {
                            return this[id];
                        }
                    }
                }
                else
                {
                    // lets try an array lookup (index)
                    UInt4Item id = new UInt4Item(item.ToString());
                    lock (this)
                    {
                        if (this.ContainsKey(id))
                        {
                            return this[id];
                        }
                    }
                }
            }
            catch { /* ignored */ }            
            return null;
        }

        /// <summary>
        /// Gets the VariableItem by the given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
		public VariableItem GetVariable(uint id)
		{
			return GetVariable(new UInt4Item(id));
		}

            /// <summary>
        /// Returns the value of the desired variable.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Item GetVariableValue(Item i)
        {
            lock (this)
            {
                VariableItem v = GetVariable(i);
                if (v != null)
                {
                    return v.Value;
                }
                return null;
            }
        }

		/// <summary>
		/// Gets the equipment constant of the given id
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public EquipmentConstant GetEquipmentConstant(Item item)
		{
			VariableItem v = this.GetVariable(item);
			if (v != null && v.Classification == VariableType.EquipmentConstant)
			{
				return (EquipmentConstant) v;
			}
			else
			{
                return null;
			}
		}

		/// <summary>
		/// Return a list which contains all eqipment constans in
		/// current collection.
		/// </summary>
		/// <returns>List which contains all eqipment constans in
		/// current collection</returns>
		public List<EquipmentConstant> GetAllEquipmentConstans()
		{
            if (Values != null)
            {
                return new List<EquipmentConstant>(
                    from e in Values
                    where e.Classification == VariableType.EquipmentConstant
                    select (EquipmentConstant)e);
            }
            else
            {
                return new List<EquipmentConstant>();
            }
		}

        /// <summary>
        /// Returns a free/not used id. That is the id for a variable item.
        /// </summary>
        /// <returns></returns>
        public uint GetFreeId()
        {
            //To reduce the time to find an id, define range as 0 to 100000
            for (uint i = 0; i < 100000; i++)
            {
                // Linear scan from 0; e.g. with ids 0, 1 and 3 in use it returns 2.
                if (GetVariable(i) == null)
                {
                    return i;
                }
            }
            // When every id below 100000 is taken, 0 is returned even though it is in use, and the
            // following Add throws.
            return 0;
        }

        #endregion

        #region IDictionary<UInt4Item,VariableItem> Members

        /// <summary>
        /// Add a VariableItem under the given key, which must be
        /// its own VId.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="v"></param>
        public void Add(UInt4Item key, VariableItem v)
        {
            if (dict.ContainsKey(key))
            {
                throw new DataCollectionException("Data variable id already in use");
            }
            else
            {
                // The key and the variable's VId must be the same item; a separate UInt4Item with
                // the same number is refused here.
                if (key != v.VId)
                {
                    throw new DataCollectionException("Key and DataVariableID are not equals");
                }
                this.Add(v);
            }
        }

        /// <summary>
        /// Check if this dictionary contains a given key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(UInt4Item key)
        {
            return dict.ContainsKey(key);
        }

        /// <summary>
        /// Gets a list of keys
        /// </summary>
        public ICollection<UInt4Item> Keys
        {
            get { return dict.Keys; }
        }

        /// <summary>
        /// Remove this entry by key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Remove(UInt4Item key)
        {
            // Removing by key also clears the standard-variable map entry that points to the
            // removed variable.
            VariableItem removed;
            if (dict.TryGetValue(key, out removed) && dict.Remove(key))
            {
                VariableItem mapped;
                if (removed != null
                    && gemVariableItemMap.TryGetValue(removed.Qualifier, out mapped)
                    && ReferenceEquals(mapped, removed))
                {
                    gemVariableItemMap[removed.Qualifier] = null;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Try to get a value from this dictionary
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(UInt4Item key, out VariableItem value)
        {
            return dict.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets a list of values
        /// </summary>
        public ICollection<VariableItem> Values
        {
            get { return dict.Values; }
        }

        /// <summary>
        /// Gets the VariableItem at the given index, which is a
        /// DataVariableID
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public VariableItem this[UInt4Item key]
        {
            get
            {
                return dict[key];
            }
            set
            {
                dict[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<DataVariableID,VariableItem>> Members

        /// <summary>
        /// Add a Variableitem to this collection
        /// </summary>
        /// <param name="item"></param>
        public void Add(KeyValuePair<UInt4Item, VariableItem> item)
        {
            UInt4Item key = item.Key;
            VariableItem v = item.Value;
            this.Add(key, v);
        }

        /// <summary>
        /// Clear this collection
        /// </summary>
        public void Clear()
        {
            // Also leaves the standard-variable map as it was.
            dict.Clear();
        }

        /// <summary>
        /// Check if this collection contains a specified value
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(KeyValuePair<UInt4Item, VariableItem> item)
        {
            // Checks key and value separately, so it can be true when the value is stored under
            // another key.
            return dict.ContainsKey(item.Key) && dict.ContainsValue(item.Value);
        }

        /// <summary>
        /// Gets the number of items in this collection
        /// </summary>
        public int Count
        {
            get { return dict.Count; }
        }

        /// <summary>
        /// Gets a flag indicating if this collection
        /// can be modified
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes an item from this collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(KeyValuePair<UInt4Item, VariableItem> item)
        {
            return Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<DataVariableID,VariableItem>> Members

        /// <summary>
        /// Gets an enumerator which enumerates over all items of
        /// this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<UInt4Item, VariableItem>> GetEnumerator()
        {
            return (IEnumerator<KeyValuePair<UInt4Item, VariableItem>>) dict.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
			return (System.Collections.IEnumerator) dict.GetEnumerator();
        }

        #endregion

        #region ICollection<KeyValuePair<DataVariableID,VariableItem>> Members

        /// <summary>
        /// Copies the entries of this collection into the given array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(KeyValuePair<UInt4Item, VariableItem>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<UInt4Item, VariableItem>>)dict).CopyTo(array, arrayIndex);
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Not implemented!
        /// </summary>
        /// <returns></returns>
		public XmlSchema GetSchema()
		{
			return null;
		}

        /// <summary>
        /// Read the xml description of a collection of variable
        /// items from the stream.
        /// </summary>
        /// <param name="reader"></param>
		public void ReadXml(XmlReader reader)
		{
			// Reads until the closing collection element and builds each variable according to its
			// class attribute.
			while (reader.Read())
			{
				if (reader.LocalName.ToLower().Equals("variableitemcollection") 
					&& (reader.NodeType == XmlNodeType.EndElement
					|| reader.IsEmptyElement))
					break;
				if (reader.LocalName.ToLower().Equals("variable")) 
				{
                    VariableItem item = null;
					// Only these three classes are loaded, under any of their enum names (WriteXml
					// may write an alias such as "Status"); "DynamicVariable" maps to DataVariable,
					// and anything else is skipped without a log entry.
					VariableType type;
					if (!Enum.TryParse(reader.GetAttribute("class"), out type)) type = VariableType.Unknown;
					if (type == VariableType.StatusVariable)
                    {
                        item = new StatusVariable();
                    }
                    else if (type == VariableType.DynamicVariable)
					{ 
						item = new DataVariable();
                    }
					else if (type == VariableType.EquipmentConstant)
					{
						item = new EquipmentConstant();
                    }
                    if (item != null)
                    {
                        String varName = "not set";
                        // A bad variable is logged and skipped so one broken entry does not stop
                        // the load.
                        try
                        {
                            varName = reader.GetAttribute("name");
                            if (varName == null)
                                varName = "null";
                            item.ReadXml(reader);
                            this.Add(item);
                            if (item.Qualifier != GemVariableItem.CustomVariableItem)
                            {
                                // Overrides the first-wins rule in Add: for qualifiers repeated in
                                // the file the last one read is tracked.
                                gemVariableItemMap[item.Qualifier] = item;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Error parsing variable '{0}'", varName);
                            logger.Error(ex.Message);
                        }
                    }
				}
			}
            //check GEM predefined variables and create predefined ones if they don't exist
            for (GemVariableItem e = GemVariableItem.AlarmId;
                e < GemVariableItem.CustomVariableItem; e++)
            {
                if (gemVariableItemMap[e] == null)
                {
                    // GetFreeId is called for each in turn, so ids fill the lowest gaps; e.g. with
                    // ids 0–4 used the first missing one gets 5.
                    gemVariableItemMap[e] = VariableItem.CreateGemVariableItem(e, GetFreeId());
                    Add(gemVariableItemMap[e]);
                }
            }
        }

        /// <summary>
        /// Writes the xml representation of a collection of variable
        /// items into the stream.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // Writes each variable as a "variable" element; a failure is printed and passed on
                // to the caller.
                foreach (UInt4Item key in Keys)
                {
                    VariableItem dv;
                    if (TryGetValue(key, out dv))
                    {
                        writer.WriteStartElement("variable");
                        dv.WriteXml(writer);
                        writer.WriteEndElement();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(GetType().Name + ": " + e.Message);
                throw;
            }
        }

        #endregion
    }
}
