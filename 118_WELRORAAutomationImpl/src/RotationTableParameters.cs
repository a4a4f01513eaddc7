/*
 * Parameters of a rotating table command holding one target angle in degrees. Its XML holds only
 * PositionInDegrees: the command type is not written or read, so it always comes from the
 * constructor.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using System.Xml.Schema;
using System.Windows;
using WELRORA.AutomationImpl;
using WELRORA.SigmaInterfaces;
using System.Globalization;

namespace WELRORA.AutomationImpl
{
    public class RotationTableParameters : BaseAutomationCommandParameters, IAutomationCommandParameters, IEquatable<RotationTableParameters>
    {
        #region Members

        private double _postionInDegrees;

        #endregion 

        #region Constructor

        public RotationTableParameters()
        {
            CommandType = ENAutomationCommandTypes.RotationTable;
        }

        #endregion

        #region Properties

        public double PositionInDegrees
        {
            get
            {
                return _postionInDegrees;
            }
            set
            {
                // Exact double comparison decides whether a change is raised.
                if (_postionInDegrees != value)
                {
                    _postionInDegrees = value;
                    OnPropertyChanged("PositionInDegrees");
                }
            }
        }

        #endregion 

        #region Methods BaseAutomationCommandParameters

        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // ReadElementString reads the text and moves the reader past the element's
                        // end tag; other elements are ignored.
                        if( reader.Name == "PositionInDegrees")
                            PositionInDegrees = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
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
            // Round-trip format with invariant culture, so double.Parse in ReadXml gets the same
            // value back; 90.5 is stored as 90.5 on any locale.
            writer.WriteElementString("PositionInDegrees", PositionInDegrees.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion

        #region Methods IAutomationCommandParameters

        public override string ToString()
        {
            // Invariant culture keeps the decimal point, so 90.5 shows as rotate to: 90.5°
            // regardless of locale.
            return string.Format(CultureInfo.InvariantCulture, "Control rotating table, rotate to: {0}°", PositionInDegrees);
        }

        #endregion

        #region Methods IEquatable

        public bool Equals(RotationTableParameters other)
        {
            // Equality rests only on the angle.
            if (this.PositionInDegrees != other.PositionInDegrees)
                return false;
            
            return true;
        }

        
        #endregion
    }
}
