/*
 * Holds the settings of a test step in an automation program: semi-automatic mode, repeat count,
 * picture mode, correlation factor and export flag. Four static Latest fields remember the last
 * values set on any instance, and the constructor seeds each new instance from them, so
 * consecutive steps start with the previous step's choices. ReadXml and WriteXml keep the values
 * as child elements with culture-independent numbers. ToString summarizes them and Equals compares
 * the five settings.
 */
using System;
using System.Xml;

namespace WELRORA.AutomationImpl {
  public class TestCommandParameters : BaseAutomationCommandParameters, ITestCommandParameters, IAutomationCommandParameters , IEquatable<TestCommandParameters> {
    /// <summary>
    /// These static fields are shared by every instance in the process and are updated by the
    /// setters of the matching properties, including when ReadXml assigns them. For example, after
    /// a step with Repeat 5 is loaded, the next new TestCommandParameters starts with Repeat 5.
    /// </summary>
    private static bool LatestSemiAutomatic = false;
    private static int LatestRepeat = 1;
    private static ENPictureModes LatestPictureMode = ENPictureModes.None;
    private static double LatestCorrelationFactor = 1;
    private bool _SemiAutomatic;
    public  bool SemiAutomatic {
      get {
        return this._SemiAutomatic;
      }
      set {
        bool newValue = value;
        if (newValue != this._SemiAutomatic) {
          this._SemiAutomatic = newValue;
          LatestSemiAutomatic = newValue;
          this.OnPropertyChanged("SemiAutomatic");
        }
      }
    }

    private int _Repeat = 1;
    public int Repeat {
      get {
        return this._Repeat;
      }
      set {
        int newValue = value;
        if (newValue != this._Repeat) {
          this._Repeat = newValue;
          LatestRepeat = newValue;
          this.OnPropertyChanged("Repeat");
        }
      }
    }

    private ENPictureModes _PictureMode;
    public ENPictureModes PictureMode {
      get {
        return this._PictureMode;
      }
      set {
        if (value != this._PictureMode) {
          this._PictureMode = value;
          LatestPictureMode = value;
          this.OnPropertyChanged("PictureMode");
        }
      }
    }

    private double _CorrelationFactor = 1;
    public double CorrelationFactor {
      get {
        return this._CorrelationFactor;
      }
      set {
        if (value != this._CorrelationFactor) {
          this._CorrelationFactor = value;
          LatestCorrelationFactor = value;
          this.OnPropertyChanged("CorrelationFactor");
        }
      }
    }
    /// <summary>
    /// Export has no static memory, so every new instance starts with true.
    /// </summary>
    private bool _export = true;
    public bool Export {
      get {
        return this._export;
      }
      set {
        if (this._export != value) {
          this._export = value;
          this.OnPropertyChanged("Export");
        }
      }
    }

    public TestCommandParameters()
      : base() {
      // SemiAutomatic false and Repeat 1 equal the field defaults, so these assignments change
      // nothing and raise no event; the Latest values below decide the starting state.
      this.SemiAutomatic = false;
      this.Repeat = 1; // because of possibility new programs are created after blank setting...
      this.CommandType = ENAutomationCommandTypes.Test;
      // Assigning through the setters writes the same values back into the Latest fields, which
      // leaves them unchanged.
      this.PictureMode = TestCommandParameters.LatestPictureMode;
      this.SemiAutomatic = TestCommandParameters.LatestSemiAutomatic;
      this.Repeat = LatestRepeat;
      this.CorrelationFactor = LatestCorrelationFactor;
    }

    public override void ReadXml(System.Xml.XmlReader reader) {
      while (reader.Read()) {
        switch (reader.NodeType) {
          case XmlNodeType.Element:
            switch(reader.Name)
            {
              case "CommandType":
                this.CommandType = ParseCommandTypes(reader.ReadString());
                break;
              case "SemiAutomatic":
                this.SemiAutomatic = bool.Parse(reader.ReadString());
                break;

              case "Repeat":
                this.Repeat = int.Parse(reader.ReadString());
                break;

              case "PictureMode":
                // Enum.Parse expects a member name as written by PictureMode.ToString in WriteXml;
                // unknown text throws.
                this.PictureMode = (ENPictureModes)(Enum.Parse(typeof(ENPictureModes), reader.ReadString()));
                break;

              case "CorrelationFactor":
                // Invariant culture pairs with the R format in WriteXml, so a value such as 0.95
                // round-trips exactly under any system locale.
                this.CorrelationFactor = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;

              case "Export":
                this.Export = bool.Parse(reader.ReadString());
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
      // bool ignores the culture argument and always yields True or False.
      writer.WriteElementString("SemiAutomatic", this.SemiAutomatic.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("Repeat", this.Repeat.ToString());
      writer.WriteElementString("PictureMode", this.PictureMode.ToString());
      // localized setting gaat fout. Gewoon number to string zonder locale invloed 
      writer.WriteElementString("CorrelationFactor", this.CorrelationFactor.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("Export", Export.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteEndElement();
    }
    /// <summary>
    /// CorrelationFactor is not part of this summary.
    /// </summary>
    public override string ToString() {
      return string.Format("Test parameters, semi: {0}, repeat: {1}, picture mode: {2}, export: {3}",
           this.SemiAutomatic, this.Repeat, this.PictureMode, Export); ;
    }

    /// <summary>
    /// CommandType is not compared, and other must not be null.
    /// </summary>
    public bool Equals(TestCommandParameters other) {
      if (this.SemiAutomatic != other.SemiAutomatic) {
        return false;
      }
      if (this.Repeat != other.Repeat) {
        return false;
      }
      if (this.PictureMode != other.PictureMode) {
        return false;
      }
      if (this.CorrelationFactor != other.CorrelationFactor)
        return false;
      if (this.Export != other.Export)
        return false;
      return true;
    }
  }
}
