/*
 * Holds the speed and distance of the clean-surface move and raises change notification when
 * either one changes. Both are read and written as XML child elements in invariant culture.
 * ReadXml resets both values, fills them from known elements, and parses and discards legacy
 * elements so older data still loads. WriteXml emits only the two current values. Equality,
 * hashing and the text summary use just these two values.
 */
using System;
using System.Windows;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma {
    public class CleanSurfaceParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<CleanSurfaceParameters>, ICloneable {

        /// <summary>
        /// A new instance starts at 0.1, but ReadXml resets the speed to 0.001 before reading, so
        /// data without a MovementSpeed element yields 0.001, not 0.1.
        /// </summary>
        double _movementSpeed = 0.1;
        /// <summary>
        /// in mm/sec
        /// </summary>
        public double MovementSpeed {
            get {
                return this._movementSpeed;
            }
            set {
                // The comparison is exact, so the event fires only on a real change; setting the
                // same value again notifies no one.
                if (this._movementSpeed != value) {
                    this._movementSpeed = value;
                    OnPropertyChanged(nameof(MovementSpeed));
                }
            }
        }

        double _movementDistance;
        /// <summary>
        /// Movement distance once surface has been detected/feeler has touched surface
        /// </summary>
        public double MovementDistance {
            get {
                return this._movementDistance;
            }
            set {
                if (this._movementDistance != value) {
                    this._movementDistance = value;
                    OnPropertyChanged(nameof(MovementDistance));
                }
            }
        }

        /// <summary>
        /// Both unit strings are read from the presets on every access, so they follow the current
        /// preset rather than a value captured at construction.
        /// </summary>
        public string DistanceUnit => UnitLengthPreset.Unit;
        public string SpeedUnit => UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;

        /// <summary>
        /// This is a shallow copy, but both values are doubles, so the clone holds its own copies
        /// of them.
        /// </summary>
        public object Clone()
        => MemberwiseClone();

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader) {
            // The defaults are applied before the loop, so any element missing from the data
            // leaves these values rather than earlier ones.
            MovementSpeed = 0.001;
            MovementDistance = 0;

            while (reader.Read()) {
                switch (reader.NodeType) {
                case XmlNodeType.Element: {
                        // An empty element such as <MovementSpeed/> has no text to parse, so it is
                        // skipped and the current value is kept.
                        if (reader.IsEmptyElement) break;

                        string _elementName = reader.Name;
                        switch (_elementName) {
                        case "UseMachineMaxSpeed": {
                                // Legacy elements are still parsed, so malformed text throws a
                                // FormatException even though the result is thrown away.
                                Boolean.Parse(reader.ReadString()); // value no longer used
                                break;
                            }

                        case "Velocity": {
                                var v = new Velocity();
                                v.ReadXml(reader);
                                // velocity no longer used, but we need to read it in to avoid problems
                                break;
                            }

                        case "IncludeInGraph": {
                                Boolean.Parse(reader.ReadString()); // value no longer used
                                break;
                            }

                        case "MovementSpeed": {
                                MovementSpeed = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); // in mm/s
                                break;
                            }

                        case "MovementDistance": {
                                this.MovementDistance = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            }

                        default: {
                                // Unknown elements go to the shared handler; false is the same
                                // throwException flag that DetermineSlope passes by name.
                                XmlUtils.HandleUnhandledElement(reader, _elementName, GetType(), false);
                                break;
                            }
                        }

                        break;
                    }

                case XmlNodeType.EndElement: {
                        // Returns at the enclosing element's end tag and leaves it for the caller
                        // to consume.
                        return;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer) {
            // The "R" round-trip format with invariant culture lets Double.Parse in ReadXml get
            // back the identical double, written with a dot as separator in any locale.
            writer.WriteElementString("MovementSpeed", MovementSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MovementDistance", this.MovementDistance.ToString("R", CultureInfo.InvariantCulture));
        }

        public bool Equals(CleanSurfaceParameters other) {
            if (other is null) {
                return false;
            }

            if (this.MovementSpeed != other.MovementSpeed) {
                return false;
            }

            if (this.MovementDistance != other.MovementDistance) {
                return false;
            }

            return true;
        }

        public override bool Equals(object other) {
            if (!(other is CleanSurfaceParameters)) {
                return false;
            }
            return Equals((CleanSurfaceParameters)other);
        }


        /// <summary>
        /// XOR of both hashes keeps equal objects on equal hashes; swapped values, such as speed 1
        /// with distance 2 versus speed 2 with distance 1, hash alike.
        /// </summary>
        public override int GetHashCode() =>
             this.MovementSpeed.GetHashCode()
            ^ this.MovementDistance.GetHashCode();

        public override string ToString() {
            // Values are formatted by the user-preference length formatter in the preset culture,
            // while the surrounding text uses invariant culture; only the distance line ends with
            // a newline.
            var f = new FormatterLengthToUserPreference();
            var sb = new StringBuilder();
            sb.AppendLine(String.Format(
                CultureInfo.InvariantCulture,
                "Overtravel distance : {0} {1}",
                f.Convert(this.MovementDistance, typeof(String), null, UnitLengthPreset.Culture),
                UnitLengthPreset.UnitInBrackets
            ));
            sb.Append(String.Format(
               CultureInfo.InvariantCulture,
               "Overtravel speed : {0} [{1}/{2}]",
               f.Convert(this.MovementSpeed, typeof(String), null, UnitLengthPreset.Culture),
               UnitLengthPreset.Unit,
               UnitTimePreset.Unit
           ));
            return sb.ToString();
        }
    }
}
