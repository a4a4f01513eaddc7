/*
 * Models the configuration for one or two script files and reads and writes it as XML through
 * hand-written ReadXml and WriteXml methods. HalconScriptModel owns two HalconScriptConfigModel
 * instances, and each of those owns lists of FileParameter and FolderParameter entries. Reading
 * and writing both descend through that same nesting. Each ReadXml calls reader.Read in a loop and
 * sends every non-empty child element through a switch on its name. Names it does not know go to
 * XmlUtils.HandleUnhandledElement, and the call returns at the first end tag its own loop reaches.
 * The element names each WriteXml emits are the ones its matching ReadXml switches on.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.AutogradingSettings
{
    /// <summary>
    /// Settings for one script: names, output count, and file and folder parameters. Any element
    /// missing from the XML leaves the initial value in place, for example NrOfOutputs stays 2.
    /// </summary>
    public class HalconScriptConfigModel
    {
        public string ScriptName { get; set; } = "";

        public string ProcedureName { get; set; } = "";

        public bool TwoScripts { get; set; } = false;

        public int NrOfOutputs { get; set; } = 2;

        public List<FileParameter> FileParameters { get; set; } = new List<FileParameter>();

        public List<FolderParameter> FolderParameters { get; set; } = new List<FolderParameter>();

        public void ReadXml(XmlReader reader)
        {
            // Both lists are replaced first, so reading into an instance that already holds
            // parameters does not append to them.
            FileParameters = new List<FileParameter>();
            FolderParameters = new List<FolderParameter>();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Self-closing elements such as <ScriptName/> are skipped, so the property
                        // keeps its current value. An empty <FileParameter/> adds no entry at all.
                        if (!reader.IsEmptyElement)
                        {
                            String localName = reader.Name;
                            switch (localName)
                            {
                                case "ScriptName":
                                    this.ScriptName = reader.ReadString();
                                    break;
                                case "ProcedureName":
                                    this.ProcedureName = reader.ReadString();
                                    break;
                                case "TwoScripts":
                                    // bool.Parse accepts the "True"/"False" text that WriteXml
                                    // produces and throws FormatException on anything else.
                                    // int.Parse below likewise throws on text that is not an
                                    // integer.
                                    this.TwoScripts = bool.Parse(reader.ReadString());
                                    break;
                                case "NrOfOutputs":
                                    this.NrOfOutputs = int.Parse(reader.ReadString());
                                    break;
                                case "FileParameter":
                                    FileParameter tmpFileParameter = new FileParameter();
                                    // FileParameter.ReadXml consumes the children of this element
                                    // and returns at its end tag, so this loop continues with the
                                    // next sibling.
                                    tmpFileParameter.ReadXml(reader);
                                    FileParameters.Add(tmpFileParameter);
                                    break;
                                case "FolderParameter":
                                    FolderParameter tmpFolderParameter = new FolderParameter();
                                    tmpFolderParameter.ReadXml(reader);
                                    FolderParameters.Add(tmpFolderParameter);
                                    break;

                                default:
                                    XmlUtils.HandleUnhandledElement(reader, localName, this.GetType(), false, true);
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The first end tag reached by this loop ends the read and hands control
                        // back to the caller's loop.
                        return;
                }
            }
        }

        /// <summary>
        /// Writes only the child elements, with no wrapper of its own. HalconScriptModel.WriteXml
        /// puts the HalconScriptConfigModel or HalconScriptConfigModelTwo element around them.
        /// Scalar fields come first, then all file parameters, then all folder parameters.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // ScriptName and ProcedureName must not be null here because ToString is called on
            // them; the initialisers start them as empty strings.
            writer.WriteElementString("ScriptName", this.ScriptName.ToString());
            writer.WriteElementString("ProcedureName", this.ProcedureName.ToString());
            writer.WriteElementString("TwoScripts", this.TwoScripts.ToString());
            writer.WriteElementString("NrOfOutputs", this.NrOfOutputs.ToString());

            foreach (FileParameter fileParameter in this.FileParameters)
            {
                fileParameter.WriteXml(writer);
            }

            foreach (FolderParameter folderParameter in this.FolderParameters)
            {
                folderParameter.WriteXml(writer);
            }
        }
    }

    /// <summary>
    /// One named file setting with a description and a file filter. Only Value raises a change
    /// notification when set.
    /// </summary>
    public class FileParameter : SimpleINotifyPropertyChangedImplementation
    {
        public string Key { get; set; } = "";

        private string _value = "";
        public string Value
        {
            get { return _value; }
            set
            {
                if (value != _value)
                {
                    _value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }


        public string Description { get; set; } = "";

        public string FileFilter { get; set; } = "";

        /// <summary>
        /// Same loop shape as the config reader. It is entered with the reader on a FileParameter
        /// start element and returns at that element's end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            String localName = reader.Name;
                            switch (localName)
                            {
                                case "Key":
                                    this.Key = reader.ReadString();
                                    break;
                                case "Value":
                                    this.Value = reader.ReadString();
                                    break;
                                case "Description":
                                    this.Description = reader.ReadString();
                                    break;
                                case "FileFilter":
                                    this.FileFilter = reader.ReadString();
                                    break;
                                default:
                                    XmlUtils.HandleUnhandledElement(reader, localName, this.GetType(), false, true);
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Unlike the config model, this writes its own wrapper element, which is the
            // FileParameter name the parent reader's switch looks for.
            writer.WriteStartElement("FileParameter");
            writer.WriteElementString("Key", Key.ToString());
            writer.WriteElementString("Value", Value.ToString());
            writer.WriteElementString("Description", Description.ToString());
            writer.WriteElementString("FileFilter", FileFilter.ToString());
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Folder counterpart of FileParameter: IsProceduresPath takes the place of FileFilter and
    /// starts as false, because it has no initialiser.
    /// </summary>
    public class FolderParameter : SimpleINotifyPropertyChangedImplementation
    {
        public string Key { get; set; } = "";

        private string _value = "";
        public string Value
        {
            get { return _value; }
            set
            {
                if (value != _value)
                {
                    _value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        public string Description { get; set; } = "";

        public bool IsProceduresPath { get; set; }

        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            String localName = reader.Name;
                            switch (localName)
                            {
                                case "Key":
                                    this.Key = reader.ReadString();
                                    break;
                                case "Value":
                                    this.Value = reader.ReadString();
                                    break;
                                case "Description":
                                    this.Description = reader.ReadString();
                                    break;
                                case "IsProceduresPath":
                                    // Written as "True"/"False" by WriteXml; any other text makes
                                    // bool.Parse throw.
                                    this.IsProceduresPath = bool.Parse(reader.ReadString());
                                    break;
                                default:
                                    XmlUtils.HandleUnhandledElement(reader, localName, this.GetType(), false, true);
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("FolderParameter");
            writer.WriteElementString("Key", Key.ToString());
            writer.WriteElementString("Value", Value.ToString());
            writer.WriteElementString("Description", Description.ToString());
            // ToString on the bool gives the "True"/"False" form that ReadXml parses back.
            writer.WriteElementString("IsProceduresPath", IsProceduresPath.ToString());
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Bindable pair of script file names, each with its own config model.
    /// </summary>
    public class HalconScriptModel : SimpleINotifyPropertyChangedImplementation
    {
        public HalconScriptConfigModel HalconScriptConfigModel { get; set; }
        public HalconScriptConfigModel HalconScriptConfigModelTwo { get; set; }

        private String _halconScriptFile;
        private String _halconScriptFileTwo;
        public String HalconScriptFile
        {
            get { return _halconScriptFile; }
            set
            {
                if (_halconScriptFile != value)
                {
                    _halconScriptFile = value;
                    this.OnPropertyChanged("HalconScriptFile");
                }
            }
        }
        public String HalconScriptFileTwo
        {
            get { return _halconScriptFileTwo; }
            set
            {
                if (_halconScriptFileTwo != value)
                {
                    _halconScriptFileTwo = value;
                    this.OnPropertyChanged("HalconScriptFileTwo");
                }
            }
        }

        /// <summary>
        /// Both configs exist from construction, so they are non-null even when the XML lacks their
        /// elements.
        /// </summary>
        public HalconScriptModel()
        {
            HalconScriptConfigModel = new HalconScriptConfigModel();
            HalconScriptConfigModelTwo = new HalconScriptConfigModel();
        }

        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            String localName = reader.Name;
                            switch (localName)
                            {
                                case "HalconScriptFile":
                                    this.HalconScriptFile = reader.ReadString();
                                    break;
                                case "HalconScriptFileTwo":
                                    this.HalconScriptFileTwo = reader.ReadString();
                                    break;
                                case "HalconScriptConfigModel":
                                    // A fresh instance is read and then assigned, replacing the
                                    // one created by the constructor.
                                    HalconScriptConfigModel firstHalconScriptConfigModel = new HalconScriptConfigModel();
                                    firstHalconScriptConfigModel.ReadXml(reader);
                                    HalconScriptConfigModel = firstHalconScriptConfigModel;
                                    break;
                                case "HalconScriptConfigModelTwo":
                                    HalconScriptConfigModel secondHalconScriptConfigModel = new HalconScriptConfigModel();
                                    secondHalconScriptConfigModel.ReadXml(reader);
                                    HalconScriptConfigModelTwo = secondHalconScriptConfigModel;
                                    break;
                                default:
                                    XmlUtils.HandleUnhandledElement(reader, localName, this.GetType(), false, true);
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Nothing is written while HalconScriptFile is null. The second file and its config are
        /// written only inside that branch, so a second file with no first one is not saved. Each
        /// config model's children are wrapped here in the element name that ReadXml switches on.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (HalconScriptFile != null)
            {
                writer.WriteElementString("HalconScriptFile", this.HalconScriptFile.ToString());
                writer.WriteStartElement("HalconScriptConfigModel");
                this.HalconScriptConfigModel.WriteXml(writer);
                writer.WriteEndElement();
                if (HalconScriptFileTwo != null)
                {
                    writer.WriteElementString("HalconScriptFileTwo", this.HalconScriptFileTwo.ToString());
                    writer.WriteStartElement("HalconScriptConfigModelTwo");
                    this.HalconScriptConfigModelTwo.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }
    }
}
