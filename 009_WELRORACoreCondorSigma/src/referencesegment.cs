/*
 * Describes one reference segment used to calibrate a linear axis: its index, image width, target
 * position and two flags. Every property setter raises a change notification, and ReadXml assigns
 * through the setters, so loading notifies bound views. WriteXml emits the five values as child
 * elements, with doubles in invariant round-trip format and booleans as True or False, which
 * ReadXml parses back. Equals, GetHashCode and ToString all cover the same five values, and
 * ReferenceSegments2a joins the ToString lines of a whole sequence into one text block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Represents a reference segment to calibrate linear axis
    /// </summary>
    public class ReferenceSegment : UtilsManaged45.SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<ReferenceSegment>
    {
        #region factory

        /// <summary>
        /// Creates an empty instance of <c>ReferenceSegment</c>
        /// </summary>
        public ReferenceSegment()
        {
        }

        #endregion

        #region XmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Walks nodes until the first end element, which it leaves unconsumed. Non-empty known
        /// children are parsed by name; empty or unknown ones are skipped and keep their current
        /// value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (!reader.IsEmptyElement)
                            {
                                switch (reader.Name)
                                {
                                    case nameof(Index):
                                        // A negative or out-of-range text such as "-1" or
                                        // "4294967296" throws. The catch below logs it, Index
                                        // stays unchanged, and reading continues with the next
                                        // node.
                                        Index = uint.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                    case nameof(Width):
                                        Width = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                    case nameof(Position):
                                        Position = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                    case nameof(BlackToWhiteTransition):
                                        // bool.Parse ignores case, so it accepts both "True" as
                                        // written by WriteXml and "true".
                                        BlackToWhiteTransition = bool.Parse(reader.ReadString());
                                        break;
                                    case nameof(AngleFlag):
                                        AngleFlag = bool.Parse(reader.ReadString());
                                        break;
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(Index), Index.ToString());
            writer.WriteElementString(nameof(Width), Width.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(Position), Position.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(BlackToWhiteTransition), BlackToWhiteTransition.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(AngleFlag), AngleFlag.ToString(CultureInfo.InvariantCulture));
        }

        #endregion

        #region equals

        /// <summary>
        /// Compares field by field, using exact equality on the doubles; the first differing field
        /// ends the check, and null gives false.
        /// </summary>
        public bool Equals(ReferenceSegment other)
        {
            if (other is null)
                return false;

            if (Index != other.Index)
                return false;

            if (Width != other.Width)
                return false;

            if (Position != other.Position)
                return false;

            if (BlackToWhiteTransition != other.BlackToWhiteTransition)
                return false;

            if (AngleFlag != other.AngleFlag)
                return false;

            return true;
        }

        /// <summary>
        /// Appends each segment's ToString on its own line, so the text ends with a line break. An
        /// empty sequence gives an empty string, and a null one throws when enumerated.
        /// </summary>
        public static string ReferenceSegments2a(IEnumerable<ReferenceSegment> referenceSegments)
        {
            StringBuilder s = new();
            foreach (ReferenceSegment item in referenceSegments)
                s.AppendLine(item.ToString());
            return s.ToString();
        }

        public override bool Equals(object other)
        {
            if (other is not ReferenceSegment)
                return false;

            return Equals((ReferenceSegment)other);
        }

        public override int GetHashCode()
        {
            // Plain XOR of the five hashes. Two equal bools cancel out, so a segment with both
            // flags true and one with both flags false hash alike when the other fields match.
            return Index.GetHashCode() ^ Width.GetHashCode() ^ Position.GetHashCode() ^ BlackToWhiteTransition.GetHashCode() ^ AngleFlag.GetHashCode();
        }

        /// <summary>
        /// Builds a fixed-width display line with Width and Position scaled by 1E6, which gives
        /// micrometres for values in metres. Index 3, Width 0.000125, Position 0.0425 and flags
        /// true and false give " 3;    125.00;  42500.00; True ; False".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder s = new();
            s.AppendFormat("{0,2}", Index);
            s.AppendFormat(CultureInfo.InvariantCulture, "; {0,9:F2}", 1E6 * Width);
            s.AppendFormat(CultureInfo.InvariantCulture, "; {0,9:F2}", 1E6 * Position);
            s.AppendFormat(CultureInfo.InvariantCulture, "; {0,-5}", BlackToWhiteTransition);
            s.AppendFormat(CultureInfo.InvariantCulture, "; {0,-5}", AngleFlag);
            return s.ToString();
        }

        #endregion

        #region properties

        private uint _index;
        /// <summary>
        /// Segment index starting at zero in peak to peak region for the current angle based on Reference segment files.
        /// </summary>
        public uint Index
        {
            get => _index;
            set
            {
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        private double _width;
        /// <summary>
        /// Width of the image on the photosensor in m.
        /// </summary>
        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        private double _position;
        /// <summary>
        /// <para>Position where machine will move to measure to validate calibration</para>
        /// <para>Stored in m in xml files</para>
        /// </summary>
        public double Position
        {
            get => _position;
            set
            {
                _position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        private bool _blackToWhiteTransition;
        /// <summary>
        /// <para><c>true</c>=black to white transition at start of segment</para>
        /// <para><c>false</c>=white to black transition</para>
        /// </summary>
        public bool BlackToWhiteTransition
        {
            get => _blackToWhiteTransition;
            set
            {
                _blackToWhiteTransition = value;
                OnPropertyChanged(nameof(BlackToWhiteTransition));
            }
        }

        private bool _angleFlag;
        /// <summary>
        /// <para><c>true</c>=angle is 0° to 180°</para>
        /// <para><c>false</c>=angle is 180° to 360°</para>
        /// </summary>
        public bool AngleFlag
        {
            get => _angleFlag;
            set
            {
                _angleFlag = value;
                OnPropertyChanged(nameof(AngleFlag));
            }
        }

        #endregion
    }
}
