namespace WELRORA.SPCTokenExportFormatter
{
    using System.Xml;

    /// <summary>Base of a SPC data export that holds a token formatter.</summary>
    public abstract class BaseSPCDataExport : BaseSPCDataExportBase
    {
        /// <summary>Initializes a new instance of the <see cref="BaseSPCDataExport"/> class.</summary>
        public BaseSPCDataExport()
        {
            this.Formatter = new SPCTokenFormatter();
        }

        /// <summary>Gets or sets the token formatter.</summary>
        /// <value>The token formatter.</value>
        public SPCTokenFormatter Formatter
        {
            get;
            set;
        }

        /// <summary>Reads a XML element.</summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="reader">      The reader.</param>
        /// <returns>True if the element was handled.</returns>
        protected override bool ReadXMLElement(string elementName, XmlReader reader)
        {
            // The formatter is replaced, not merged, so settings from a previous load never leak
            // into the new one.
            if (elementName == "Formatter")
            {
                this.Formatter = new SPCTokenFormatter();
                this.Formatter.ReadXml(reader);
                return true;
            }

            // The reader's current name is passed on, not the argument, so the base class matches
            // whatever element the reader is on now.
            return base.ReadXMLElement(reader.Name, reader);
        }

        /// <summary>Writes an XML element.</summary>
        /// <param name="writer">The writer.</param>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            // A null formatter writes no Formatter element; reading such a file keeps the
            // formatter made by the constructor.
            if (this.Formatter != null)
            {
                writer.WriteStartElement("Formatter");
                this.Formatter.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
