/*
 * A three-component force vector in newtons that notifies bindings when a component changes and
 * can be compared and stored as XML. Each setter raises PropertyChanged only when the new value
 * differs, so assigning an equal value fires no event. Equality compares the components exactly,
 * and GetHashCode XORs their hashes so equal vectors hash alike.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public class ForceVector: SimpleINotifyPropertyChangedImplementation, IEquatable<ForceVector>, IXmlSerializable
    {
        private double _x;

        /// <summary>X-Kraft in Newton</summary>
        public double X
        {
            get { return _x; }
            set
            {
                if (_x != value)
                {
                    _x = value;
                    OnPropertyChanged("X");
                }
            }
        }

        private double _y;

        /// <summary>Y-Kraft in Newton</summary>
        public double Y
        {
            get { return _y; }
            set
            {
                if (_y != value)
                {
                    _y = value;
                    OnPropertyChanged("Y");
                }
            }
        }

        private double _z;

        /// <summary>Z-Kraft in Newton</summary>
        public double Z
        {
            get { return _z; }
            set
            {
                if (_z != value)
                {
                    _z = value;
                    OnPropertyChanged("Z");
                }
            }
        }

        public override bool Equals(object other)
        {
            if (!(other is ForceVector))
                return false;
            return Equals((ForceVector)other);
        }

        public override string ToString()
        {
            // Rounds each component to two decimals for display only, so 1.234 shows as 1.23 [N];
            // the XML keeps full precision.
            return string.Format(CultureInfo.InvariantCulture, "({0:F2} [N], {1:F2} [N], {2:F2} [N])", X, Y, Z);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        #region IEquatable<ForceVector> Members

        /// <summary>
        /// The comparison is exact: 0.1 + 0.2 and 0.3 differ as doubles, so computed vectors may
        /// not compare equal.
        /// </summary>
        public bool Equals(ForceVector other)
        {
            if (X != other.X)
                return false;
            if (Y != other.Y)
                return false;
            if (Z != other.Z)
                return false;
            return true;
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on the wrapper element's start tag, reads the X, Y and Z children in
        /// any order, and returns at the first end tag the loop reaches. Missing components keep
        /// their current values. An empty component element makes double.Parse throw, because
        /// ReadString returns an empty string.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        var elementName = reader.Name;
                        switch (elementName)
                        {
                            case "X":
                                X = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "Y":
                                Y = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "Z":
                                Z = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            default:
                                XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            // Writes only the child elements, so the caller supplies the wrapper element; the "R"
            // format lets ReadXml restore the exact value.
            writer.WriteElementString("X", X.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Y", Y.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Z", Z.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
