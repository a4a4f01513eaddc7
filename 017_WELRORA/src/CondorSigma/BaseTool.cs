using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using System.Windows;
using System.Globalization;
using System.Xml.Schema;
using System.Reflection;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SensorAssemblies;
using static System.Globalization.CultureInfo;

namespace WELRORA.CondorSigma
{
  /// <summary>Base class for all tools for use in conjunction with <see cref="SensorTweezer"/></summary>
  public class BaseTool : SimpleINotifyPropertyChangedImplementation, ITool, ISupportsReportConfiguration, ISupportsSanityCheck, IXmlSerializable, IEquatable<BaseTool>
  {
    /// <summary>Root element name in xml file tweezer.xml, to be read by GetAllTools()</summary>
    internal const string GenericRootElementName = "Tool";

    /// <summary>Type of tool for reporting</summary>
    public virtual string ToolType { get { return ""; } }
    /// <summary>Type of tool</summary>
    public string Type { get { return GetType().Name; } }

    /// <summary>Name of tool for reporting, e.g. Sonicator</summary>
    private string _name;
    /// <summary>Name of tool for reporting, e.g. Sonicator</summary>
    public string Name
    {
      get { return _name; }
      set { _name = value; OnPropertyChanged("Name"); }
    }

    /// <summary>Maximum force</summary>
    private double _maxValue;
    /// <summary>Maximum force that this tool can exert, measured in newtons</summary>
    public double MaxValue
    {
      get { return _maxValue; }
      set
      {
        if (_maxValue != value)
        {
          _maxValue = value;
          OnPropertyChanged("MaxValue");
        }
      }
    }

    /// <summary>Force threshold for collision detection</summary>
    private double _collisionDetectForce;
    /// <summary>Force, measured in newton, above which a collission is detected</summary>
    /// <remarks>not implemented by all tools</remarks>
    public double CollisionDetectForce
    {
      get { return _collisionDetectForce; }
      set
      {
        if (_collisionDetectForce != value)
        {
          _collisionDetectForce = value;
          OnPropertyChanged("CollisionDetectForce");
        }
      }
    }

    /// <summary>Force, defined as 50gf, below which sanity checks on <see cref="CollisionDetectForce"/> are skipped</summary>
    internal static double ThresholdForceBelowWhichSanityChecksOnCollisionDetectAreSkipped { get { return SiUnitsBase.FromGramForce(50); } }

    /// <summary>Width of tip of the tool. This can be chisel width or hook width</summary>
    private double _width;
    /// <summary>Width of tip of the tool. This can be chisel width or hook width, the distance from End point of the tweezer and the end point of the chisel</summary>
    public double Width
    {
      get { return _width; }
      set
      {
        if (_width != value)
        {
          _width = value;
          OnPropertyChanged("Width");
        }
      }
    }

    /// <summary>Depth of tip of the tool. This can be chisel depth or hook depth</summary>
    private double _depth;
    /// <summary>Depth of tip of the tool. This can be chisel depth or hook depth, the distance from End point of the tweezer to the end point of the chisel</summary>
    public double Depth
    {
      get { return _depth; }
      set
      {
        if (_depth != value)
        {
          _depth = value;
          OnPropertyChanged("Depth");
        }
      }
    }

    /// <summary>Constructor for the <see cref="BaseTool"/></summary>
    public BaseTool() { }

    /// <summary>Constructor for the <see cref="BaseTool"/></summary>
    public BaseTool(BaseTool p)
    {
      if (p == null)
      {
        return;
      }

      // Same-type copies are rejected; this constructor only transforms between tool types and
      // carries Name, MaxValue and CollisionDetectForce, so Width and Depth keep their defaults.
      if (p.GetType() == GetType())
      {
        throw new CopyCtorDoesNotImplementDeepCopy("Copy ctor not suitable for copying, transforming only");
      }

      Name = p.Name;
      MaxValue = p.MaxValue;
      CollisionDetectForce = p.CollisionDetectForce;
    }

    /// <summary>obtains the <see cref="UserControlToolInfo"/></summary>
    /// <param name="displayLevel">Level of information to be shown</param>
    /// <param name="allowEditing">whether editing is allowed or not</param>
    public virtual UIElement GetUIElementToolInfo(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true)
    {
      return new UserControlToolInfo(this, userRightsEvaluator, displayLevel, allowEditing);
    }

    public virtual UIElement UserControlToolEditProperties
    {
      // Edit view at display level 2 with editing allowed.
      get { return new UserControlToolInfo(this, UserRightsEvaluatorSimple.Create_UserRightsEvaluatorWELRORAUser(null), 2, true); }
    }

    public virtual string ImageExplainWidthAndDepth
    {
      get
      {
        // Only the exact name "Chisel" selects the chisel image; any other name, including null,
        // shows the hook.
        if (Name == "Chisel") return @"..\Resources\chisel.png";
        else return @"..\Resources\hook.png";
      }
    }

    /// <summary>Enforce a sane value for collision detect force</summary>
    protected void enForceSanity()
    {
      // Zero counts as unset and defaults to a tenth of MaxValue, e.g. MaxValue 5 N gives 0.5 N.
      // The early return skips the clamp below.
      if (CollisionDetectForce == 0)
      {
        CollisionDetectForce = MaxValue / 10;
        return;
      }
      //we set the CollisionDetectForce > MaxValue force to MaxValue, 
      // but only if MaxValue> ThresholdForceBelowWhichSanityChecksOnCollisionDetectAreSkipped 
      if (CollisionDetectForce > MaxValue && MaxValue > ThresholdForceBelowWhichSanityChecksOnCollisionDetectAreSkipped)
      {
        Trace.WriteLine(String.Format(InvariantCulture, "{0} applied (CollisionDetectForce = {1} [N] > MaxValue = {2} [N])", Utils45.GetNameOfCallingFunction(), CollisionDetectForce, MaxValue));
        CollisionDetectForce = MaxValue;
      }
    }

    /// <summary>Sanity check</summary>
    public virtual void SanityCheck()
    {
    }

    /// <summary>Writes configuration to <paramref name="writer"/></summary>
    public virtual void ReportConfiguration(XmlWriter writer)
    {
      writer.WriteElementString("Name", Name);
    }

    /// <summary>Schema for XmlSerilization of <see cref="BaseTool"/></summary>
    public XmlSchema GetSchema() { return null; }


    /// <summary>Reads from <paramref name="reader"/></summary>
    protected bool ReadXMLElement(string elementName, XmlReader reader)
    {
      switch (elementName)
      {
        // The version is consumed and discarded so it is not treated as an unhandled element.
        case "AssemblyVersion": reader.ReadString(); return true;
        case "Name": Name = reader.ReadString(); return true;
        case "MaxValue": MaxValue = double.Parse(reader.ReadString(), InvariantCulture); return true;
        // Both element names fill CollisionDetectForce.
        case "ToolProtectForceLimit":
        case "CollisionDetectForce": CollisionDetectForce = double.Parse(reader.ReadString(), InvariantCulture); return true;
        // The tool element holds a force vector here, and its smallest component becomes the
        // collision threshold, e.g. (2, 1.5, 3) gives 1.5.
        case "ToolprotectParameters":
          {
            var tpp = new ForceVector(); tpp.ReadXml(reader);
            CollisionDetectForce = Math.Min(tpp.X, Math.Min(tpp.Y, tpp.Z));
          }
          return true;
        case "Width": Width = double.Parse(reader.ReadString(), InvariantCulture); return true;
        case "Depth": Depth = double.Parse(reader.ReadString(), InvariantCulture); return true;
        // Unknown elements go to XmlUtils, and false tells the caller nothing was stored.
        default: XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true); return false;
      }
    }

    /// <summary>Reads from <paramref name="reader"/></summary>
    public virtual void ReadXml(XmlReader reader)
    {
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            // Empty elements are skipped, so an empty Name element leaves Name unchanged.
            if (!reader.IsEmptyElement)
            {
              string elementName = reader.Name;
              ReadXMLElement(elementName, reader);
            }
            break;
          // The first EndElement reached here is taken as the close of the tool element; sanity is
          // enforced only once all values are read.
          case XmlNodeType.EndElement: enForceSanity(); return;
        }
      }
    }

    /// <summary>Writes to <paramref name="writer"/></summary>
    public virtual void WriteXml(XmlWriter writer)
    {
      // Writing mutates this instance first, so saved values already satisfy the collision-force
      // rules.
      enForceSanity();
      writer.WriteElementString("AssemblyVersion", Assembly.GetAssembly(GetType()).GetName().Version.ToString());

      // A null Name is omitted, and reading such a file leaves Name null.
      if (Name != null)
      {
        writer.WriteElementString("Name", Name);
      }
      // The round-trip format with the invariant culture lets ReadXMLElement parse back the
      // identical double whatever the machine culture.
      writer.WriteElementString("MaxValue", MaxValue.ToString("R", InvariantCulture));
      writer.WriteElementString("CollisionDetectForce", CollisionDetectForce.ToString("R", InvariantCulture));
      writer.WriteElementString("Width", Width.ToString("R", InvariantCulture));
      writer.WriteElementString("Depth", Depth.ToString("R", InvariantCulture));
    }

    /// <summary>Returns true if <paramref name="other"/> is equal to this instance</summary>
    public bool Equals(BaseTool other)
    {
      if (ReferenceEquals(other, null)) return false;
      // Doubles are compared exactly, so values match only if bit-identical, as after an XML round
      // trip.
      if (Name != other.Name) return false;
      if (MaxValue != other.MaxValue) return false;
      if (CollisionDetectForce != other.CollisionDetectForce) return false;
      if (Width != other.Width) return false;
      if (Depth != other.Depth) return false;
      return true;
    }
    /// <summary>Returns true if <paramref name="other"/> is equal to this instance</summary>
    public override bool Equals(object other)
    {
      if (!(other is BaseTool)) return false;
      return Equals((BaseTool)other);
    }
    /// <summary>GetHashCode</summary>
    public override int GetHashCode()
    {
      // XOR of the field hashes keeps equal tools hashing equal; a null Name contributes nothing.
      int result = 0;
      if (Name != null) result ^= Name.GetHashCode();
      result ^= MaxValue.GetHashCode();
      result ^= CollisionDetectForce.GetHashCode();
      result ^= Width.GetHashCode();
      result ^= Depth.GetHashCode();
      return result;
    }

    /// <summary>Returns string representation of this instance</summary>
    public override string ToString()
    {
      var sb = new StringBuilder();
      // A null Name leaves the first field empty; forces get two decimals padded to seven
      // characters, e.g. 12.5 gives "  12.50".
      if (Name != null) sb.AppendFormat("'{0}'", Name.PadRight(10));
      sb.Append(';');
      sb.Append(MaxValue.ToString("F2", InvariantCulture).PadLeft(7)); sb.Append(';');
      sb.Append(CollisionDetectForce.ToString("F2", InvariantCulture).PadLeft(7)); sb.Append(';');
      sb.Append(Width); sb.Append(';');
      sb.Append(Depth);
      return sb.ToString();
    }
  }

  /// <summary>Connects tool QualificationInformation and a tweezer (each identified with its serial number)</summary>
  public class ToolWithTweezerInfo : BaseTool, IHasTweezer, IEquatable<ToolWithTweezerInfo>
  {
    public override string ToolType { get { return "Tweezer"; } }

    /// <summary>serial number corresponding tweezer</summary>
    private string _serialNoCorrespondingTweezer;
    /// <summary>serial number corresponding tweezer</summary>
    public string SerialNoCorrespondingTweezer
    {
      get { return _serialNoCorrespondingTweezer; }
      set { _serialNoCorrespondingTweezer = value; OnPropertyChanged("SerialNoCorrespondingTweezer"); }
    }

    public ToolWithTweezerInfo() { }

    public ToolWithTweezerInfo(BaseTool p) : base(p) { }

    public ToolWithTweezerInfo(ToolWithTweezerInfo p) : base(p)
    {
      SerialNoCorrespondingTweezer = p.SerialNoCorrespondingTweezer;
    }

    public static ToolWithTweezerInfo Convert(ITool tool)
    {
      if (tool is ToolWithTweezerInfo) return new ToolWithTweezerInfo(tool as ToolWithTweezerInfo);
      // Any other tool is transformed through the BaseTool copy constructor; an ITool that is not
      // a BaseTool passes null and yields an empty tool.
      return new ToolWithTweezerInfo(tool as BaseTool);
    }

    #region Implements "ISupportsUIElementEdit"

    public override UIElement UserControlToolEditProperties { get { return new UserControlEditToolWithTweezerInfoProperties(this); } }
    #endregion

    #region Implements "ISupportsSanityCheck"
    /// <summary>Sanity checks</summary>
    public override void SanityCheck()
    {
      base.SanityCheck();
      // Both null and empty serial numbers are reported as a sanity error.
      if (string.IsNullOrEmpty(SerialNoCorrespondingTweezer))
      {
        Utils.ReportError(new SanityException("The tool should identify the serial number of the corresponding tweezer"));
      }
    }

    public override void ReportConfiguration(XmlWriter writer)
    {
      base.ReportConfiguration(writer);
      // An empty serial number is left out of the report, while WriteXml still writes it and omits
      // only null.
      if (!string.IsNullOrEmpty(SerialNoCorrespondingTweezer)) writer.WriteElementString("SerialNoCorrespondingTweezer", SerialNoCorrespondingTweezer);
    }
    #endregion

    #region Implements "IEquatable<ToolWithTweezerInfo>"
    public bool Equals(ToolWithTweezerInfo other)
    {
      // A null other fails in the base comparison before the serial number is read.
      if (!base.Equals((BaseTool)other)) return false;
      if (SerialNoCorrespondingTweezer != other.SerialNoCorrespondingTweezer) return false;
      return true;
    }
    #endregion Implements "IEquatable<ToolWithTweezerInfo>"

    #region implements "IXMLSerializable

    public override void ReadXml(XmlReader reader)
    {
      while (reader.Read())
      {
        // A FormatException from a malformed number is handled per element and reading carries on;
        // the affected property keeps its previous value.
        try
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              if (!reader.IsEmptyElement)
              {
                string elementName = reader.Name;
                switch (elementName)
                {
                  case "SerialNoCorrespondingTweezer": SerialNoCorrespondingTweezer = reader.ReadString(); break;
                  // Every element other than the serial number goes through the shared BaseTool
                  // element reader.
                  default: ReadXMLElement(elementName, reader); break;
                }
              }
              break;
            case XmlNodeType.EndElement:
              enForceSanity();
              return;
          }
        } catch (FormatException fex) { Utils.HandleException(fex, false); }
      }
    }

    public override void WriteXml(XmlWriter writer)
    {
      base.WriteXml(writer);
      if (SerialNoCorrespondingTweezer != null) writer.WriteElementString("SerialNoCorrespondingTweezer", SerialNoCorrespondingTweezer);
    }

    #endregion implements "IXMLSerializable

    public override bool Equals(object other)
    {
      if (!(other is ToolWithTweezerInfo)) return false;
      return Equals((ToolWithTweezerInfo)other);
    }
    public override int GetHashCode()
    {
      int result = base.GetHashCode();
      // The serial number is folded into the base hash, matching the extra field checked in
      // Equals.
      if (SerialNoCorrespondingTweezer != null) result ^= SerialNoCorrespondingTweezer.GetHashCode();
      return result;
    }
    public override string ToString()
    {
      var sb = new StringBuilder();
      sb.Append(base.ToString());
      sb.Append(';');
      // The separator is always added, so a null serial number leaves an empty last field.
      if (SerialNoCorrespondingTweezer != null) sb.Append(SerialNoCorrespondingTweezer.ToString());
      return sb.ToString();
    }
  }
}
