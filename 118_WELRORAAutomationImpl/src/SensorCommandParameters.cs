/*
 * Describes a sensor-change step in an automation program: which sensor interface type to use, the
 * force range and a preferred serial number. The constructor marks the command type as Sensor.
 * ReadXml and WriteXml store these fields as child elements of an element named after the runtime
 * type, writing the type as an assembly-qualified name and the force range in invariant round-trip
 * form. ToString builds a user-facing line with the range converted to the user's force unit, and
 * Equals compares the three sensor fields.
 */
using System;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl {
  public class SensorCommandParameters : BaseAutomationCommandParameters, ISensorCommandParameters, IAutomationCommandParameters, IEquatable<SensorCommandParameters> {
    private Type _SensorType;
    private double _ForceRange;
    private string _PreferredSensorSerialNumber;
    public Type SensorType {
      get {
        return this._SensorType;
      }
      set {
        if (this._SensorType != value) {
          this._SensorType = value;
          this.OnPropertyChanged("SensorType");
        }
      }
    }

    public double ForceRange {
      get {
        return this._ForceRange;
      }
      set {
        if (this._ForceRange != value) {
          this._ForceRange = value;
          this.OnPropertyChanged("ForceRange");
        }
      }
    }

    public string PreferredSensorSerialNumber {
      get {
        return this._PreferredSensorSerialNumber;
      }
      set {
        if (this._PreferredSensorSerialNumber != value) {
          this._PreferredSensorSerialNumber = value;
          this.OnPropertyChanged("PreferredSensorSerialNumber");
        }
      }
    }

    /// <summary>
    /// Sets CommandType after the base constructor, so a new instance carries Sensor unless the XML
    /// it reads says otherwise.
    /// </summary>
    public SensorCommandParameters()
      : base() {
      this.CommandType = ENAutomationCommandTypes.Sensor;
    }

    public override void ReadXml(System.Xml.XmlReader reader) {
      while (reader.Read()) {
        switch (reader.NodeType) {
          case XmlNodeType.Element:
            switch(reader.Name)
            {
              case "CommandType":
                // ParseCommandTypes comes from the base class and turns the stored text back into
                // an ENAutomationCommandTypes value.
                this.CommandType = ParseCommandTypes(reader.ReadString());
                break;

              case "SensorType":
                // WriteXml writes SensorType only when it is non-null, so if the element is
                // missing, SensorType stays null on reading.
                string typeName = reader.ReadString();
                // attempt to read as fully qualified name. (1.9 version)
                this.SensorType = Type.GetType(typeName);
                if (this.SensorType == null) {
                  // not a fully qualified name? Perhaps this is a legacy automation file. Attempt to check for legacy name
                  this.SensorType = AutomationImplUtils.LegacyPartialSensorTypeNameToSensorType(typeName);
                }
                break;

              case "ForceRange":
                // Invariant culture matches WriteXml, so a value such as 2.5 reads the same on a
                // machine that uses a decimal comma.
                this.ForceRange = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case "PreferredSensorSerialNumber":
                // ReadString on an empty element returns an empty string, not null.
                this.PreferredSensorSerialNumber = reader.ReadString();
                break;
            }

            break;
          case XmlNodeType.EndElement:
            if(reader.Name == this.GenericRootElementName)
            {
              return;
            }
            break;
          default:
            break;
        }
      }
    }

    public override void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement(this.GetType().Name);
      writer.WriteElementString("CommandType", this.CommandType.ToString());
      if (this.SensorType != null) {
        writer.WriteElementString("SensorType", this.SensorType.AssemblyQualifiedName);
      }
      // The R format keeps enough digits for double.Parse to return the same double.
      writer.WriteElementString("ForceRange", this.ForceRange.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("PreferredSensorSerialNumber", this.PreferredSensorSerialNumber);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Any SensorType other than IShearSensor, null included, is shown as a pull sensor. The range
    /// text and unit come from the user's force preset.
    /// </summary>
    public override string ToString() {
      WELRORA.UtilsManaged.FormatterForceToUserPreference formatter = new FormatterForceToUserPreference();
      string sensorType;
      if (this.SensorType == typeof(IShearSensor)) {
        sensorType = "Shear sensor";
      } else {
        sensorType = "Pull sensor";
      }

      return string.Format("Change sensor, serial Nr: '{0}', type: {1}," + Environment.NewLine + "force range: {2} {3}",
      this.PreferredSensorSerialNumber, sensorType,
      formatter.Convert(this.ForceRange, typeof(double), null, WELRORA.UtilsManaged.UnitForcePreset.Culture),
      WELRORA.UtilsManaged.UnitForcePreset.UnitInBrackets);
    }

    /// <summary>
    /// CommandType is not compared, and other must not be null.
    /// </summary>
    public bool Equals(SensorCommandParameters other) {
      if (this.SensorType != other.SensorType) {
        return false;
      }
      if (this.ForceRange != other.ForceRange) {
        return false;
      }
      if (this.PreferredSensorSerialNumber != other.PreferredSensorSerialNumber) {
        return false;
      }
      return true;
    }
  }
}
