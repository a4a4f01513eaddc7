/*
 * Holds the parameters of a camera-settings automation command: which stage position's camera to
 * use and an optional exposure byte array. WriteXml writes a wrapper element named after the
 * runtime class. Inside it go CommandType, CameraPosition and, when set, CameraExposure as Base64
 * text. ReadXml looks for those element names in any order and assigns the properties through
 * their setters, so change notifications fire while loading.
 */
using System;
using System.Xml;
using WELRORA.SigmaInterfaces;

namespace WELRORA.AutomationImpl
{
    public class CameraParameters : BaseAutomationCommandParameters, ICameraParameters, IEquatable<CameraParameters>
    {
        /// <summary>
        /// Defaults to LEFT, which stays in place if the XML has no CameraPosition element.
        /// </summary>
        private StagePosition _CameraPosition = StagePosition.LEFT;
        public StagePosition CameraPosition
        {
            get { return _CameraPosition; }
            set
            {
                if (_CameraPosition != value)
                {
                    _CameraPosition = value;
                    OnPropertyChanged("CameraPosition");
                }
            }
        }

        private byte[] _cameraExposure = null;

        public byte[] CameraExposure
        {
            get
            {
                return _cameraExposure;
            }
            set
            {
                // The array reference is stored as given. The notification fires on every
                // assignment, even when the same array or null is assigned again.
                _cameraExposure = value;

                OnPropertyChanged("CameraExposure");

            }
        }

        public CameraParameters()
            : base()
        {
            CommandType = ENAutomationCommandTypes.CameraSettings;
        }

        #region serializable

        /// <summary>
        /// Reads node by node until an end element named GenericRootElementName or the end of
        /// input; unknown elements are ignored.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "CommandType":
                                CommandType = ParseCommandTypes(reader.ReadString());
                                break;
                            case "CameraPosition":
                                // Enum.Parse throws on a name that is not a StagePosition member,
                                // which aborts the whole read.
                                CameraPosition = (StagePosition)Enum.Parse(typeof(StagePosition), reader.ReadString());
                                break;
                            case "CameraExposureParameters":
                                // The element's text is consumed and discarded; it sets no
                                // property.
                                reader.ReadString();
                                break;
                            case "CameraExposure":
                                // A string that is not valid Base64 makes Convert.FromBase64String
                                // throw FormatException.
                                CameraExposure = Convert.FromBase64String(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // an endelement , will be the out, if the end of this
                        if (reader.Name == GenericRootElementName)
                        {
                            return;
                        }
                        break;
                }

            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // write class identifier so that the derived class will be created ,when deserializing
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("CommandType", CommandType.ToString());
            writer.WriteElementString("CameraPosition", CameraPosition.ToString());
            // Omitted when no exposure is set, so reading the XML back leaves CameraExposure at
            // null.
            if (CameraExposure != null)
            {
                writer.WriteElementString("CameraExposure", Convert.ToBase64String(CameraExposure));
            }

            writer.WriteEndElement(); // Closes the current writer
        }
        #endregion

        /// <summary>
        /// Only the position is included, followed by a line break.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Cameraposition: {0}" + Environment.NewLine
                , CameraPosition);
        }


        /// <summary>
        /// Only CameraPosition is compared; two instances with different CameraExposure arrays
        /// still count as equal.
        /// </summary>
        public bool Equals(CameraParameters other)
        {
            if (CameraPosition != other.CameraPosition)
            {
                return false;
            }
            return true;
        }
    }
}
