/*
 * Stores which axis, X or Y, and which sign a test direction uses, defaulting to X in the positive
 * direction. The two flags go to XML as boolean elements and back, are edited through a bound user
 * control, and are shown as the labels X+, X-, Y+ or Y-.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.SharedClasses.TestDirectionXY;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public class TestXYDirection : IXmlSerializable, IEquatable<TestXYDirection>
    {
        #region Properties
        public bool UseXAxis { get; set; }

        public bool UsePositiveDirection { get; set; }
        #endregion

        #region methods
        public TestXYDirection()
        {
            // These defaults give direction X+.
            this.UseXAxis = true;
            this.UsePositiveDirection = true;
        }

        public UIElement GetUIElementTestXYDirection()
        {
            // Each call returns a new control whose DataContext is this object.
            return new UserControlTestXYDirection() { DataContext = this };
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads until the first end element the loop reaches. Elements may come in any order,
        /// missing ones keep their current values, and other names go to
        /// XmlUtils.HandleUnhandledElement.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "UseXAxis":
                                {
                                    String strCalibration = reader.ReadString();
                                    // Boolean.Parse accepts True or False regardless of case and
                                    // throws on other text.
                                    this.UseXAxis = Boolean.Parse(strCalibration);
                                    break;
                                }
                            case "UsePositiveDirection":
                                {
                                    String strCalibration = reader.ReadString();
                                    this.UsePositiveDirection = Boolean.Parse(strCalibration);
                                    break;
                                }
                            default:
                                XmlUtils.HandleUnhandledElement(reader, reader.Name, this.GetType(), false, true);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes True or False, the form ReadXml parses back.
            writer.WriteElementString("UseXAxis", this.UseXAxis.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("UsePositiveDirection", this.UsePositiveDirection.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        #endregion

        #region IEquatable<TestXYDirection> Members

        /// <summary>
        /// Two instances are equal only when both flags match.
        /// </summary>
        public bool Equals(TestXYDirection other)
        {
            if (this.UseXAxis != other.UseXAxis)
                return false;

            if (this.UsePositiveDirection != other.UsePositiveDirection)
                return false;

            return true;
        }

        #endregion

        public override int GetHashCode()
        {
            // XOR of the two flag hashes, so instances that match on both flags hash alike.
            return this.UseXAxis.GetHashCode() ^ this.UsePositiveDirection.GetHashCode();
        }

        public override string ToString()
        {
            // Picks the label from both flags: UseXAxis false with UsePositiveDirection true gives
            // Y+. A non-breaking space follows the colon.
            return string.Format(CultureInfo.InvariantCulture,"Direction :\u00A0{0}",this.UseXAxis ? (this.UsePositiveDirection ? "X+" : "X-") : (this.UsePositiveDirection ? "Y+" : "Y-"));
        }
        #endregion
    }
}
