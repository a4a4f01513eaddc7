/*
 * Describes a step that stores the currently active region under a label, and gives each instance
 * an identity through a GUID. HandleImageProcessingCommand reports a fixed message and passes this
 * instance, with the processing data, to RememberRegionExecute. A WPF control bound to this
 * instance edits the label, and WriteXml and ReadXml store both the label and the GUID. Equality
 * and hashing use only the GUID, so two commands with different labels but the same GUID count as
 * equal.
 */
using System;
using System.Windows;
using System.Xml;
using System.Text;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;

namespace WELRORA.Halcon.VersionIndependent
{
    public class RememberNewCurrentRegionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand, IEquatable<RememberNewCurrentRegionImageProcessingCommand>
    {
        public string Label { get { return _label; } set { if (_label != value) { _label = value; OnPropertyChanged("Label"); } } }
        private string _label;
        /// <summary>
        /// The setter is private, so outside code cannot assign the GUID; within this class it is
        /// set only by ReadXml. Every new instance starts with a fresh value from Guid.NewGuid.
        /// </summary>
        public Guid GuID { get { return _guid; } private set { if (_guid != value) { _guid = value; OnPropertyChanged("GuID"); } } }
        private Guid _guid = Guid.NewGuid();

        public UIElement GetUserControl()
        {
            UserControlRememberCurrentRegion tmpUserControl = new UserControlRememberCurrentRegion();
            tmpUserControl.DataContext = this;
            return tmpUserControl;
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(this.ToString());
            HalconVersionIndependent.GetHalconExecuteImageProcessing().RememberRegionExecute(this, idprocessData);
        }

        public override string ToString()
        {
            StringBuilder tmpString = new StringBuilder();
            tmpString.Append("Remember currently active region");
            return tmpString.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            // Only Label is copied: the clone gets its own new GUID, so it is not Equal to the
            // original and hashes differently.
            return new RememberNewCurrentRegionImageProcessingCommand { Label = this.Label };
        }

        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (reader.Name)
                            {
                                case "Label":
                                    Label = reader.ReadString();
                                    break;
                                case "GuID":
                                    // Guid.Parse reads the text that WriteXml produces with
                                    // GuID.ToString(), and throws on text that is not a GUID.
                                    GuID = Guid.Parse(reader.ReadString());
                                    break;
                            }

                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            if (reader.Name == "RememberNewCurrentRegionImageProcessingCommand")
                            {
                                reader.ReadEndElement();
                                return;
                            }

                            break;
                        }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("GuID", GuID.ToString());
            writer.WriteEndElement();
        }

        public override int GetHashCode()
        {
            // Hashing on GuID alone matches Equals, which compares nothing else.
            return GuID.GetHashCode();
        }

        public bool Equals(RememberNewCurrentRegionImageProcessingCommand other)
        {
            if (this.GuID != other.GuID) return false;
            return true;
        }
    }
}
