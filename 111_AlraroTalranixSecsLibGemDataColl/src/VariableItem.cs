using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// SEMI E87 - 5.3 compliant
	/// Base class of all variables (status variables, data variables
	/// and equipment constants).
	/// </summary>
	[Serializable]
	[XmlRoot("VariableItem")]
    public abstract class VariableItem : DataCollectionItem
    {
        /// <summary>
        /// The actual value
        /// </summary>
        protected Item theValue;

		/// <summary>
		/// Detailed description of the Variable 
		/// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Detailed description of the Variable 
        /// </summary>
        public String DocuDescription { get; set; }

        /// <summary>
        /// Represents the related Vid
        /// </summary>
        public UInt4Item VId { get; set; }

        /// <summary>
        /// The format of the value (basically the
        /// type of the value in the Value member).
        /// Returns the Type of the Value member.
        /// </summary>
        public Type Format
        {
            // Follows Value, so for a Clock qualifier it is the type of the generated time item,
            // not of the stored one.
            get { return Value.GetType(); }
        }

        /// <summary>
        /// The unit of what this variable measures or
        /// indicates.
        /// Ex: meters/second, Celsius, Canadian dollars
        /// </summary>
        public String Unit { get; set; }

        /// <summary>
        /// The default value.
        /// </summary>
        public Item DefValue { get; set; }

        /// <summary>
        /// The minimum value.
        /// </summary>
        public Item MinValue { get; set; }

        /// <summary>
        /// The maximum value.
        /// </summary>
        public Item MaxValue { get; set; }

        /// <summary>
        /// The actual value this variable item holds.
        /// </summary>
		public Item Value
		{
			// Reads go through ResolveGemVariable, so a Clock variable returns the current time
			// and ignores whatever was last stored.
			get { return ResolveGemVariable(); }
			set { theValue = value; }
		}

        /// <summary>
        /// Wrapper of the Value member.
        /// </summary>
        public String DisplayValue
        {
            // Throws if Value is null, e.g. after ReadXml set no value.
            get { return Value.ToString(); }
        }

		/// <summary>
		/// Boolean indicating whether or not to evaluate the min and max values
		/// </summary>
		public Boolean EnableMinMax { get; set; }

        /// <summary>
        /// The type of this variable ({Sv,E}concstant)
        /// </summary>
		public VariableType Classification { get; protected set; }

        /// <summary>
        /// The qualifier of the variable
        /// </summary>
        public GemVariableItem Qualifier { get; set; }

        /// <summary>
        /// Creates a variable item from its bare items.
        /// </summary>
        /// <param name="item">GemVariableItem which
        /// describes the qualifier value.</param>
        /// <param name="id">The id</param>
        /// <returns></returns>
        public static VariableItem CreateGemVariableItem(GemVariableItem item, uint id)
        {
            // Maps each standard GEM variable to its kind: the first four are data variables, the
            // next four equipment constants, the rest status variables. Any other value, including
            // CustomVariableItem, returns null.
            switch (item)
            {
                case GemVariableItem.AlarmId:
                case GemVariableItem.EventLimit:
                case GemVariableItem.LimitVariable:
                case GemVariableItem.TransitionType:
                    {
                        return new DataVariable(item, id);
                    }
                case GemVariableItem.EstablishCommunicationsTimeout:
                case GemVariableItem.TimeFormat:
                case GemVariableItem.OverWriteSpool:
                case GemVariableItem.MaxSpoolTransmit:
                    {
                        return new EquipmentConstant(item, id);
                    }
                case GemVariableItem.AlarmsEnabled:
                case GemVariableItem.AlarmsSet:
                case GemVariableItem.Clock:
                case GemVariableItem.ControlState:
                case GemVariableItem.EventsEnabled:
                case GemVariableItem.PreviousControlState:
                case GemVariableItem.PreviousProcessState:
                case GemVariableItem.ProcessState:
                case GemVariableItem.LastEventID:
                case GemVariableItem.SpoolCountActual:
                case GemVariableItem.SpoolCountTotal:
                case GemVariableItem.SpoolStartTime:
                case GemVariableItem.SpoolFullTime:
                    {
                        return new StatusVariable(item, id);
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Creates a default variable item.
        /// </summary>
		public VariableItem()
		{
			// Subclass constructors run after this and overwrite Classification.
			Classification = VariableType.StatusVariable;

			VId = new UInt4Item(0);
            Name = "Unknown";
            DocuDescription = Name;
            Unit = "Unknown";
            // Value defaults to a 2-byte integer 0, so IsValidValue accepts only Int2Item until a
            // real value is set.
            Value = new Int2Item(0);
            EnableMinMax = false;

			// Empty ASCII bounds are not null, so IsValidValue still compares against them when
			// EnableMinMax is on.
			MinValue = new AsciiItem("");
			MaxValue = new AsciiItem("");
			DefValue = new AsciiItem("");
		}
		
        #region static helper methodes

        /// <summary>
        /// Create a VId Item
        /// </summary>
        /// <param name="id">The id to create a VId from</param>
        /// <returns></returns>
        public static UInt4Item CreateVId(uint id)
        {
            return new UInt4Item(id);
        }

        /// <summary>
        /// Create a VId Item
        /// </summary>
        /// <param name="id">The string representation of
        /// the id to create the returned VId from</param>
        /// <returns></returns>
        public static UInt4Item CreateVId(string id)
        {
            try
            {
                // Invalid, negative or out-of-range text gives id 0 rather than throwing.
                return new UInt4Item(uint.Parse(id));
            }
            catch
            {
                return new UInt4Item(0);
            }
        }
        #endregion

        #region helper methodes

        /// <summary>
        /// Check if the value is valid.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool IsValidValue(Item val)
        {
            try
            {
                //the val must be of the same type as Value
                if (val.GetType() != Value.GetType())
                {
                    return false;
                }
                //if distincation between min and max is enabled
                //then the value must be inside the range.
                if (EnableMinMax)
                {
                    if (MinValue != null)
                    {
                        if (val.IsLower(MinValue))
                        {
                            return false;
                        }
                    }
                    if (MaxValue != null)
                    {
                        if (val.IsGreater(MaxValue))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any comparison failure, or a null val, counts as invalid rather than
                // propagating.
                return false;
            }
        }

        /// <summary>
        /// Get the item representation of this variable item. This
        /// enables the wrapped qualifier GEM variable items which are
        /// automatically updated.
        /// </summary>
        /// <returns></returns>
        public Item ResolveGemVariable()
        {
            //handle qualifier Clock, event the string has to be dynamic
            if (Qualifier == GemVariableItem.Clock)
            {
                // Built on every read from the local time, so two reads can differ.
                return new AsciiItem(Converter.TimeToString(DateTime.Now));
            }
            //if nothing wrapped then jut return the inner member
            return theValue;
        }

        #endregion

        #region IXmlSerializable

        /// <summary>
        /// Not implemented!
        /// </summary>
        /// <returns></returns>
		public virtual System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

        /// <summary>
        /// Read the xml description of a variable item from the stream.
        /// </summary>
        /// <param name="reader"></param>
		public virtual void ReadXml(XmlReader reader)
		{
			String s;
			
			s = reader.GetAttribute("key");
            // UInt32.Parse throws on a missing or non-numeric key, which aborts this variable.
            VId = new UInt4Item(UInt32.Parse(s));
			Name = reader.GetAttribute("name");

            s = reader.GetAttribute("docuDescription");
			// Without a docuDescription attribute the description falls back to the name.
			if (s != null)
			{
                DocuDescription = s;
			}
			else
			{
				DocuDescription = Name;
			}

			Unit = reader.GetAttribute("unit");

			String type = reader.GetAttribute("type");
            if (type != "L")
            {
                // Item.CreateItem decides how the type code and text are parsed.
                Value = Item.CreateItem(type, reader.GetAttribute("value"));
            }
            else
            {
                String listType = reader.GetAttribute("list-type");
                String listLen = reader.GetAttribute("list-len");
                // A list with both list-type and list-len is rebuilt from them alone; the value
                // attribute is ignored for it.
                if (listType != null && listType != "" &&
                    listLen != null && listLen != "")
                {
                    try
                    {
                        // A bad list-len leaves the previous Value unchanged rather than failing.
                        Value = new ListItem(listType, Int32.Parse(listLen));
                    }
                    catch
                    { }
                }
                else
                {
                    Value = Item.CreateItem(type, reader.GetAttribute("value"));
                }
            }

			try
			{
				s = reader.GetAttribute("class");
				// Case-insensitive; a missing or unknown class falls back to StatusVariable.
				Classification = (VariableType) Enum.Parse(typeof(VariableType), s, true);
			}
			catch
			{
				Classification = VariableType.StatusVariable;
			}
            try
            {
                s = reader.GetAttribute("qualifier");
                // A missing or unknown qualifier makes the variable custom, so it is not tracked
                // as a standard GEM variable.
                Qualifier = (GemVariableItem)Enum.Parse(typeof(GemVariableItem), s, true);
            }
            catch
            {
                Qualifier = GemVariableItem.CustomVariableItem;
            }

			s = reader.GetAttribute("default");
			// Absent or empty bounds keep whatever the constructor set.
			if (s != null && s != "")
			{
				// Default, minimum and maximum are parsed with the same type code as the value.
				DefValue = Item.CreateItem(type, s);
			}

			s =  reader.GetAttribute("minimum");
			if (s != null && s != "")
			{
				MinValue = Item.CreateItem(type, s);
			}

			s = reader.GetAttribute("maximum");
			if (s != null && s != "")
			{
				MaxValue = Item.CreateItem(type, s);
			}

			s = reader.GetAttribute("enableMinMax");
			if (s != null && s != "")
			{
				// bool.Parse accepts only "True"/"False" in any case; other text throws.
				EnableMinMax = bool.Parse(s);
			}
		}

        /// <summary>
        /// Writes the xml representation of the variable item
        /// into the stream.
        /// </summary>
        /// <param name="writer"></param>
		public virtual void WriteXml(XmlWriter writer)
		{
            writer.WriteAttributeString("key", VId.Value.ToString());
			writer.WriteAttributeString("name", Name);
			writer.WriteAttributeString("docuDescription", DocuDescription);
            writer.WriteAttributeString("value",
                Value.ToString());
			writer.WriteAttributeString("unit", Unit);
			// The type code written here is what ReadXml passes back to Item.CreateItem.
			writer.WriteAttributeString("type", Value.TypeDescriptor);
            if (Value.TypeDescriptor == "L")
            {
                ListItem lItem = (ListItem)Value;
                if (lItem.Items.Count > 0)
                {
                    // Only the first element's type is recorded, so a list is expected to hold
                    // items of one type; an empty list omits list-type and reads back through the
                    // value attribute.
                    writer.WriteAttributeString("list-type", lItem.Items[0].TypeDescriptor);
                }
                writer.WriteAttributeString("list-len", lItem.Items.Count.ToString());
            }
			writer.WriteAttributeString("class", Classification.ToString());
            writer.WriteAttributeString("qualifier", Qualifier.ToString());
			if (DefValue != null)
			{
				writer.WriteAttributeString("default",
					DefValue.ToString());
			}
			if (MinValue != null)
			{
				writer.WriteAttributeString("minimum",
					MinValue.ToString());
			}
			if (MaxValue != null)
			{
				writer.WriteAttributeString("maximum",
					MaxValue.ToString());
			}
			writer.WriteAttributeString("enableMinMax",
				EnableMinMax.ToString());
        }

        #endregion

    }
}
