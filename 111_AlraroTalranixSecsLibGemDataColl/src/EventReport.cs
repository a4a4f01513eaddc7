using System;
using Alraro.Talranix.SecsLib.Items;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// One report: the variable IDs sent together under RptId. AddVariable skips IDs already
	/// listed, while ReadXml appends without checking.
	/// </summary>
	[Serializable]
	public class EventReport : IXmlSerializable
	{
		public List<UInt4Item> Variables{get; internal set;}

		public UInt4Item RptId { get; set; }

		public uint RptIdWrapper
		{
			get
			{
				return RptId.Value;
			}
		}

		public String Description {get; set;}

		public Boolean IsDynamic { get; set; }
		
		public EventReport()
		{
			RptId = new UInt4Item(0);
			Description = "unknown";
			Variables = new List<UInt4Item>();
			IsDynamic = false;
		}

		public EventReport( uint id, String desc)
		{
			RptId = new UInt4Item(id);
			Description = desc;
			Variables = new List<UInt4Item>();
			IsDynamic = false;
		}

		/// <summary>
		/// adds a variable-id to the current event-report
		/// </summary>
		/// <param name="v">the id to be added</param>
		public void AddVariable(VariableItem v)
		{
			if(!this.Variables.Contains(v.VId)) 
				this.Variables.Add(v.VId);
		}
		/// <summary>
		/// adds a variable-id to the current event-report
		/// </summary>
		/// <param name="item">the id to be added</param>
		public void AddVariable(Item item)
		{
			try
			{
				// Converts via the item's text. If the UInt4Item constructor throws, the item is
				// skipped silently.
				UInt4Item newItem = new UInt4Item(item.ToString());
				if(!this.Variables.Contains(newItem))
					this.Variables.Add(newItem);
			}
			catch{}
		}

		/// <summary>
		/// removes a variable-id from the current event-report
		/// </summary>
		/// <param name="v">the id to be removed</param>
		public void RemoveVariable( VariableItem v)
		{
			if(this.Variables.Contains(v.VId))
				this.Variables.Remove( v.VId);
		}



		public static UInt4Item CreateRptId(uint id)
		{
			return new UInt4Item(id);
		}

		public static UInt4Item CreateRptId(string id)
		{
			try
			{
				return new UInt4Item(uint.Parse(id));
			}
			catch {
				return new UInt4Item(0);
			}
		}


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

            // Expects the reader on the report element. A missing or non-numeric key throws from
            // uint.Parse, so the report is not read.
            String attribute = reader.GetAttribute( "key" );

                RptId = new UInt4Item(uint.Parse(attribute));
                Description = reader.GetAttribute("description");
                reader.Read();
                // An empty <variables/> leaves the list empty, and the extra Read steps past it.
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    return;
                }

                reader.ReadStartElement("variables");
                // Collects every element carrying a key attribute until </variables>. The final
                // Read steps past that end tag and leaves the reader for the collection's loop.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                        attribute = reader.GetAttribute("key");

                        if ( attribute != null )
                        {
                            UInt4Item item = new UInt4Item( uint.Parse( attribute ) );
                            Variables.Add( item );
                        }
                    reader.Read();
                }
                reader.Read();
        }

        /// <summary>
        /// Writes the XML code.
        /// </summary>
        /// <param name="writer">The XML writer to serialize to.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString( "key", RptId.Value.ToString() );
			writer.WriteAttributeString("description", Description);
			// The variables element is written even for an empty list, giving the shape ReadXml
			// expects.
			writer.WriteStartElement( "variables" );


			foreach (var variable in Variables) 
			{
				writer.WriteStartElement("variable");
				writer.WriteAttributeString("key", variable.Value.ToString());
				writer.WriteEndElement();
			}

			writer.WriteEndElement();


        }
	}
}
