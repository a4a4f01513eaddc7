using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.MoveApi
{
    /// <summary>
    /// A vector in the XY plane of the stage, in meters. The base of the stage's 3D vector
    /// (<see cref="BasePELVILIAVector"/>), of positions and velocities. The components raise
    /// PropertyChanged, so views can bind to them; XML holds one element per component.
    /// </summary>
    [Serializable]
    public class BaseXYVector : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<BaseXYVector>
    {
        private double _x;
        private double _y;

        public BaseXYVector()
        {
        }

        public BaseXYVector(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Copies the X and Y of any vector (also of a position or a velocity).
        /// </summary>
        public BaseXYVector(BaseXYVector other)
        {
            _x = other.x;
            _y = other.y;
        }

        public double x
        {
            get { return _x; }
            set
            {
                if (_x != value)
                {
                    _x = value;
                    OnPropertyChanged(nameof(x));
                }
            }
        }

        public double y
        {
            get { return _y; }
            set
            {
                if (_y != value)
                {
                    _y = value;
                    OnPropertyChanged(nameof(y));
                }
            }
        }

        /// <summary>
        /// Length of the XY part of the vector (polar form, together with <see cref="Angle"/>).
        /// </summary>
        public double Length
        {
            get { return Math.Sqrt(x * x + y * y); }
        }

        /// <summary>
        /// Direction of the XY part in radians, counterclockwise from the X axis (-π..π).
        /// </summary>
        public double Angle
        {
            get { return Math.Atan2(y, x); }
        }

        /// <summary>
        /// Length of the vector over all its components: XY here, XYZ for 3D vectors.
        /// </summary>
        public virtual double Distance()
        {
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// True when every component is 0 (nothing has been set).
        /// </summary>
        public virtual bool IsDefault()
        {
            return x == 0.0 && y == 0.0;
        }

        public static BaseXYVector FromXml(XmlReader reader)
        {
            var vector = new BaseXYVector();
            vector.ReadXml(reader);
            return vector;
        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the component elements below the current element and its end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlUtils.ReadXml(reader, ReadXmlElement);
        }

        /// <summary>
        /// Writes the component elements; the caller writes the enclosing element.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            WriteDouble(writer, nameof(x), x);
            WriteDouble(writer, nameof(y), y);
        }

        /// <summary>
        /// Reads one element; derived classes read their own and pass the rest on.
        /// </summary>
        protected virtual void ReadXmlElement(XmlReader reader, string elementName)
        {
            switch (elementName)
            {
                case nameof(x):
                    x = ReadDouble(reader);
                    break;
                case nameof(y):
                    y = ReadDouble(reader);
                    break;
                default:
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                    break;
            }
        }

        protected static double ReadDouble(XmlReader reader)
        {
            return double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
        }

        protected static bool ReadBool(XmlReader reader)
        {
            return bool.Parse(reader.ReadString());
        }

        protected static void WriteDouble(XmlWriter writer, string name, double value)
        {
            writer.WriteElementString(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        protected static void WriteBool(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, value.ToString(CultureInfo.InvariantCulture));
        }

        #endregion

        #region Equality

        public bool Equals(BaseXYVector other)
        {
            return other != null && other.GetType() == GetType() && ComponentsEqual(other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseXYVector);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 1);
        }

        /// <summary>
        /// Compares the components; derived classes add theirs. Only called with the same type.
        /// </summary>
        protected virtual bool ComponentsEqual(BaseXYVector other)
        {
            return x == other.x && y == other.y;
        }

        #endregion

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "x={0}, y={1}", x, y);
        }
    }
}
