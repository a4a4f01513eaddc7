/*
 * Holds one parameter's statistical process control limits (MAX, USL, UCL, AGL, LCL, LSL, MIN)
 * plus the sigma multiple used for calculated control limits, and moves them to and from XML.
 * ReadXml resets the limits to their defaults and then fills them from child elements, accepting
 * several alternative element names and parsing and discarding some others. WriteXml emits only
 * the short names with round-trip number formatting, so a written set reads back to equal values.
 * Equality, hash code, copying and ToString all cover the same eight values, so a copy equals its
 * original.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
  public class SPCParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<SPCParameters>
  {
    public string GenericRootElementName = "SPCParameters";

    /// <summary>
    /// Limits default to infinities on both sides, so an unset limit never constrains a value; AGL
    /// defaults to 0.
    /// </summary>
    public double MAX { get; set; } = double.PositiveInfinity;
    /// <summary>
    /// Upper spec limit for this parameter
    /// </summary>
    public double USL { get; set; } = double.PositiveInfinity;
    public double UCL { get; set; } = double.PositiveInfinity;
    public double AGL { get; set; } = 0;
    public double LCL { get; set; } = double.NegativeInfinity;
    public double LSL { get; set; } = double.NegativeInfinity;
    public double MIN { get; set; } = double.NegativeInfinity;

    /// <summary>
    /// The default multiple of 3 is kept by ReadXml when the XML has no
    /// TimesSigmaForLimitCalculations element, because ReadXml resets only the limits.
    /// </summary>
    private int _timesSigmaForLimitCalculations = 3;
    public int TimesSigmaForLimitCalculations
    {
      get
      {
        return _timesSigmaForLimitCalculations;
      }
      set
      {
        // Notifies only on a real change; HelpTextCalculateControlLimits is announced too because
        // its text is built from this value, e.g. setting 4 makes it read "Avg ± 4 * s/√(N)".
        if (_timesSigmaForLimitCalculations != value)
        {
          _timesSigmaForLimitCalculations = value;
          OnPropertyChanged(nameof(TimesSigmaForLimitCalculations));
          OnPropertyChanged(nameof(HelpTextCalculateControlLimits));
        }
      }
    }

    /// <summary>
    /// Built anew on every get with no backing field, so bound views see changes only through the
    /// extra notification raised by the TimesSigmaForLimitCalculations setter.
    /// </summary>
    public string HelpTextCalculateControlLimits
    {
      get
      {
        return $"According to Avg ± {TimesSigmaForLimitCalculations} * s/√(N) (where s is an estimation for σ, the standard deviation)";
      }
    }

    /// <summary>
    /// Takes all eight values from original, so the result equals it under Equals; original's
    /// members are read directly, so it must not be null.
    /// </summary>
    public static SPCParameters CopySPCParameters(SPCParameters original)
    {
      SPCParameters newParameters = new SPCParameters()
      {
        MAX = original.MAX,
        USL = original.USL,
        UCL = original.UCL,
        AGL = original.AGL,
        LCL = original.LCL,
        LSL = original.LSL,
        MIN = original.MIN,
        TimesSigmaForLimitCalculations = original.TimesSigmaForLimitCalculations
      };

      return newParameters;
    }

    public override bool Equals(object other)
    {
      // The is test is also false for null, so Equals(null) returns false.
      if (!(other is SPCParameters))
      {
        return false;
      }
      return this.Equals((SPCParameters)other);
    }

    public override int GetHashCode()
    {
      // XORs the hashes of the same eight values that Equals compares, so equal instances give
      // equal hash codes.
      return MAX.GetHashCode() ^
             USL.GetHashCode() ^
             UCL.GetHashCode() ^
             AGL.GetHashCode() ^
             LCL.GetHashCode() ^
             LSL.GetHashCode() ^
             MIN.GetHashCode() ^
             TimesSigmaForLimitCalculations.GetHashCode();
    }

    public override string ToString()
    {
      // Joins the eight values in declaration order with ", " using invariant formatting; the
      // defaults give "Infinity, Infinity, Infinity, 0, -Infinity, -Infinity, -Infinity, 3".
      StringBuilder parameterText = new StringBuilder();
      parameterText.Append(MAX.ToString(CultureInfo.InvariantCulture));
      parameterText.Append(", ");
      parameterText.Append(USL.ToString(CultureInfo.InvariantCulture));
      parameterText.Append(", ");
      parameterText.Append(UCL.ToString(CultureInfo.InvariantCulture));
      parameterText.Append(", ");
      parameterText.Append(AGL.ToString(CultureInfo.InvariantCulture));
      parameterText.Append(", ");
      parameterText.Append(LCL.ToString(CultureInfo.InvariantCulture));
      parameterText.Append(", ");
      parameterText.Append(LSL.ToString(CultureInfo.InvariantCulture));
      parameterText.Append(", ");
      parameterText.Append(MIN.ToString(CultureInfo.InvariantCulture));
      parameterText.Append(", ");
      parameterText.Append(TimesSigmaForLimitCalculations.ToString(CultureInfo.InvariantCulture));

      return parameterText.ToString();
    }

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // Resetting to the initializer defaults means any limit missing from the XML ends up
      // unbounded (AGL 0) rather than keeping an earlier value.
      MAX = double.PositiveInfinity;
      USL = double.PositiveInfinity;
      UCL = double.PositiveInfinity;
      AGL = 0;
      LCL = double.NegativeInfinity;
      LSL = double.NegativeInfinity;
      MIN = double.NegativeInfinity;

      // Reads forward until the closing SPCParameters tag; limits are parsed with the invariant
      // culture, and a malformed number throws FormatException.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            string nodeName = reader.Name;
            switch (nodeName)
            {
              case "SPCParameters":
                break;
              case "MAX":
                MAX = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "UFL":
              case "UpperFailLimit": // obsolete since 1.20.0: only left in to be able to read older SPC parameter files
                // The value is parsed and thrown away, which consumes the element's text and still
                // rejects a malformed number.
                double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "USL":
              case "UpperSpecLimit":
                USL = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "UCL":
              case "UpperControlLimitManual": // renamed in 1.20.0
                UCL = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "AGL": // was named AML in Platon
                AGL = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "LCL":
              case "LowerControlLimitManual": // renamed in 1.20.0
                LCL = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "LSL":
              case "LowerSpecLimit":
                LSL = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "LFL":
              case "LowerFailLimit": // obsolete since 1.20.0: only left in to be able to read older SPC parameter files
                double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "MIN":
                MIN = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case "UseManualControlLimits": // obsolete since 1.20.0: only left in to be able to read older SPC parameter files
                // Parsed and discarded like the values above, so the text must be a valid Boolean.
                bool.Parse(reader.ReadString());
                break;
              case "TimesSigmaForLimitCalculations":
                TimesSigmaForLimitCalculations = int.Parse(reader.ReadString());
                break;
              default:
                XmlUtils.HandleUnhandledElement(reader, nodeName, GetType(), false, true);
                break;
            }
            break;
          case XmlNodeType.EndElement:
            // Only the wrapper's end tag stops reading; end tags of the value elements fall
            // through.
            if (reader.Name == "SPCParameters")
            {
              return;
            }
            break;
        }
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      // The root element takes the runtime type's name; the "R" format writes each double so
      // parsing restores the same value, infinities included.
      writer.WriteStartElement(GetType().Name);
      writer.WriteElementString("MAX", MAX.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("USL", USL.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("UCL", UCL.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("AGL", AGL.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("LCL", LCL.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("LSL", LSL.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("MIN", MIN.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("TimesSigmaForLimitCalculations", TimesSigmaForLimitCalculations.ToString(CultureInfo.InvariantCulture));
      writer.WriteEndElement();
    }

    /// <summary>
    /// For sensormax 200: MAX 220, USL and UCL 200, AGL 100, and LCL, LSL and MIN 0;
    /// TimesSigmaForLimitCalculations stays at its default of 3.
    /// </summary>
    public static SPCParameters ForGRRAnalysis(double sensormax)
    {
      SPCParameters parameters = new SPCParameters()
      {
        MAX = sensormax * 1.1,
        USL = sensormax,
        UCL = sensormax,
        AGL = sensormax * 0.5,
        LCL = 0,
        LSL = 0,
        MIN = 0
      };
      return parameters;
    }

    public bool Equals(SPCParameters other)
    {
      // Compares all eight values with exact double equality; the first difference returns false.
      if (other == null)
      {
        return false;
      }
      if (MAX != other.MAX)
      {
        return false;
      }
      if (USL
          != other.USL)
      {
        return false;
      }
      if (UCL != other.UCL)
      {
        return false;
      }
      if (AGL != other.AGL)
      {
        return false;
      }
      if (LCL != other.LCL)
      {
        return false;
      }
      if (LSL != other.LSL)
      {
        return false;
      }
      if (MIN != other.MIN)
      {
        return false;
      }
      if (TimesSigmaForLimitCalculations != other.TimesSigmaForLimitCalculations)
      {
        return false;
      }
      return true;
    }
  }
}
