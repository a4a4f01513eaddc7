namespace WELRORA.SPCTokenExportFormatter
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using WELRORA.SPCTokenExportFormatter.UserControls;
    using WELRORA.UtilsManaged45;

    /// <summary>A separator.</summary>
    /// <seealso cref="WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation"/>
    /// <seealso cref="WELRORA.SPCTokenExportFormatter.ISPCToken"/>
    /// <seealso cref="System.Xml.Serialization.IXmlSerializable"/>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public class Separator : SimpleINotifyPropertyChangedImplementation, ISPCToken, IXmlSerializable
    {
        /// <summary>Gets or sets the list position.</summary>
        /// <value>The list position.</value>
        public int ListPos
        {
            get
            {
                return this._listPos;
            }

            set
            {
                if (this._listPos != value)
                {
                    this._listPos = value;
                    this.OnPropertyChanged("ListPos");
                }
            }
        }

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                if (this._name != value)
                {
                    this._name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>Gets or sets the separator text.</summary>
        /// <value>The separator text.</value>
        public string SeparatorText
        {
            get
            {
                return SPCTokenFormatter.PropertyByteArrayToStringGetter(this.SeparatorObject);
            }

            set
            {
                byte[] bytearray;
                // The bytes are replaced, and both SeparatorText and Export are announced, only
                // when the text really differs, because Export is read from the same bytes.
                if (SPCTokenFormatter.PropertyStringToByteArraySetter(value, this.SeparatorObject, out bytearray))
                {
                    this.SeparatorObject = bytearray;
                    this.OnPropertyChanged("SeparatorText");
                    this.OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>Gets or sets the parent Data Dictionary.</summary>
        /// <value>The parent.</value>
        public ISPCDataDictionary Parent
        {
            get;
            set;
        }

        /// <summary>Gets or sets the separator object.</summary>
        /// <value>The separator object.</value>
        private byte[] SeparatorObject
        {
            get;
            set;
        }

        /// <summary>Gets the export.</summary>
        /// <value>The export.</value>
        public string Export
        {
            get
            {
                return this.SeparatorText;
            }
        }

        /// <summary>Gets a clone.</summary>
        /// <returns>The clone.</returns>
        public ISPCToken Clone()
        {
            // The clone gets its own byte array through the setter; Parent is not copied and stays
            // null.
            Separator sep = new Separator
            {
                ListPos = this.ListPos,
                Name = this.Name,
                SeparatorText = this.SeparatorText
            };

            return sep;
        }

        /// <summary>Get a uielement for setting the options.</summary>
        /// <returns>The new user control.</returns>
        public UIElement GetUIElement()
        {
            var something = new UserControlSeparator()
            {
                DataContext = this
            };
            return something;
        }

        /// <summary>Gets the schema.</summary>
        /// <returns>The schema.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>Generates an object from its XML representation.</summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the
        ///  object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            // The loop reads until the closing Separator tag, so it is expected to start on the
            // Separator start element and leaves the reader on its end tag.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "ListPos":
                                this.ListPos = int.Parse(reader.ReadString());
                                break;
                            case "Name":
                                this.Name = reader.ReadString();
                                break;
                            case "SeparatorObject":
                                // ReadString leaves the reader on the end of SeparatorObject, as on
                                // the other elements, so the following Read lands on the next
                                // sibling.
                                this.SeparatorObject = Convert.FromBase64String(reader.ReadString());
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "Separator")
                        {
                            return;
                        }

                        break;
                }
            }
        }

        /// <summary>Converts an object into its XML representation.</summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object
        /// is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            // The element is named after the runtime type, which must stay "Separator" for the
            // reader's end check and for the list readers.
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("ListPos", this.ListPos.ToString());
            // Name must not be null here, because ToString is called on it.
            writer.WriteElementString("Name", this.Name.ToString());

            // With no bytes, SeparatorObject is left out, and a later read keeps the text null.
            if (this.SeparatorObject != null)
            {
                writer.WriteElementString("SeparatorObject", Convert.ToBase64String(this.SeparatorObject));
            }

            writer.WriteEndElement();
        }

        /// <summary>Name of the separator.</summary>
        private string _name;

        /// <summary>Position of the separator in the list.</summary>
        private int _listPos;
    }

    /// <summary>A seperator list.</summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Reviewed. Suppression is OK here.")]
    public class SeperatorList
    {
        /// <summary>Reads the Separator list from XML.</summary>
        /// <param name="reader">     The reader.</param>
        /// <param name="endelement"> The endelement.</param>
        /// <returns>The Separator list from XML.</returns>
        public static BindingList<Separator> ReadSeparatorListFromXML(XmlReader reader, string endelement)
        {
            if (reader == null)
            {
                return null;
            }

            // Only Separator elements are collected; other child elements are passed over.
            BindingList<Separator> tseplist = new BindingList<Separator>();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Separator")
                        {
                            Separator tsep = new Separator();
                            tsep.ReadXml(reader);
                            tseplist.Add(tsep);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // The list is returned only when the named end tag is reached; if the
                        // input runs out first the result is null, not a partial list.
                        if (reader.Name == endelement)
                        {
                            return tseplist;
                        }

                        break;
                }
            }

            return null;
        }

        /// <summary>Writes a Separator List to XML.</summary>
        /// <param name="seplist">The seplist.</param>
        /// <param name="writer"> The writer.</param>
        public static void WriteSeparatorListToXML(BindingList<Separator> seplist, XmlWriter writer)
        {
            if (seplist == null)
            {
                return;
            }

            foreach (Separator sep in seplist)
            {
                sep.WriteXml(writer);
            }
        }
    }
}
