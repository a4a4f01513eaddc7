using System;
using System.Xml;

namespace WELRORA.MoveApi
{
    /// <summary>
    /// Speeds per axis: X, Y, Z in meters per second, P in degrees per second.
    /// </summary>
    [Serializable]
    public class Velocity : BaseXYZPVector
    {
        public Velocity()
        {
        }

        public Velocity(double x, double y, double z, double p) : base(x, y, z, p)
        {
        }

        public Velocity(Velocity other) : base(other)
        {
        }

        public new static Velocity FromXml(XmlReader reader)
        {
            var velocity = new Velocity();
            velocity.ReadXml(reader);
            return velocity;
        }
    }
}
