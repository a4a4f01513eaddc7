/*
 * Holds the auto hook settings of a pull test, reports each change through PropertyChanged, and
 * drives the tester's axes with them. The pre-measurement methods turn and shift the hook before
 * the test, and the matching post-measurement methods undo those moves in reverse order and may
 * return Z; all of them go through the private Rotate and ReturnZ. The nine stored settings
 * round-trip through ReadXml and WriteXml and are what Equals compares. The concentricity
 * correction and the velocity correction factor live only in memory and are passed on by Copy.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.AutoHookParameters;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Auto hook of a pull test: before the test the hook is turned by 90 degrees (clockwise or
    /// counter-clockwise) on the rotational axis so it comes under the wire, optionally shifted
    /// along the test axis; after the test the shift and the rotation are undone and Z may return
    /// to its start height. The hook is placed along or across the wire beforehand. Distances in
    /// m, speeds in m/s, rotation speed in degrees/s.
    /// </summary>
    public class AutoHookParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<AutoHookParameters>
    {
        /// <summary>
        /// Off by default; while it is false ToString reports only "Auto hook off", but the other
        /// settings keep their values and are still serialized and compared.
        /// </summary>
        private bool _enableAutoHook;
        /// <summary>
        /// Defaults place the hook along the wire and turn it clockwise.
        /// </summary>
        private bool _enableRotateClockwise = true;
        private bool _enablePositionAlongWire = true;
        private bool _enableAutoHookZHeight;
        private bool _enableAutoHookReturnZHeight;
        private bool _enableHookShift;
        /// <summary>
        /// Zero by default, so an enabled shift moves by 0 m until a distance is set. The shift
        /// speed defaults to 1e-3 m/s (1 mm/s) and the rotation speed to 90 deg/s, so a quarter
        /// turn takes one second at the nominal speed.
        /// </summary>
        private double _hookShiftDistance;
        private double _hookShiftVelocity = 1e-3;
        private double _rotationalVelocity = 90.0;

        public AutoHookParameters()
        {
        }

        /// <summary>
        /// A null source leaves the field defaults. Otherwise every setting, including the
        /// unserialized correction values, is copied through the property setters.
        /// </summary>
        public AutoHookParameters(AutoHookParameters source) : this()
        {
            if (source != null)
                Copy(this, source);
        }

        /// <summary>
        /// Each setter raises PropertyChanged only when the value differs, so assigning an equal
        /// value, as Copy may do, notifies no one.
        /// </summary>
        public bool EnableAutoHook { get { return _enableAutoHook; } set { if (_enableAutoHook != value) { _enableAutoHook = value; OnPropertyChanged(); } } }
        public bool EnableRotateClockwise { get { return _enableRotateClockwise; } set { if (_enableRotateClockwise != value) { _enableRotateClockwise = value; OnPropertyChanged(); } } }
        public bool EnablePositionAlongWire { get { return _enablePositionAlongWire; } set { if (_enablePositionAlongWire != value) { _enablePositionAlongWire = value; OnPropertyChanged(); } } }
        public bool EnableAutoHookZHeight { get { return _enableAutoHookZHeight; } set { if (_enableAutoHookZHeight != value) { _enableAutoHookZHeight = value; OnPropertyChanged(); } } }
        public bool EnableAutoHookReturnZHeight { get { return _enableAutoHookReturnZHeight; } set { if (_enableAutoHookReturnZHeight != value) { _enableAutoHookReturnZHeight = value; OnPropertyChanged(); } } }
        public bool EnableHookShift { get { return _enableHookShift; } set { if (_enableHookShift != value) { _enableHookShift = value; OnPropertyChanged(); } } }
        public double HookShiftDistance { get { return _hookShiftDistance; } set { if (_hookShiftDistance != value) { _hookShiftDistance = value; OnPropertyChanged(); } } }
        public double HookShiftVelocity { get { return _hookShiftVelocity; } set { if (_hookShiftVelocity != value) { _hookShiftVelocity = value; OnPropertyChanged(); } } }
        public double RotationalVelocity { get { return _rotationalVelocity; } set { if (_rotationalVelocity != value) { _rotationalVelocity = value; OnPropertyChanged(); } } }

        /// <summary>
        /// Concentricity correction of the rotational axis, set from the measurement unit before
        /// the hook turns; not stored.
        /// </summary>
        public BaseXYVector ConcentricityCorrectionParameters { get; set; }
        /// <summary>
        /// Passed with the rotation velocity to the tester's rotational move. It defaults to 1.0,
        /// is not serialized, and is not compared by Equals.
        /// </summary>
        public double RotationalVelocityCorrectionFactor { get; set; } = 1.0;

        /// <summary>
        /// Copies the settings of source into destination; with keepEnableAutoHook the
        /// destination keeps its own EnableAutoHook.
        /// </summary>
        public static void Copy(AutoHookParameters destination, AutoHookParameters source, bool keepEnableAutoHook = false)
        {
            // A null argument on either side makes the copy a no-op.
            if (destination == null || source == null)
                return;
            // With keepEnableAutoHook a caller can take over a set of settings without switching
            // auto hook on or off on the destination.
            if (!keepEnableAutoHook)
                destination.EnableAutoHook = source.EnableAutoHook;
            destination.EnableRotateClockwise = source.EnableRotateClockwise;
            destination.EnablePositionAlongWire = source.EnablePositionAlongWire;
            destination.EnableAutoHookZHeight = source.EnableAutoHookZHeight;
            destination.EnableAutoHookReturnZHeight = source.EnableAutoHookReturnZHeight;
            destination.EnableHookShift = source.EnableHookShift;
            destination.HookShiftDistance = source.HookShiftDistance;
            destination.HookShiftVelocity = source.HookShiftVelocity;
            destination.RotationalVelocity = source.RotationalVelocity;
            // The correction values are copied too, although they are neither part of the XML form
            // nor of Equals.
            destination.ConcentricityCorrectionParameters = source.ConcentricityCorrectionParameters;
            destination.RotationalVelocityCorrectionFactor = source.RotationalVelocityCorrectionFactor;
        }

        /// <summary>
        /// Both factories hand the new control this instance itself, not a copy; the automation
        /// variant always passes true for both flags.
        /// </summary>
        public UIElement GetAutoHookUserControlMethod(bool optionToReturnToLowerLimitEnabled)
        {
            return new UserControlAutoHookParametersMethod(false, optionToReturnToLowerLimitEnabled, this);
        }

        public UIElement GetAutoHookUserControlAutomation()
        {
            return new UserControlAutoHookParametersMethod(true, true, this);
        }

        #region Motion
        /// <summary>
        /// Moves Z to the auto hook height (the lower limit) after checking that this is allowed.
        /// </summary>
        public void AutoHookZHeight(ITester tester, LinearAxis axis)
        {
            // Only Z has an auto hook height, so any other axis is rejected before the tester is
            // touched.
            if (axis != LinearAxis.Z)
                throw new ArgumentException("The auto hook height is a Z height", nameof(axis));
            // The precondition test is called first, so the move is reached only after it returns.
            tester.TestZToAutoHookHeightPreConditions();
            tester.MoveZToAutoHookHeight();
        }

        public void AutoHookAlongWirePreMeasurement(ITester tester, LinearAxis testAxis, double rotationPitch)
        {
            // Along the wire the hook is turned first and then shifted relatively along the test
            // axis by HookShiftDistance at HookShiftVelocity. Example: a pitch of 90 and a shift
            // of 2e-4 m give a turn of +90 followed by a move of +0.2 mm.
            Rotate(tester, rotationPitch);
            if (EnableHookShift)
                tester.LinearAxisMoveRelative(testAxis, HookShiftDistance, HookShiftVelocity);
        }

        public void AutoHookAcrossWirePreMeasurement(ITester tester, LinearAxis testAxis, double rotationPitch)
        {
            // Across the wire the order is reversed: shift first, then turn.
            if (EnableHookShift)
                tester.LinearAxisMoveRelative(testAxis, HookShiftDistance, HookShiftVelocity);
            Rotate(tester, rotationPitch);
        }

        public void AutoHookAlongWirePostMeasurement(ITester tester, double rotationPitch, LinearAxis testAxis, double startZ)
        {
            // Undoes the along-wire pre-measurement in reverse order: shift back by the negated
            // distance, turn back by the negated pitch, then optionally return Z. Example: after
            // +90 and +0.2 mm this moves -0.2 mm, turns -90 and goes to startZ. EnableHookShift
            // and HookShiftDistance must be the same as before the test, or the hook does not end
            // where it started.
            if (EnableHookShift)
                tester.LinearAxisMoveRelative(testAxis, -HookShiftDistance, HookShiftVelocity);
            Rotate(tester, -rotationPitch);
            ReturnZ(tester, startZ);
        }

        public void AutoHookAcrossWirePostMeasurement(ITester tester, double rotationPitch, LinearAxis testAxis, double startZ)
        {
            // Mirror of the across-wire pre-measurement: turn back first, then shift back, then
            // optionally return Z.
            Rotate(tester, -rotationPitch);
            if (EnableHookShift)
                tester.LinearAxisMoveRelative(testAxis, -HookShiftDistance, HookShiftVelocity);
            ReturnZ(tester, startZ);
        }

        private void Rotate(ITester tester, double degrees)
        {
            // A zero pitch skips the tester call entirely, so no rotation command is sent.
            if (degrees == 0)
                return;
            // A null correction is replaced by a newly constructed BaseXYVector, so the tester
            // always receives an object. The last argument is false for every rotation made here.
            tester.RotationalAxisMoveRelative(degrees, ConcentricityCorrectionParameters ?? new BaseXYVector(), RotationalVelocity, RotationalVelocityCorrectionFactor, false);
        }

        private void ReturnZ(ITester tester, double startZ)
        {
            // Z moves to the absolute startZ only when EnableAutoHookReturnZHeight is set;
            // otherwise Z stays where the test left it.
            if (EnableAutoHookReturnZHeight)
                tester.LinearAxisMoveAbsolute(LinearAxis.Z, startZ, true);
        }
        #endregion

        public override string ToString()
        {
            // Example: enabled, along wire, clockwise, 90 deg/s, a shift of 0.0002 m at 0.001 m/s
            // and the auto hook height give "Auto hook, along wire, clockwise, 90 deg/s, shift
            // 0.0002 m at 0.001 m/s, to auto hook height". The invariant culture keeps the decimal
            // point independent of the UI language.
            var sb = new StringBuilder("Auto hook");
            if (!EnableAutoHook)
                return sb.Append(" off").ToString();
            sb.Append(EnablePositionAlongWire ? ", along wire" : ", across wire");
            sb.Append(EnableRotateClockwise ? ", clockwise" : ", counter-clockwise");
            sb.AppendFormat(CultureInfo.InvariantCulture, ", {0} deg/s", RotationalVelocity);
            if (EnableHookShift)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", shift {0} m at {1} m/s", HookShiftDistance, HookShiftVelocity);
            if (EnableAutoHookZHeight)
                sb.Append(", to auto hook height");
            return sb.ToString();
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            // No schema is provided; IXmlSerializable expects null here.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // MoveToElement leaves any attribute the caller was on. An empty element carries no
            // settings, so every setting keeps its current value.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // The depth of the wrapping element marks where to stop. Its end tag ends the loop,
            // while the end tags of the child elements sit one level deeper and are passed over.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                // A known child element overwrites its setting, and a missing element keeps the
                // current value; the loop simply walks through the nodes of unknown ones. Text
                // that is not a valid bool or number, including an empty element, makes Parse
                // throw FormatException.
                switch (reader.Name)
                {
                    case "EnableAutoHook": EnableAutoHook = bool.Parse(reader.ReadString()); break;
                    case "EnableRotateClockwise": EnableRotateClockwise = bool.Parse(reader.ReadString()); break;
                    case "EnablePositionAlongWire": EnablePositionAlongWire = bool.Parse(reader.ReadString()); break;
                    case "EnableAutoHookZHeight": EnableAutoHookZHeight = bool.Parse(reader.ReadString()); break;
                    case "EnableAutoHookReturnZHeight": EnableAutoHookReturnZHeight = bool.Parse(reader.ReadString()); break;
                    case "EnableHookShift": EnableHookShift = bool.Parse(reader.ReadString()); break;
                    // Numbers are parsed with the invariant culture to match WriteXml's "R"
                    // output, for example "0.0002".
                    case "HookShiftDistance": HookShiftDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                    case "HookShiftVelocity": HookShiftVelocity = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                    case "RotationalVelocity": RotationalVelocity = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The element names match the cases of ReadXml, and the caller writes the wrapping
            // element. Booleans are written as "True" or "False", which bool.Parse accepts back.
            writer.WriteElementString("EnableAutoHook", EnableAutoHook.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableRotateClockwise", EnableRotateClockwise.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnablePositionAlongWire", EnablePositionAlongWire.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableAutoHookZHeight", EnableAutoHookZHeight.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableAutoHookReturnZHeight", EnableAutoHookReturnZHeight.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableHookShift", EnableHookShift.ToString(CultureInfo.InvariantCulture));
            // "R" writes a double so that parsing it gives the same value back, which keeps the
            // exact == comparisons of Equals true after a round trip.
            writer.WriteElementString("HookShiftDistance", HookShiftDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("HookShiftVelocity", HookShiftVelocity.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("RotationalVelocity", RotationalVelocity.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        public bool Equals(AutoHookParameters other)
        {
            // A null other is unequal; the cast to object makes this a reference check.
            if ((object)other == null)
                return false;
            // Compares exactly the nine serialized settings and ignores the correction values, so
            // two instances that differ only there are equal.
            return EnableAutoHook == other.EnableAutoHook && EnableRotateClockwise == other.EnableRotateClockwise && EnablePositionAlongWire == other.EnablePositionAlongWire
                && EnableAutoHookZHeight == other.EnableAutoHookZHeight && EnableAutoHookReturnZHeight == other.EnableAutoHookReturnZHeight && EnableHookShift == other.EnableHookShift
                && HookShiftDistance == other.HookShiftDistance && HookShiftVelocity == other.HookShiftVelocity && RotationalVelocity == other.RotationalVelocity;
        }

        public override bool Equals(object obj)
        {
            // Any object that is null or not an AutoHookParameters becomes null through the as
            // cast and gives false.
            return Equals(obj as AutoHookParameters);
        }

        public override int GetHashCode()
        {
            // Uses only fields that Equals compares, so equal instances always hash alike; the
            // shifts put the three booleans on different bits. Every setting is mutable, so the
            // hash changes whenever one of the hashed settings changes.
            return EnableAutoHook.GetHashCode() ^ (EnableRotateClockwise.GetHashCode() << 1) ^ (EnablePositionAlongWire.GetHashCode() << 2) ^ HookShiftDistance.GetHashCode() ^ RotationalVelocity.GetHashCode();
        }
    }
}
