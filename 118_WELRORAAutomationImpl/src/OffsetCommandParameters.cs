/*
 * Parameters of an offset automation command: an offset position and a flag for showing a dialog.
 * The offset starts as a new Position, and its setter stores any value, null included, without
 * change notification; RunDialog notifies only on a real change. WriteXml writes the command type,
 * the offset when present and the flag under an element named after the runtime class. ReadXml
 * reads them back until the root end tag.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Command parameters for performing an offset.
    /// </summary>
    internal class OffsetCommandParameters : BaseAutomationCommandParameters, IOffsetCommandParameters, IEquatable<OffsetCommandParameters> 
    {
        #region Members

        private Position _offset = new Position();
        private bool _runDialog = false;

        #endregion 

        #region Constructors

        public OffsetCommandParameters()
        {
            CommandType = ENAutomationCommandTypes.Offset;
        }

        #endregion 

        #region Properties

        /// <summary>
        /// Execute the offset
        /// </summary>
        public Position Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        /// <summary>
        /// Display a dialog box with the offset value
        /// </summary>
        public bool RunDialog
        {
            get
            {
                return _runDialog;
            }

            set
            {
                if (_runDialog != value)
                {
                    _runDialog = value;
                    OnPropertyChanged("RunDialog");
                }
            }
        }
        #endregion 

        #region Methods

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
                                // Enum.Parse needs the exact member name text, as written by
                                // CommandType.ToString in WriteXml; any other text throws.
                                CommandType = (ENAutomationCommandTypes)Enum.Parse(typeof(ENAutomationCommandTypes), reader.ReadString());
                                break;
                            case "Offset":
                                // Each Offset element gets a new Position that reads itself from
                                // the reader, replacing the previous offset.
                                Offset = new Position();
                                Offset.ReadXml(reader);
                                break;
                            case "RunDialog":
                                RunDialog = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == GenericRootElementName)
                            return;
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);

            writer.WriteElementString("CommandType", CommandType.ToString());

            // A null offset writes no Offset element, so reading that XML into a fresh instance
            // leaves the default new Position rather than null.
            if (Offset != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "Offset", Offset); 

            // Written as True or False, which bool.Parse reads back.
            writer.WriteElementString("RunDialog", RunDialog.ToString());
            writer.WriteEndElement();
        }

        #endregion

        #region Methods IAutomationCommandParameters

        public override string ToString()
        {
            // The offset and the flag go on separate lines; a null offset prints as empty text.
            return string.Format("Offset {0}," + Environment.NewLine + "run dialog: {1}", Offset, RunDialog);
        }

        #endregion

        #region Methods IEquatable

        public bool Equals(OffsetCommandParameters other)
        {
            if (this.RunDialog != other.RunDialog)
                return false;

            // Offsets count as equal when both are null, or when this offset is set and
            // Position.Equals returns true; CommandType is not compared.
            if (this.Offset == null && other.Offset != null)
                return false;
            if (this.Offset != null && this.Offset.Equals(other.Offset) == false)
                return false;

            return true;
        }

        #endregion
   }
}
