using System;
using System.Globalization;
using System.Xml;

namespace WELRORA.MoveApi
{
    /// <summary>
    /// The linear axes X, Y, Z (meters) plus the rotational P axis of the measurement unit
    /// (degrees). The base of <see cref="Position"/> and <see cref="Velocity"/>.
    /// </summary>
    [Serializable]
    public class BaseXYZPVector : BasePELVILIAVector
    {
        private double _p;

        public BaseXYZPVector()
        {
        }

        public BaseXYZPVector(double x, double y, double z, double p) : base(x, y, z)
        {
            _p = p;
        }

        /// <summary>
        /// Copies the components the other vector has; P stays 0 when it has none.
        /// </summary>
        public BaseXYZPVector(BaseXYVector other) : base(other)
        {
            if (other is BaseXYZPVector vector)
            {
                _p = vector.p;
            }
        }

        public double p
        {
            get { return _p; }
            set
            {
                if (_p != value)
                {
                    _p = value;
                    OnPropertyChanged(nameof(p));
                }
            }
        }

        public new static BaseXYZPVector FromXml(XmlReader reader)
        {
            var vector = new BaseXYZPVector();
            vector.ReadXml(reader);
            return vector;
        }

        /// <summary>
        /// Takes over all four components of the other vector.
        /// </summary>
        public void Update(BaseXYZPVector other)
        {
            x = other.x;
            y = other.y;
            z = other.z;
            p = other.p;
        }

        public override bool IsDefault()
        {
            return base.IsDefault() && p == 0.0;
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            WriteDouble(writer, nameof(p), p);
        }

        protected override void ReadXmlElement(XmlReader reader, string elementName)
        {
            if (elementName == nameof(p))
            {
                p = ReadDouble(reader);
            }
            else
            {
                base.ReadXmlElement(reader, elementName);
            }
        }

        protected override bool ComponentsEqual(BaseXYVector other)
        {
            return base.ComponentsEqual(other) && p == ((BaseXYZPVector)other).p;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (p.GetHashCode() << 3);
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ", p={0}", p);
        }
    }
}
