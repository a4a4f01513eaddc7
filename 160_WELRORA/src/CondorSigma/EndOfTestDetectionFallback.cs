/*
 * Describes a fallback end-of-test detection made of a force difference, a flag for the
 * clean-surface move and that move's parameters. It builds its settings view, deep-copies itself
 * and supplies sample instances. It round-trips through XML: ReadXml seeds default clean-surface
 * parameters, accepts legacy elements without using them, and hands the nested
 * CleanSurfaceParameters element to that class's own reader. Equality and hashing cover all three
 * values, and ToString lists the clean-surface parameters only when the move is enabled.
 */
using System;
using System.Windows;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma;

public class EndOfTestDetectionFallback : IEndOfTestDetection, ICloneable, IXmlSerializable, IEquatable<EndOfTestDetectionFallback> {

    public double ForceDifference { get; set; }
    public bool EnableCleanSurface { get; set; }
    public CleanSurfaceParameters CleanSurfaceParameters { get; set; }

    /// <summary>
    /// The parameters are copied through their own Clone, so the copy can be changed without
    /// touching the original; a null stays null.
    /// </summary>
    public object Clone()
    => new EndOfTestDetectionFallback() {
        ForceDifference = this.ForceDifference,
        EnableCleanSurface = this.EnableCleanSurface,
        CleanSurfaceParameters = this.CleanSurfaceParameters?.Clone() as CleanSurfaceParameters
    };

    /// <summary>
    /// A new control is built on every call and is given this instance.
    /// </summary>
    public UIElement GetUIElementEndOfTestDetection() {
        return new UserControlEndOfTestDetectionFallback(this);
    }

    /// <summary>
    /// The two samples differ in force difference and in clean-surface defaults: 0.001 and 0 here,
    /// and 0.0005 and 0.0001 in the overload.
    /// </summary>
    public static EndOfTestDetectionFallback GetEndOfTestDetectionSample()
    => new EndOfTestDetectionFallback() {
        ForceDifference = 0,
        EnableCleanSurface = false,
        CleanSurfaceParameters = new CleanSurfaceParameters() {
            MovementSpeed = 0.001,
            MovementDistance = 0
        }
    };

    public static EndOfTestDetectionFallback GetEndOfTestDetectionSample(double difference)
    => new EndOfTestDetectionFallback() {
        ForceDifference = difference,
        EnableCleanSurface = false,
        CleanSurfaceParameters = new CleanSurfaceParameters() {
            MovementSpeed = 0.0005,
            MovementDistance = 0.0001
        }
    };

    public XmlSchema GetSchema() => null;

    public void ReadXml(XmlReader reader) {
        // The parameters are seeded before reading, so data without a CleanSurfaceParameters
        // element ends up with these values; ForceDifference and EnableCleanSurface are not reset
        // and keep whatever they held.
        this.CleanSurfaceParameters = new CleanSurfaceParameters() {
            MovementSpeed = 0.0005,
            MovementDistance = 0.0001
        };

        while (reader.Read()) {
            switch (reader.NodeType) {
            case XmlNodeType.Element: {
                    if (reader.IsEmptyElement) break;

                    string _elementName = reader.Name;
                    switch (_elementName) {
                    case "EndOfTestDetectionType": { // still have this entry in some data, but we never went to production with those and hence we always have the default value here anyway (ForceBased)
                            EnEndOfTestDetectionTypes endOfTestDetectionType = EnEndOfTestDetectionTypes.ForceBased;
                            // TryParse never throws, so any text is accepted here, and the result
                            // is discarded.
                            Enum.TryParse(reader.ReadString(), false, out endOfTestDetectionType);
                            break;
                        }

                    case "OvertravelDistance": { // still have this entry in some data, but value here was never used
                            Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        }

                    case "FallBackPercentage": { // still have this entry in some data, but value here was never used
                            // The value is parsed with the current culture and discarded, but text
                            // that is not a number or lies outside 0–255 still throws.
                            Byte.Parse(reader.ReadString());
                            break;
                        }

                    case "ForceDifference": {
                            ForceDifference = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        }

                    case "EnableCleanSurface": {
                            EnableCleanSurface = Boolean.Parse(reader.ReadString());
                            break;
                        }

                    case "CleanSurfaceParameters": {
                            // A fresh object's ReadXml first resets speed to 0.001 and distance to
                            // 0, replacing the seeded 0.0005 and 0.0001 for any value the element
                            // lacks.
                            var cleanSurfaceParameters = new CleanSurfaceParameters();
                            // The nested reader stops on </CleanSurfaceParameters> without
                            // consuming it; this loop's next Read moves past it, so that tag never
                            // reaches the EndElement case below.
                            cleanSurfaceParameters.ReadXml(reader);
                            this.CleanSurfaceParameters = cleanSurfaceParameters;
                            break;
                        }

                    default: {
                            XmlUtils.HandleUnhandledElement(reader, _elementName, this.GetType(), false);
                            break;
                        }
                    }
                    break;
                }

            case XmlNodeType.EndElement: {
                    // Leaves the enclosing end tag unconsumed for the caller.
                    return;
                }
            }
        }
    }

    public void WriteXml(XmlWriter writer) {
        writer.WriteElementString("ForceDifference", ForceDifference.ToString("R", CultureInfo.InvariantCulture));
        // The boolean is written as True or False, which Boolean.Parse in ReadXml accepts.
        writer.WriteElementString("EnableCleanSurface", EnableCleanSurface.ToString(CultureInfo.InvariantCulture));
        // A null parameters object is simply not written; reading that data back gives the seeded
        // defaults, not null.
        if (this.CleanSurfaceParameters is not null) {
            writer.WriteStartElement("CleanSurfaceParameters");
            this.CleanSurfaceParameters.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    public bool Equals(EndOfTestDetectionFallback other) {
        // other must not be null, because it is dereferenced directly.
        if (this.ForceDifference != other.ForceDifference) {
            return false;
        }

        if (this.EnableCleanSurface != other.EnableCleanSurface) {
            return false;
        }

        if (!Utils.Equals(this.CleanSurfaceParameters, other.CleanSurfaceParameters)) {
            return false;
        }

        return true;
    }

    public override bool Equals(object other) {
        if (!(other is EndOfTestDetectionFallback)) {
            return false;
        }
        return Equals((EndOfTestDetectionFallback)other);
    }


    public override int GetHashCode() {
        int hashCode = this.ForceDifference.GetHashCode()
            ^ this.EnableCleanSurface.GetHashCode();

        // A null parameters object adds nothing to the hash.
        if (this.CleanSurfaceParameters is not null) {
            hashCode ^= this.CleanSurfaceParameters.GetHashCode();
        }
        return hashCode;
    }

    public override string ToString() {
        var f = new FormatterForceToUserPreference();
        var sb = new StringBuilder();
        // Non-breaking spaces keep each label and its value on one line when the text wraps.
        sb.AppendLine(String.Format(
            CultureInfo.InvariantCulture,
            "Force difference :\u00A0{0} {1}",
            f.Convert(this.ForceDifference, typeof(String), null, UnitForcePreset.Culture),
            UnitForcePreset.UnitInBrackets
        ));

        sb.Append(String.Format(
            CultureInfo.InvariantCulture,
            "Enable clean surface :\u00A0{0}",
            this.EnableCleanSurface.ToString()
        ));
        if (this.EnableCleanSurface && this.CleanSurfaceParameters is not null) {
            sb.AppendLine();
            sb.Append(this.CleanSurfaceParameters.ToString());
        }

        return sb.ToString();
    }
}
