using System;
using System.Globalization;
using System.Xml;

namespace WELRORA.MoveApi
{
    /// <summary>
    /// A vector in the space of the stage's linear axes X, Y and Z, in meters (e.g. the offset
    /// from the tool to a camera). An offset moves a point; it does not turn the P axis.
    /// </summary>
    [Serializable]
    public class BasePELVILIAVector : BaseXYVector
    {
        private double _z;

        public BasePELVILIAVector()
        {
        }

        public BasePELVILIAVector(double x, double y, double z) : base(x, y)
        {
            _z = z;
        }

        /// <summary>
        /// Copies X and Y of any vector, and Z when it has one.
        /// </summary>
        public BasePELVILIAVector(BaseXYVector other) : base(other)
        {
            if (other is BasePELVILIAVector vector)
            {
                _z = vector.z;
            }
        }

        public double z
        {
            get { return _z; }
            set
            {
                if (_z != value)
                {
                    _z = value;
                    OnPropertyChanged(nameof(z));
                }
            }
        }

        public override double Distance()
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        public override bool IsDefault()
        {
            return base.IsDefault() && z == 0.0;
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            WriteDouble(writer, nameof(z), z);
        }

        protected override void ReadXmlElement(XmlReader reader, string elementName)
        {
            if (elementName == nameof(z))
            {
                z = ReadDouble(reader);
            }
            else
            {
                base.ReadXmlElement(reader, elementName);
            }
        }

        protected override bool ComponentsEqual(BaseXYVector other)
        {
            return base.ComponentsEqual(other) && z == ((BasePELVILIAVector)other).z;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (z.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ", z={0}", z);
        }
    }
}
