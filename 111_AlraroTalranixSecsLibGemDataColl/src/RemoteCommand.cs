using System;
using Alraro.Talranix.SecsLib.Common;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// Stores a Host initiated Remote Command so that the device knows what to do
	/// </summary>
	[XmlRoot("RemoteCommand")]
	public class RemoteCommand : IXmlSerializable
	{
		public String Name { get; set; }
		public String Definition { get; set; }
        public GemControlState AllowedState { get; set; }
		public List<RemoteCommandParameter> CommandParameter { get; set; }


		/// <param name="name">Name of the Remote command</param>
		/// <param name="desc">Definition of the Remote command</param>
		public RemoteCommand(String  name, String  desc) : this()
		{
			Name = name;
			Definition = desc;
		}
		public RemoteCommand()
		{
			Name = "invalid";
			Definition = "";
			CommandParameter = new List<RemoteCommandParameter>();
            // Online is also the fallback when allowed_state cannot be parsed.
            AllowedState = GemControlState.Online;
		}

		/// <summary>
		/// Adds a Remote command parameter to the collection
		/// </summary>
		/// <param name="prm">Remote Command Paramter to add</param>
		public void AddParameter(RemoteCommandParameter prm)
		{
			CommandParameter.Add(prm);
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
            // Missing attributes fall back to "invalid" and "".
            Name = reader.GetAttribute("rcmd");
            if (Name == null) Name = "invalid";
            Definition = reader.GetAttribute("definition");
            if (Definition == null) Definition = "";
            try
            {
                String att = reader.GetAttribute("allowed_state");
                if (!String.IsNullOrEmpty(att))
                    AllowedState = (GemControlState) Enum.Parse(typeof (GemControlState), att, true);
            }
            catch
            {
                AllowedState = GemControlState.Online;
            }
            reader.Read();
            // A command with only an end tag ends here. This name check is case-sensitive, unlike
            // the others.
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "RemoteCommand") return;
            // Otherwise the reader is on <parameters>. Every param element up to </parameters> is
            // collected, and an empty <parameters/> skips the loop. The final Read moves past it.
            if (!reader.IsEmptyElement)
                while (reader.Read() && (!reader.LocalName.ToLower().Equals("parameters") || reader.NodeType != XmlNodeType.EndElement))
                {
                    if (reader.LocalName.ToLower().Equals("param"))
                    {
                        RemoteCommandParameter temp = new RemoteCommandParameter(reader.GetAttribute("name"));
                        // Format is null when the attribute is absent.
                        temp.Format = reader.GetAttribute("format");
                        AddParameter(temp);
                    }
                }
            reader.Read();
        }

        /// <summary>
        /// Writes the XML code.
        /// </summary>
        /// <param name="writer">The XML writer to serialize to.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("rcmd", Name);
            writer.WriteAttributeString("definition", Definition);
            writer.WriteAttributeString("allowed_state", AllowedState.ToString());
            // Parameters are written even when there are none, so ReadXml always finds the
            // element.
            writer.WriteStartElement("parameters");
            foreach (var rCmdParameter in CommandParameter)
            {
                writer.WriteStartElement("param");
                writer.WriteAttributeString("name", rCmdParameter.Name);
                writer.WriteAttributeString("format", rCmdParameter.Format);
                writer.WriteEndElement();

            }
            writer.WriteEndElement();
        }

        internal bool ClearParameters()
        {
            return true;
        }
	}
}
