/*
 * Carries the four settings of a surface detection command (landing force, landing velocity,
 * maximum move distance and move-up distance), with defaults in N, m/s and m. The class also moves
 * these settings through XML and display text. Each setter stores a new value and raises a
 * property change notification only when the value differs. WriteXml writes the command type and
 * the values in round-trip format with the invariant culture, and ReadXml parses them back with
 * the same culture until the base class's root element name closes. ToString converts the values
 * into the user's preferred units, and Equals compares the four values.
 */
namespace WELRORA.AutomationImpl {
  using System;
  using System.Globalization;
  using System.Xml;
  using WELRORA.UtilsManaged;

  /// <summary>
  /// parameters for detect surface automation command
  /// </summary>
  public class DetectSurfaceCommandParameters : BaseAutomationCommandParameters, IDetectSurfaceCommandParameters, IEquatable<DetectSurfaceCommandParameters> {
    private double _LandingForce = 0.1; // N
    private double _LandingVelocity = 0.0005; // m/s
    private double _MaxMoveDistance = 0.002; // m
    private double _MoveUpAfterSurfaceDetectDistance = 0.0001; // m

    public DetectSurfaceCommandParameters() {
      // Sets the command type so that a fresh instance already identifies as DetectSurface before
      // any XML is read.
      CommandType = ENAutomationCommandTypes.DetectSurface;
    }

    /// <summary>
    /// step force and detect move-stop -> surface
    /// </summary>
    public double LandingForce {
      get => _LandingForce;

      set {
        double val = value;
        // Assigning the current value raises nothing. NaN never equals itself, so assigning NaN
        // raises the notification on every set.
        if (val != _LandingForce) {
          _LandingForce = val;
          OnPropertyChanged("LandingForce");
        }
      }
    }

    /// <summary>
    /// step force and detect move-stop -> surface
    /// </summary>
    public double LandingVelocity {
      get => _LandingVelocity;

      set {
        double val = value;
        if (val != _LandingVelocity) {
          _LandingVelocity = val;
          OnPropertyChanged("LandingVelocity");
        }
      }
    }

    /// <summary>
    /// maximum move until surface is detected
    /// </summary>
    public double MaxMoveDistance {
      get => _MaxMoveDistance;

      set {
        double val = value;
        if (val != _MaxMoveDistance) {
          _MaxMoveDistance = val;
          OnPropertyChanged("MaxMoveDistance");
        }
      }
    }

    /// <summary>
    /// distance the stage moves up after surface detect
    /// </summary>
    public double MoveUpAfterSurfaceDetectDistance {
      get => _MoveUpAfterSurfaceDetectDistance;

      set {
        double val = value;
        if (val != _MoveUpAfterSurfaceDetectDistance) {
          _MoveUpAfterSurfaceDetectDistance = val;
          OnPropertyChanged("MoveUpAfterSurfaceDetectDistance");
        }
      }
    }

    public override void ReadXml(XmlReader reader) {
      while (reader.Read()) {
        switch (reader.NodeType) {
          case XmlNodeType.Element:
            switch (reader.Name) {
              case "CommandType":
                // A CommandType element read here overwrites the DetectSurface value set in the
                // constructor.
                CommandType = ParseCommandTypes(reader.ReadString());
                break;
              case "LandingForce":
                // Parsing with the invariant culture expects '.' as the decimal separator, which
                // matches what WriteXml produces, so the text reads the same under any machine
                // locale. Text that cannot be parsed throws FormatException.
                LandingForce = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "LandingVelocity":
                LandingVelocity = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "MaxMoveDistance":
                MaxMoveDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break; // m
              case "MoveUpAfterSurfaceDetectDistance":
                MoveUpAfterSurfaceDetectDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break; // m
            }
            break;
          case XmlNodeType.EndElement: // > Gets the node is an EndElement node.
            // Elements missing from the XML keep their current values, which are the field
            // initializers on a new instance.
            if (reader.Name == GenericRootElementName) {
              return;
            }
            break;
        }
      }
    }

    public override void WriteXml(XmlWriter writer) {
      writer.WriteStartElement(GetType().Name);
      writer.WriteElementString("CommandType", CommandType.ToString());
      writer.WriteElementString("LandingForce", LandingForce.ToString("R", CultureInfo.InvariantCulture)); // R: whenever parsed, ist restored to same value as before
      writer.WriteElementString("LandingVelocity", LandingVelocity.ToString("R", CultureInfo.InvariantCulture)); // R: whenever parsed, ist restored to same value as before
      writer.WriteElementString("MaxMoveDistance", MaxMoveDistance.ToString("R", CultureInfo.InvariantCulture)); // R: whenever parsed, ist restored to same value as before
      writer.WriteElementString("MoveUpAfterSurfaceDetectDistance", MoveUpAfterSurfaceDetectDistance.ToString("R", CultureInfo.InvariantCulture)); // R: whenever parsed, ist restored to same value as before
      writer.WriteEndElement();
    }

    public override string ToString() {
      var controller = new FormatterLengthToUserPreference();
      // The force goes through the force formatter, and the three length-based values share one
      // length formatter, each with its preset's culture.
      object str = new FormatterForceToUserPreference().Convert(LandingForce, typeof(double), null, UnitForcePreset.Culture);
      object str2 = controller.Convert(MaxMoveDistance, typeof(double), null, UnitLengthPreset.Culture);
      object str3 = controller.Convert(MoveUpAfterSurfaceDetectDistance, typeof(double), null, UnitLengthPreset.Culture);
      string unitInBrackets = UnitLengthPreset.UnitInBrackets;
      string unitInBrackets2 = UnitForcePreset.UnitInBrackets;
      // The velocity is passed through the length formatter, and its unit label is assembled as
      // [length unit/time unit] instead of being taken from a preset's bracketed unit.
      object str4 = controller.Convert(LandingVelocity, typeof(double), null, UnitLengthPreset.Culture);
      // Placeholders 0 to 7 pair each value with its unit label, and the from-surface value starts
      // on a new line.
      return string.Format("Detect surface, force: {0} {1}, speed: {2} {3}, max move: {4} {5}," + Environment.NewLine + "from surface: {6} {7}", str, unitInBrackets2, str4, "[" + UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit + "]", str2, unitInBrackets, str3, unitInBrackets);
    }

    public bool Equals(DetectSurfaceCommandParameters other) {
      // The cast to object makes this a plain reference null check, so no overloaded == is called.
      if ((object)other == null) {
        return false;
      }
      // Values are compared with exact double equality, and CommandType is not compared. NaN in
      // either instance makes the result false.
      if (LandingForce != other.LandingForce) {
        return false;
      }
      if (LandingVelocity != other.LandingVelocity) {
        return false;
      }
      if (MaxMoveDistance != other.MaxMoveDistance) {
        return false;
      }
      if (MoveUpAfterSurfaceDetectDistance != other.MoveUpAfterSurfaceDetectDistance) {
        return false;
      }
      return true;
    }
  }
}
