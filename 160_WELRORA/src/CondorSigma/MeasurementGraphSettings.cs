/*
 * Stores how a method's force graph is drawn as plain auto properties, saves and loads them as XML
 * child elements, compares by value, and hands out a bound settings control. These setters raise
 * no PropertyChanged, even though the base class offers it. ReadXml visits children until the end
 * tag of the starting element. GraphThreshold is written only when set, so a missing element
 * leaves it as it was, which is null on a new instance. Equals compares the eleven values declared
 * here, while AutoRange, GraphMinimum and GraphMaximum from the other partial part are neither
 * saved here nor compared.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SharedClasses.MeasurementGraphSettings;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// How the force graph of a method's measurements is drawn: optional fixed X and Y ranges
    /// with tick spacing, a vertical and a horizontal marker line, and the force threshold below
    /// which the start of the graph is left out (null: draw all).
    /// </summary>
    public partial class MeasurementGraphSettings : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<MeasurementGraphSettings>
    {
        /// <summary>
        /// ValidateValue compares time against DomainMinX..DomainMaxX and force against
        /// DomainMinY..DomainMaxY, which matches AxisXUnit being a time unit and AxisYUnit a force
        /// unit.
        /// </summary>
        public bool LimitXAxis { get; set; }
        public double DomainMinX { get; set; }
        public double DomainMaxX { get; set; }
        public double XAxisSeperation { get; set; }
        public bool LimitYAxis { get; set; }
        public double DomainMinY { get; set; }
        public double DomainMaxY { get; set; }
        public double YAxisSeperation { get; set; }
        public double VerticalLineX { get; set; }
        public double VerticalLineY { get; set; }
        /// <summary>
        /// Null means the graph is drawn from its start.
        /// </summary>
        public double? GraphThreshold { get; set; }

        /// <summary>
        /// These unit strings come from the presets each time they are read and are not stored or
        /// saved.
        /// </summary>
        public string FileUnit { get { return UnitLengthPreset.UnitInBrackets; } }
        public string AxisXUnit { get { return UnitTimePreset.UnitInBrackets; } }
        public string AxisYUnit { get { return UnitForcePreset.UnitInBrackets; } }

        public UIElement GetUIElementMeasurementGraphSettings()
        {
            // Each call creates a new control bound to this same instance.
            return new UserControlMeasurementGraphSettings { DataContext = this };
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the values written by WriteXml until the end of the surrounding element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Moves back from an attribute to the element, so IsEmptyElement and Depth describe
            // the wrapper. A self-closing wrapper returns at once, because it has no end tag to
            // stop on.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    case "LimitXAxis": LimitXAxis = bool.Parse(reader.ReadString()); break;
                    case "DomainMinX": DomainMinX = Parse(reader.ReadString()); break;
                    case "DomainMaxX": DomainMaxX = Parse(reader.ReadString()); break;
                    case "XAxisSeperation": XAxisSeperation = Parse(reader.ReadString()); break;
                    case "LimitYAxis": LimitYAxis = bool.Parse(reader.ReadString()); break;
                    case "DomainMinY": DomainMinY = Parse(reader.ReadString()); break;
                    case "DomainMaxY": DomainMaxY = Parse(reader.ReadString()); break;
                    case "YAxisSeperation": YAxisSeperation = Parse(reader.ReadString()); break;
                    case "VerticalLineX": VerticalLineX = Parse(reader.ReadString()); break;
                    case "VerticalLineY": VerticalLineY = Parse(reader.ReadString()); break;
                    // Only assigns a value and never sets null, so reading into an instance that
                    // already has a threshold keeps it when the element is missing.
                    case "GraphThreshold": GraphThreshold = Parse(reader.ReadString()); break;
                }
            }
        }

        /// <summary>
        /// Invariant culture matches the "R" strings WriteXml produces. Text that is not a number
        /// throws FormatException.
        /// </summary>
        private static double Parse(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("LimitXAxis", LimitXAxis.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("DomainMinX", DomainMinX.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("DomainMaxX", DomainMaxX.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("XAxisSeperation", XAxisSeperation.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("LimitYAxis", LimitYAxis.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("DomainMinY", DomainMinY.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("DomainMaxY", DomainMaxY.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("YAxisSeperation", YAxisSeperation.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("VerticalLineX", VerticalLineX.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("VerticalLineY", VerticalLineY.ToString("R", CultureInfo.InvariantCulture));
            // Omitting the element is how a null threshold is stored.
            if (GraphThreshold.HasValue)
                writer.WriteElementString("GraphThreshold", GraphThreshold.Value.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        public bool Equals(MeasurementGraphSettings other)
        {
            // The cast forces a reference check for null, so no == operator defined for this type
            // can be called here.
            if ((object)other == null)
                return false;
            // Doubles are compared exactly, so NaN in any field makes an instance unequal even to
            // itself. The nullable GraphThreshold counts two nulls as equal and null against a
            // value as unequal.
            return LimitXAxis == other.LimitXAxis && DomainMinX == other.DomainMinX && DomainMaxX == other.DomainMaxX && XAxisSeperation == other.XAxisSeperation
                && LimitYAxis == other.LimitYAxis && DomainMinY == other.DomainMinY && DomainMaxY == other.DomainMaxY && YAxisSeperation == other.YAxisSeperation
                && VerticalLineX == other.VerticalLineX && VerticalLineY == other.VerticalLineY && GraphThreshold == other.GraphThreshold;
        }

        public override bool Equals(object obj)
        {
            // Objects of any other type become null through "as" and so compare unequal.
            return Equals(obj as MeasurementGraphSettings);
        }

        public override int GetHashCode()
        {
            // Only six of the eleven compared fields feed the hash. That is enough for equal
            // objects to get equal hashes. Because of the XOR, LimitXAxis and LimitYAxis both true
            // (1 ^ 1 = 0) add the same as both false.
            return LimitXAxis.GetHashCode() ^ DomainMinX.GetHashCode() ^ DomainMaxX.GetHashCode() ^ LimitYAxis.GetHashCode() ^ DomainMinY.GetHashCode() ^ DomainMaxY.GetHashCode();
        }
    }
}
