namespace WELRORA.SPCTokenExportFormatter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using WELRORA.SigmaInterfaces;
    using WELRORA.SPCTokenExportFormatter.UserControls;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>An token formatter used for SPC export.</summary>
    /// <seealso cref="WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation"/>
    /// <seealso cref="WELRORA.SPCTokenExportFormatter.ISPCChoices"/>
    /// <seealso cref="WELRORA.SPCTokenExportFormatter.ISPCDataDictionary"/>
    /// <seealso cref="WELRORA.SigmaInterfaces.IEnvironmentForExpressionEvaluators"/>
    /// <seealso cref="System.Xml.Serialization.IXmlSerializable"/>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:File may only contain a single type.", Justification = "Reviewed. Suppression is OK here.")]
    public class SPCTokenFormatter : SimpleINotifyPropertyChangedImplementation, ISPCChoices, ISPCDataDictionary, IEnvironmentForExpressionEvaluators, IXmlSerializable
    {
        /// <summary>True if predefined tokens set.</summary>
        private static bool predefinedTokensSet;

        /// <summary>The enable data export.</summary>
        private bool _enableDataExport = true;

        /// <summary>True to enable, false to disable the file name.</summary>
        private bool _enableFileName;

        /// <summary>True to enable the header.</summary>
        private bool _enableHeader;

        /// <summary>True to enable the data definition.</summary>
        private bool _enableDataDefinition;

        /// <summary>True to enable the footer.</summary>
        private bool _enableFooter;

        /// <summary>True to export the header in a column.</summary>
        private bool _headerInColumn;

        /// <summary>Initializes a new instance of the <see cref="SPCTokenFormatter"/> class.</summary>
        public SPCTokenFormatter()
        {
            this.FileName = new BindingList<ISPCToken>();
            this.Header = new BindingList<ISPCToken>();
            this.DataDefinition = new BindingList<ISPCToken>();
            this.DataExport = new BindingList<ISPCToken>();
            this.Footer = new BindingList<ISPCToken>();

            // Escape sequences such as "\\t" and "\\r\\n" are stored as literal backslash text and
            // are turned into real control characters only when the export text is built.
            this.PredefinedSeparators = new List<Separator>
            {
                new Separator { Name = "Comma", SeparatorText = "," },
                new Separator { Name = "Semicolon", SeparatorText = ";" },
                new Separator { Name = "Point", SeparatorText = "." },
                new Separator { Name = "Tab", SeparatorText = "\\t" },
                new Separator { Name = "Space", SeparatorText = " " },
                new Separator { Name = "CR,LF", SeparatorText = "\\r\\n" },
                new Separator { Name = "CR", SeparatorText = "\\r" },
                new Separator { Name = "LF", SeparatorText = "\\n" },
                new Separator { Name = "\\", SeparatorText = "\\" },
                new Separator { Name = "<", SeparatorText = "<" },
                new Separator { Name = ">", SeparatorText = ">" },
                new Separator { Name = "<\\", SeparatorText = "<\\" }
            };

            this.CustomizedSeparators = new BindingList<Separator>();
        }

        /// <summary>Gets or sets the evaluator.</summary>
        /// <value>The evaluator.</value>
        public static IEvaluator Evaluator { get; set; }

        /// <summary>Gets or sets a value indicating whether to enable file name.</summary>
        /// <value>True to enable file name.</value>
        public bool EnableFileName
        {
            get
            {
                return this._enableFileName;
            }

            set
            {
                if (this._enableFileName != value)
                {
                    this._enableFileName = value;
                    this.OnPropertyChanged("EnableFileName");
                }
            }
        }

        /// <summary>Gets or sets the name of the file.</summary>
        /// <value>The name of the file.</value>
        public BindingList<ISPCToken> FileName { get; set; }

        /// <summary>Gets or sets a value indicating whether to enable the header.</summary>
        /// <value>True to enable the header.</value>
        public bool EnableHeader
        {
            get
            {
                return this._enableHeader;
            }

            set
            {
                if (this._enableHeader != value)
                {
                    this._enableHeader = value;
                    this.OnPropertyChanged("EnableHeader");
                }
            }
        }

        /// <summary>Gets or sets the header.</summary>
        /// <value>The header.</value>
        public BindingList<ISPCToken> Header { get; set; }

        /// <summary>Gets or sets a value indicating whether to enable the data definition.</summary>
        /// <value>True to enable the data definition.</value>
        public bool EnableDataDefinition
        {
            get
            {
                return this._enableDataDefinition;
            }

            set
            {
                if (this._enableDataDefinition != value)
                {
                    this._enableDataDefinition = value;
                    this.OnPropertyChanged("EnableDataDefinition");
                }
            }
        }

        /// <summary>Gets or sets the data definition.</summary>
        /// <value>The data definition.</value>
        public BindingList<ISPCToken> DataDefinition { get; set; }

        /// <summary>Gets or sets a value indicating whether to enable the footer.</summary>
        /// <value>True if enable footer, false if not.</value>
        public bool EnableFooter
        {
            get
            {
                return this._enableFooter;
            }

            set
            {
                if (this._enableFooter != value)
                {
                    this._enableFooter = value;
                    this.OnPropertyChanged("EnableFooter");
                }
            }
        }

        /// <summary>Gets or sets the footer.</summary>
        /// <value>The footer.</value>
        public BindingList<ISPCToken> Footer { get; set; }

        /// <summary>Gets or sets a value indicating whether to enable the data export.</summary>
        /// <value>True if enable data export, false if not.</value>
        public bool EnableDataExport
        {
            get
            {
                return this._enableDataExport;
            }

            set
            {
                if (this._enableDataExport != value)
                {
                    this._enableDataExport = value;
                    this.OnPropertyChanged("EnableDataExport");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether the header in column.</summary>
        /// <value>True if header in column, false if not.</value>
        public bool HeaderInColumn
        {
            get
            {
                return this._headerInColumn;
            }

            set
            {
                if (this._headerInColumn != value)
                {
                    this._headerInColumn = value;
                    this.OnPropertyChanged("HeaderInColumn");
                }
            }
        }

        /// <summary>Gets or sets data export.</summary>
        /// <value>Data export.</value>
        public BindingList<ISPCToken> DataExport { get; set; }

        /// <summary>Gets or sets the customized separators.</summary>
        /// <value>The customized separators.</value>
        public BindingList<Separator> CustomizedSeparators { get; set; }

        /// <summary>Gets the predefined separators.</summary>
        /// <value>The predefined separators.</value>
        public List<Separator> PredefinedSeparators { get; private set; }

        /// <summary>Gets the predefined tokens.</summary>
        /// <value>The predefined tokens.</value>
        public static List<Token> PredefinedTokens { get; private set; }

        /// <summary>Gets or sets the data dictionary.</summary>
        /// <value>The data dictionary.</value>
        public IDictionary<string, object> Data { get; set; }

        /// <summary>Gets or sets a collection of data dictionaries.</summary>
        /// <value>The data collection.</value>
        public IList<Dictionary<string, object>> DataCollection { get; set; }

        /// <summary>Prepare the tokens.</summary>
        /// <param name="datadictionary">The data dictionary.</param>
        public static void PrepareTokens(IDictionary<string, object> datadictionary)
        {
            // The token table is built once per process from the first non-null dictionary; later
            // calls with other keys change nothing.
            if ((datadictionary == null) || predefinedTokensSet)
            {
                return;
            }

            PredefinedTokens = new List<Token>();

            foreach (string item in datadictionary.Keys)
            {
                // The group is the key text before the first underscore, for example "Field" for
                // "Field_WaferId"; a key with no underscore is its own group, and a key made only
                // of underscores makes First throw.
                string group = item.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries).First();
                PredefinedTokens.Add(new Token
                {
                    Name = item,
                    Group = group,
                    Variable = item,
                    ExportValueTextNotNull = "{0}"
                });
            }

            predefinedTokensSet = true;
        }

        /// <summary>Gets the command window.</summary>
        /// <param name="choices">The choices.</param>
        /// <param name="element">The element.</param>
        /// <returns>The command window.</returns>
        public static Window GetCommandWindow(ISPCChoices choices, UIElement element)
        {
            UserControlTokenChoices uc = new UserControlTokenChoices(choices);

            return Utils.GetSimpleWindowClose("Separators", uc, Window.GetWindow(element), true);
        }

        /// <summary>Property byte array to string getter.</summary>
        /// <param name="curproparray">Array of curproparraies.</param>
        /// <returns>A string.</returns>
        public static string PropertyByteArrayToStringGetter(byte[] curproparray)
        {
            return curproparray == null ? null : Utils.ByteArrayToString(curproparray);
        }

        /// <summary>Property string to byte array setter.</summary>
        /// <param name="newpropstring"> The newpropstring.</param>
        /// <param name="curproparray">Array of curproparraies.</param>
        /// <param name="newproparray">Array of newproparraies.</param>
        /// <returns>True if it succeeds, false if it fails.</returns>
        public static bool PropertyStringToByteArraySetter(string newpropstring, byte[] curproparray, out byte[] newproparray)
        {
            // The out value starts as the current array, so a false result always hands back the
            // unchanged bytes.
            newproparray = curproparray;

            if ((newpropstring == null) && (curproparray == null))
            {
                // no change
                return false;
            }

            if (curproparray == null)
            {
                newproparray = Utils.StringToByteArray(newpropstring);
                return true;
            }

            if (Utils.ByteArrayToString(curproparray) != newpropstring)
            {
                newproparray = Utils.StringToByteArray(newpropstring);
                return true;
            }

            return false;
        }

        /// <summary>Delateralize string.</summary>
        /// <param name="buildstring">The buildstring.</param>
        /// <returns>A string.</returns>
        private string DeLiteralizeString(StringBuilder buildstring)
        {
            string result;

            // Longer sequences are swapped first, so "\\r\\n" becomes one CR LF pair and is not
            // split into "\\r" and "\\n".
            result = buildstring.Replace("\\r\\n", "\r\n").Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t").ToString();

            // The control characters are put in directly, so braces in token or separator text
            // are kept as they are.
            return result;
        }

        /// <summary>Gets the export file name.</summary>
        /// <param name="exportFilename">The export filename.</param>
        /// <remarks>Current File Name.</remarks>
        public void GetExportFileName(out string exportFilename)
        {
            // If no current record is set, the first record of the collection is used, so tokens
            // that read Data can fill the file name.
            if ((this.Data == null) && (this.DataCollection != null) && (this.DataCollection.Count > 0))
            {
                this.Data = this.DataCollection[0];
            }

            exportFilename = string.Empty;
            if (this.EnableFileName && (this.FileName != null))
            {
                StringBuilder tcurrentFilename = new StringBuilder();
                foreach (ISPCToken item in this.FileName)
                {
                   tcurrentFilename.Append(item.Export);
                }

                if (tcurrentFilename != null)
                {
                    exportFilename = this.DeLiteralizeString(tcurrentFilename);
                }
            }
        }

        /// <summary>Gets the export header.</summary>
        /// <param name="exportHeader">The header string.</param>
        public void GetExportHeader(out string exportHeader)
        {
            exportHeader = string.Empty;

            if (this.EnableHeader && (this.Header != null))
            {
                StringBuilder theader = new StringBuilder();
                foreach (ISPCToken item in this.Header)
                {
                   theader.Append(item.Export);
                }

                if (theader != null)
                {
                    exportHeader = this.DeLiteralizeString(theader);
                }
            }
        }

        /// <summary>Gets the export data.</summary>
        /// <param name="exportDatadefinition">The export datadefinition.</param>
        public void GetDataDefinition(out string exportDatadefinition)
        {
            exportDatadefinition = string.Empty;

            if (this.EnableDataDefinition && (this.DataDefinition != null))
            {
                StringBuilder theader = new StringBuilder();
                foreach (ISPCToken item in this.DataDefinition)
                {
                   theader.Append(item.Export);
                }

                if (theader != null)
                {
                    exportDatadefinition = this.DeLiteralizeString(theader);
                }
            }
        }

        /// <summary>Gets the export data.</summary>
        /// <param name="exportData">The export data.</param>
        public void GetDataExport(out string exportData)
        {
            exportData = string.Empty;

            if (this.EnableDataExport && (this.DataExport != null))
            {
                StringBuilder theader = new StringBuilder();
                foreach (ISPCToken item in this.DataExport)
                {
                   theader.Append(item.Export);
                }

                if (theader != null)
                {
                    exportData = this.DeLiteralizeString(theader);
                }
            }
        }

        /// <summary>Gets the export footer SPC.</summary>
        /// <param name="exportFooter">The export footer.</param>
        public void GetFooterExport(out string exportFooter)
        {
            // Unlike the other parts, a disabled footer yields null, not an empty string; both
            // print as nothing in the final concatenation.
            exportFooter = null;

            if (this.EnableFooter && (this.Footer != null))
            {
                StringBuilder footer = new StringBuilder();
                foreach (ISPCToken item in this.Footer)
                {
                    footer.Append(item.Export);
                }

                exportFooter = this.DeLiteralizeString(footer);
            }
        }

        /// <summary>Performs the export operation and provide a result.</summary>
        /// <param name="exportContent">The exported content.</param>
        [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1009:ClosingParenthesisMustBeSpacedCorrectly", Justification = "Reviewed. Suppression is OK here.")]
        public void PerformExport(out string exportContent)
        {
            exportContent = null;

            if (this.DataCollection == null)
            {
                return;
            }

            int line = 0;
            int max = this.DataCollection.Count;

            StringBuilder dd = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            StringBuilder header = new StringBuilder();

            string exportheader = null;
            string exportfooter = null;

            foreach (Dictionary<string, object> dictionary in this.DataCollection)
            {
                line++;
                this.Data = dictionary;

                string datadefinition;
                this.GetDataDefinition(out datadefinition);

                string s;
                this.GetDataExport(out s);

                dd.Append(datadefinition);
                sb.Append(s);

                // The header is taken only from the first record, because Data points to that
                // record at this moment.
                if (line == 1)
                {
                    // Creates header only with first dictionary
                    this.GetExportHeader(out exportheader);
                }

                // The header is appended and the footer built only on the last record, so the
                // footer sees the last record's values.
                if (line == max)
                {
                    // Appends the header and creates the footer only with last dictionary
                    header.Append(exportheader);
                    this.GetFooterExport(out exportfooter);
                }
            }

            // header is never null here, so HeaderInColumn alone picks this branch.
            if (this.HeaderInColumn && (header != null))
            {
                StringBuilder tsb = new StringBuilder();
                string[] s3 = new string[] { string.Format("{0}{1}", "\r", "\n") };

                // Header and data lines are split on CR LF and empty lines are dropped, so header
                // line n is joined to data line n, for example header "A\r\nB" and data
                // "1\r\n2\r\n3" give "A1", "B2" and "3".
                string[] header1 = header.ToString().Split(s3, StringSplitOptions.RemoveEmptyEntries);
                string[] header2 = sb.ToString().Split(s3, StringSplitOptions.RemoveEmptyEntries);

                if ((header1 != null) && (header2 != null))
                {
                    // Vertical concat of the header and the exported strings.
                    int max1 = header1.Length;
                    int max2 = header2.Length;
                    int max3 = (max1 < max2) ? max2 : max1;

                    for (int count = 0; count < max3; count++)
                    {
                        string para1 = null;
                        string para2 = null;

                        if (count < max1)
                        {
                            para2 = header1[count];
                        }

                        if (count < max2)
                        {
                            para1 = header2[count];
                        }

                        tsb.AppendLine(string.Format("{0}{1}", para2, para1));
                    }

                    // In column mode the data definition and the footer are not part of the
                    // output.
                    exportContent = tsb.ToString();
                    return;
                }
            }
            else
            {
                // The parts are joined in the order header, all data definitions, all data lines
                // and footer, with no separator added between them.
                exportContent = string.Format("{0}{1}{2}{3}", header, dd, sb, exportfooter);
            }
        }

        /// <summary>Builds the SPC user control.</summary>
        /// <param name="disableFileName">True to disable, false to enable the file name.</param>
        /// <returns>The new user control.</returns>
        public UIElement GetUserControlSpcFormatterProperties(bool disableFileName)
        {
            UserControlSPCTokenExport uc = new UserControlSPCTokenExport(this, disableFileName);
            return uc;
        }

        /// <summary>Save SPC token exporter.</summary>
        /// <param name="pathFileName">Full pathname of the file.</param>
        public void SaveSPCTokenExport(string pathFileName)
        {
            Utils.ReportProgress(string.Format("Save SPC Export {0}.", pathFileName));

            // The using block closes the writer so the XML file is flushed and complete before
            // this method returns.
            using (XmlWriter writer = XmlWriter.Create(pathFileName, Utils.MyXmlWriterSettings))
            {
                this.WriteXml(writer);
            }
        }

        /// <summary>Load SPC token exporter.</summary>
        /// <param name="pathFileName">      Full pathname of the file.</param>
        /// <param name="importFileName">    True to import file name.</param>
        /// <param name="checkPredefinedTokens">If true, then remove tokens that are not in predefined tokens. Default is true.</param>
        public void LoadSPCTokenExport(string pathFileName, bool importFileName, bool checkPredefinedTokens = true)
        {
            // A missing file is ignored and the current settings stay as they are.
            if (File.Exists(pathFileName))
            {
                Utils.ReportProgress(string.Format("Load SPC Export file name {0}.", pathFileName));

                using (XmlReader reader = XmlReader.Create(pathFileName))
                {
                    this.ReadXml(reader, importFileName, checkPredefinedTokens);
                }
            }
        }

        /// <summary>Gets the schema.</summary>
        /// <returns>The schema.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>Generates the object from its XML representation.</summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the
        ///  object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            // The IXmlSerializable path always imports the file name and keeps every token,
            // whatever tokens are predefined.
            this.ReadXml(reader, true);
        }

        /// <summary>Generates the object from its XML representation.</summary>
        /// <param name="reader">    The <see cref="T:System.Xml.XmlReader"/> stream from which the
        ///  object is deserialized.</param>
        /// <param name="importFileName">    True to import file name.</param>
        /// <param name="checkPredefinedTokens">If true, then remove tokens that are not in predefined tokens. Default is false.</param>
        public void ReadXml(XmlReader reader, bool importFileName, bool checkPredefinedTokens = false)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case "EnableFileName":
                                // The value is always read, even when it is not applied, so the
                                // reader moves past the element either way.
                                bool tenable = bool.Parse(reader.ReadString());
                                if (importFileName)
                                {
                                    this.EnableFileName = tenable;
                                }
                                else
                                {
                                    this.EnableFileName = false;
                                }

                                break;
                            case "FileName":
                                // The list is read in every case so the reader moves past it;
                                // without importFileName it is dropped and FileName becomes null.
                                BindingList<ISPCToken> tbindlistfile = SPCTokenList.ReadTokenListFromXML(reader, "FileName", PredefinedTokens, this, checkPredefinedTokens);
                                if (importFileName)
                                {
                                    this.FileName = tbindlistfile;
                                }
                                else
                                {
                                    this.FileName = null;
                                }

                                break;
                            case "EnableHeader":
                                this.EnableHeader = bool.Parse(reader.ReadString());
                                break;
                            case "Header":
                                // With checkPredefinedTokens the token lists are checked against
                                // PredefinedTokens, which must have been set by PrepareTokens
                                // first.
                                this.Header = SPCTokenList.ReadTokenListFromXML(reader, "Header", PredefinedTokens, this, checkPredefinedTokens);
                                break;
                            case "HeaderInColumn":
                                this.HeaderInColumn = bool.Parse(reader.ReadString());
                                break;
                            case "EnableFooter":
                                this.EnableFooter = bool.Parse(reader.ReadString());
                                break;
                            case "Footer":
                                this.Footer = SPCTokenList.ReadTokenListFromXML(reader, "Footer", PredefinedTokens, this, checkPredefinedTokens);
                                break;
                            case "EnableDataDefinition":
                                this.EnableDataDefinition = bool.Parse(reader.ReadString());
                                break;
                            case "DataDefinition":
                                this.DataDefinition = SPCTokenList.ReadTokenListFromXML(reader, "DataDefinition", PredefinedTokens, this, checkPredefinedTokens);
                                break;
                            case "EnableDataExport":
                                this.EnableDataExport = bool.Parse(reader.ReadString());
                                break;
                            case "DataExport":
                                this.DataExport = SPCTokenList.ReadTokenListFromXML(reader, "DataExport", PredefinedTokens, this, checkPredefinedTokens);
                                break;
                            case "CustomizedSeparators":
                                this.CustomizedSeparators = SeperatorList.ReadSeparatorListFromXML(reader, "CustomizedSeparators");
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "SPCTokenFormatter")
                        {
                            // The closing SPCTokenFormatter tag is consumed so the caller goes on
                            // at the next sibling, as BaseSPCDataExport expects.
                            reader.ReadEndElement();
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
            writer.WriteStartElement(this.GetType().Name);

            writer.WriteElementString("EnableFileName", this.EnableFileName.ToString(CultureInfo.InvariantCulture));

            // An empty list writes no element, and on reading the list made by the constructor is
            // kept, which is also empty.
            if (this.FileName != null && this.FileName.Count > 0)
            {
                writer.WriteStartElement("FileName");
                SPCTokenList.WriteTokenListToXML(this.FileName, writer);
                writer.WriteEndElement();
            } // Else do not write ListName

            writer.WriteElementString("EnableHeader", this.EnableHeader.ToString(CultureInfo.InvariantCulture));
            if (this.Header != null && this.Header.Count > 0)
            {
                writer.WriteStartElement("Header");
                SPCTokenList.WriteTokenListToXML(this.Header, writer);
                writer.WriteEndElement();
            }

            // HeaderInColumn has no list of its own and is always written.
            writer.WriteElementString("HeaderInColumn", this.HeaderInColumn.ToString(CultureInfo.InvariantCulture));

            writer.WriteElementString("EnableFooter", this.EnableFooter.ToString(CultureInfo.InvariantCulture));
            if (this.Footer != null && this.Footer.Count > 0)
            {
                writer.WriteStartElement("Footer");
                SPCTokenList.WriteTokenListToXML(this.Footer, writer);
                writer.WriteEndElement();
            }

            writer.WriteElementString("EnableDataDefinition", this.EnableDataDefinition.ToString(CultureInfo.InvariantCulture));
            if (this.DataDefinition != null && this.DataDefinition.Count > 0)
            {
                writer.WriteStartElement("DataDefinition");
                SPCTokenList.WriteTokenListToXML(this.DataDefinition, writer);
                writer.WriteEndElement();
            }

            writer.WriteElementString("EnableDataExport", this.EnableDataExport.ToString(CultureInfo.InvariantCulture));
            if (this.DataExport != null && this.DataExport.Count > 0)
            {
                writer.WriteStartElement("DataExport");
                SPCTokenList.WriteTokenListToXML(this.DataExport, writer);
                writer.WriteEndElement();
            }

            if (this.CustomizedSeparators != null && this.CustomizedSeparators.Count > 0)
            {
                writer.WriteStartElement("CustomizedSeparators");
                SeperatorList.WriteSeparatorListToXML(this.CustomizedSeparators, writer);
                writer.WriteEndElement();
            }

            // This closes the element named after the runtime type, which must stay
            // "SPCTokenFormatter" for the reader's end check.
            writer.WriteEndElement();
        }
    }
}
