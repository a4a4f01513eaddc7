using System;
using System.Xml;

namespace WELRORA.MoveApi
{
    /// <summary>
    /// A target of a move: a position plus which axes take part, and how the move is done
    /// (Z only downwards, with concentricity correction, with the virtual P axis switched off).
    /// </summary>
    [Serializable]
    public class PositionWithEnabledAxes : Position
    {
        /// <summary>
        /// No axis enabled; concentricity correction on.
        /// </summary>
        public PositionWithEnabledAxes()
        {
            ApplyConcentricityCorrection = true;
        }

        /// <summary>
        /// The vector as a target with the axes it has enabled (X and Y, Z for a 3D vector, P for
        /// a position). A <see cref="PositionWithEnabledAxes"/> is copied with its settings.
        /// </summary>
        public PositionWithEnabledAxes(BaseXYVector position) : base(position)
        {
            if (position is PositionWithEnabledAxes other)
            {
                MoveX = other.MoveX;
                MoveY = other.MoveY;
                MoveZ = other.MoveZ;
                MoveP = other.MoveP;
                MoveZOnlyIfLower = other.MoveZOnlyIfLower;
                ApplyConcentricityCorrection = other.ApplyConcentricityCorrection;
                SwitchOffVirtualPAxis = other.SwitchOffVirtualPAxis;
            }
            else
            {
                MoveX = MoveY = true;
                MoveZ = position is BasePELVILIAVector;
                MoveP = position is BaseXYZPVector;
                ApplyConcentricityCorrection = true;
            }
        }

        public bool MoveX { get; set; }
        public bool MoveY { get; set; }
        public bool MoveZ { get; set; }
        public bool MoveP { get; set; }

        /// <summary>
        /// Z moves only when that lowers it; a Z at or below the target counts as reached.
        /// </summary>
        public bool MoveZOnlyIfLower { get; set; }

        /// <summary>
        /// Correct the target for the concentricity error of a rotating (P) sensor.
        /// </summary>
        public bool ApplyConcentricityCorrection { get; set; }

        /// <summary>
        /// Switch a virtual P axis off before the move.
        /// </summary>
        public bool SwitchOffVirtualPAxis { get; set; }

        /// <summary>
        /// The target of a move to a stage position (tool or a camera): X, Y and Z move, P stays
        /// unless the caller enables it, and a virtual P axis is switched off.
        /// </summary>
        public static PositionWithEnabledAxes CreatePositionWithEnabledAxesForStagePosition(Position position)
        {
            return new PositionWithEnabledAxes(position)
            {
                MoveP = false,
                SwitchOffVirtualPAxis = true,
            };
        }

        /// <summary>
        /// True when every enabled axis of <paramref name="current"/> is within
        /// <paramref name="margin"/> of this target (Z at or below it with MoveZOnlyIfLower).
        /// </summary>
        public bool IsAtPosition(Position current, double margin)
        {
            if (current == null)
                return false;
            if (MoveX && Math.Abs(x - current.x) > margin)
                return false;
            if (MoveY && Math.Abs(y - current.y) > margin)
                return false;
            if (MoveZ && !(MoveZOnlyIfLower && current.z <= z) && Math.Abs(z - current.z) > margin)
                return false;
            if (MoveP && Math.Abs(p - current.p) > margin)
                return false;
            return true;
        }

        public new static PositionWithEnabledAxes FromXml(XmlReader reader)
        {
            var position = new PositionWithEnabledAxes();
            position.ReadXml(reader);
            return position;
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            WriteBool(writer, nameof(MoveX), MoveX);
            WriteBool(writer, nameof(MoveY), MoveY);
            WriteBool(writer, nameof(MoveZ), MoveZ);
            WriteBool(writer, nameof(MoveP), MoveP);
            WriteBool(writer, nameof(MoveZOnlyIfLower), MoveZOnlyIfLower);
            WriteBool(writer, nameof(ApplyConcentricityCorrection), ApplyConcentricityCorrection);
            WriteBool(writer, nameof(SwitchOffVirtualPAxis), SwitchOffVirtualPAxis);
        }

        protected override void ReadXmlElement(XmlReader reader, string elementName)
        {
            switch (elementName)
            {
                case nameof(MoveX): MoveX = ReadBool(reader); break;
                case nameof(MoveY): MoveY = ReadBool(reader); break;
                case nameof(MoveZ): MoveZ = ReadBool(reader); break;
                case nameof(MoveP): MoveP = ReadBool(reader); break;
                case nameof(MoveZOnlyIfLower): MoveZOnlyIfLower = ReadBool(reader); break;
                case nameof(ApplyConcentricityCorrection): ApplyConcentricityCorrection = ReadBool(reader); break;
                case nameof(SwitchOffVirtualPAxis): SwitchOffVirtualPAxis = ReadBool(reader); break;
                default: base.ReadXmlElement(reader, elementName); break;
            }
        }

        protected override bool ComponentsEqual(BaseXYVector other)
        {
            var o = (PositionWithEnabledAxes)other;
            return base.ComponentsEqual(other) && MoveX == o.MoveX && MoveY == o.MoveY && MoveZ == o.MoveZ && MoveP == o.MoveP
                   && MoveZOnlyIfLower == o.MoveZOnlyIfLower && ApplyConcentricityCorrection == o.ApplyConcentricityCorrection
                   && SwitchOffVirtualPAxis == o.SwitchOffVirtualPAxis;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(", move {0}{1}{2}{3}", MoveX ? "X" : "", MoveY ? "Y" : "", MoveZ ? (MoveZOnlyIfLower ? "Z(lower only)" : "Z") : "", MoveP ? "P" : "");
        }
    }
}
