/*
 * Parameters of a lower limit automation command: either the current position or a fixed Z
 * position. Property setters notify only on a real change. WriteXml writes the command type, the Z
 * position and the flag as child elements under an element named after the runtime class. ReadXml
 * reads them back in any order until the root end tag, so one instance round-trips through XML.
 */
using System;
using System.Text;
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
    public class LowerLimitCommandParameters : BaseAutomationCommandParameters, ILowerLimitCommandParameters, IEquatable<LowerLimitCommandParameters>
    {
        #region Members

        private bool _UseCurrentPosition;
        /// <summary>
        /// Starts at 0 and is kept even when UseCurrentPosition is true, so it is written and
        /// compared in both cases.
        /// </summary>
        private double _zPosition;

        #endregion 

        #region Constructor

        public LowerLimitCommandParameters()
        {
            CommandType = ENAutomationCommandTypes.LowerLimit;
        }

        #endregion

        #region Properties implementation ILowerLimitCommandParameters

        /// <summary>
        /// Always use aligned position.
        /// </summary>
        public bool UseCurrentPosition
        {
            get
            {
                return _UseCurrentPosition;
            }

            set
            {
                if (_UseCurrentPosition != value)
                {
                    _UseCurrentPosition = value;
                    OnPropertyChanged("UseCurrentPosition");
                }
            }
        }

        public double ZPosition
        {
            get
            {
                return _zPosition;
            }
            set
            {
                double temp = value;
                // Exact double comparison: any difference, however small, counts as a change and
                // raises ZPosition.
                if (temp != _zPosition)
                {
                    _zPosition = temp;
                    OnPropertyChanged("ZPosition");
                }
            }
        }


        #endregion

        #region Methods override BaseAutomationCommandParameters

        /// <summary>
        /// Read xml for verify window
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                // Only element start tags and end tags matter; text, whitespace and other node
                // kinds fall through the switch.
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "CommandType":
                                CommandType = ParseCommandTypes(reader.ReadString());
                                break;
                            case "ZPosition":
                                ZPosition = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "UseCurrentPosition":
                                // Boolean.Parse accepts the True or False text that WriteXml
                                // writes, in any letter case; other text throws FormatException.
                                UseCurrentPosition = Boolean.Parse(reader.ReadString());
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

        /// <summary>
        /// Write xml for verify window
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);

            writer.WriteElementString("CommandType", CommandType.ToString());
            // Round-trip format in invariant culture, so ReadXml, which parses with the same
            // culture, gets the identical double back.
            writer.WriteElementString("ZPosition", ZPosition.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("UseCurrentPosition", UseCurrentPosition.ToString());

            writer.WriteEndElement();
        }

        #endregion 

        #region Methods IAutomationCommandParameters

        public override string ToString()
        {
            // When UseCurrentPosition is true, the converted Z value and the unit are both
            // replaced by empty strings. Otherwise Z goes through FormatterLengthToUserPreference
            // with the culture and unit text from UnitLengthPreset.
            FormatterLengthToUserPreference convert = new FormatterLengthToUserPreference();

            return string.Format("Lower limit: Use current position {1}, {0} {2}",
                    UseCurrentPosition,
                    UseCurrentPosition ? "" : convert.Convert(ZPosition, typeof(double), null, UnitLengthPreset.Culture),
                    UseCurrentPosition ? "" : UnitLengthPreset.UnitInBrackets);
        }

        #endregion

        #region Methods IEquatable

        /// <summary>
        /// Equal when the flag and Z match exactly; CommandType is not compared, and Z counts even
        /// when the current position is used.
        /// </summary>
        public bool Equals(LowerLimitCommandParameters other)
        {
            if (this.UseCurrentPosition != other.UseCurrentPosition)
                return false;
            if (this.ZPosition != other.ZPosition)
                return false;
            return true;
        }

        #endregion
    }
}
