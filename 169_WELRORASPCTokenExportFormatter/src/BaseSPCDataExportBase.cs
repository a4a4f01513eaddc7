namespace WELRORA.SPCTokenExportFormatter
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using WELRORA.SigmaInterfaces;
    using WELRORA.SPCTokenExportFormatter.ViewModels;
    using WELRORA.SPCTokenExportFormatter.Views;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>Part of a SPC token formatter that does not depend on a view.</summary>
    public abstract class BaseSPCDataExportBase : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>Gets the name of the export type.</summary>
        /// <value>The name of the export type.</value>
        public abstract string ExportTypeName
        {
            get;
        }

        /// <summary>Reads the export settings from XML.</summary>
        /// <param name="reader">The reader.</param>
        public abstract void ReadXml(XmlReader reader);

        /// <summary>Gets or sets a value indicating whether to enable this export.</summary>
        /// <value>True to enable the export.</value>
        public bool EnableExport
        {
            get
            {
                return this._enableExport;
            }

            set
            {
                // Raise the change notification only on a real change, so a bound view does not
                // loop on its own echo.
                if (this._enableExport != value)
                {
                    this._enableExport = value;
                    this.OnPropertyChanged("EnableExport");
                }
            }
        }

        /// <summary>Gets or sets a description of the export type.</summary>
        /// <value>A description of the export type.</value>
        public string ExportDescription
        {
            get
            {
                return this._exportDescription;
            }

            set
            {
                if (this._exportDescription != value)
                {
                    this._exportDescription = value;
                    this.OnPropertyChanged("ExportDescription");
                }
            }
        }

        /// <summary>Gets or sets the export mode.</summary>
        /// <value>The export mode.</value>
        public virtual ENExportModes ExportMode
        {
            get
            {
                return this._exportMode;
            }

            set
            {
                if (this._exportMode != value)
                {
                    this._exportMode = value;
                    this.OnPropertyChanged("ExportMode");
                }
            }
        }

        /// <summary>Gets the base control.</summary>
        /// <value>The base control.</value>
        public UIElement BaseControl
        {
            get
            {
                return this.GetBaseControl();
            }
        }

        /// <summary>Gets a UI element for setting the options.</summary>
        /// <returns>The new base control.</returns>
        private UIElement GetBaseControl()
        {
            // A new view model and view are built on every read of BaseControl, so each caller
            // gets its own instance bound to this export.
            ViewModelBaseSPCDataExport baseViewModel = new ViewModelBaseSPCDataExport(this);

            ViewBaseSPCDataExport baseView = new ViewBaseSPCDataExport
            {
                DataContext = baseViewModel
            };

            return baseView;
        }

        /// <summary>Gets the schema.</summary>
        /// <returns>The schema.</returns>
        public XmlSchema GetSchema()
        {
            // No schema is supplied; the reading and writing code alone defines the XML layout.
            return null;
        }

        /// <summary>Reads a XML element.</summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="reader">      The reader.</param>
        /// <returns>True if the element was handled.</returns>
        protected virtual bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "EnableExport":
                    // bool.Parse accepts "True" or "False" in any case and throws on any other
                    // text, so a hand-edited file with a bad value stops the read.
                    this.EnableExport = bool.Parse(reader.ReadString());
                    return true;
                case "ExportMode":
                    // Enum.Parse throws if the stored name is not a member of ENExportModes, so
                    // renaming a member breaks older settings files.
                    this.ExportMode = (ENExportModes)Enum.Parse(typeof(ENExportModes), reader.ReadString());
                    return true;
                case "ExportDescription":
                    this.ExportDescription = reader.ReadString();
                    return true;
                default:
                    // Unknown elements go to the shared handler and false is returned, so a
                    // derived class can tell the element was not consumed.
                    XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType(), false, true);
                    return false;
            }
        }

        /// <summary>Writes an XML element.</summary>
        /// <param name="writer">The writer.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            // Invariant culture keeps the stored boolean text the same on every machine, so
            // bool.Parse can read it back.
            writer.WriteElementString("EnableExport", this.EnableExport.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("ExportMode", this.ExportMode.ToString());
            writer.WriteElementString("ExportDescription", this.ExportDescription);
        }

        /// <summary>Values that represent the export mode for export operations.</summary>
        private ENExportModes _exportMode = ENExportModes.OneMergedFile;

        /// <summary>True to enable the export.</summary>
        private bool _enableExport;

        /// <summary>A description of the export type.</summary>
        private string _exportDescription;
    }
}
