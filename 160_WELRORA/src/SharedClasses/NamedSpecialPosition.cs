/*
 * Holds a named machine position together with a tooltip, a flag for using the park Z height, and
 * an AtPosition flag that raises a change notification. Evaluate compares a current position
 * against the stored one within a margin and updates that flag. The class writes itself as a flat
 * XML fragment of sibling elements and reads it back; ToXmlString and FromXmlString pair these two
 * methods to build an independent copy. Equality and the hash code look only at Name, ToolTip and
 * Position, so UseZHeightOfPark and the messages do not affect them.
 */
namespace WELRORA.MoveApi
{
  using UtilsManaged;
  using System;
  using System.Xml.Serialization;

  [Serializable]
  public class NamedSpecialPosition : UtilsManaged45.SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<NamedSpecialPosition>
  {
    public string Name { get; set; }

    public string ToolTip { get; set; }

    public PositionWithEnabledAxes Position { get; set; }

    public bool UseZHeightOfPark { get; set; }

    /// <summary>
    /// WriteXml never writes this message, so a copy made through ToXmlString and FromXmlString
    /// comes back with it null.
    /// </summary>
    [XmlIgnore]
    public string MovingToMessage { get; set; }

    [XmlIgnore]
    public string ArrivedAtMessage { get; set; }

    private bool _atPosition;
    /// <summary>
    /// Runtime state only: it is not written to XML, and a notification is raised only when the
    /// value actually changes.
    /// </summary>
    [XmlIgnore]
    public bool AtPosition
    {
      get
      {
        return _atPosition;
      }

      set
      {
        if (_atPosition != value)
        {
          _atPosition = value;
          OnPropertyChanged("AtPosition");
        }
      }
    }

    public NamedSpecialPosition()
    { }

    public void Evaluate(Position currentPosition, double margin)
    {
      // Position must already be set, because a new instance leaves it null and it is dereferenced
      // here.
      AtPosition = Position.IsAtPosition(currentPosition, margin);
    }

    // THIS IS ONLY CALLED TO CREATE A DEEP COPY
    public string ToXmlString()
    {
      // Fragment conformance is needed because WriteXml emits several sibling elements with no
      // wrapping root; without it the writer would reject the second element.
      var xmlSettings = new System.Xml.XmlWriterSettings() { OmitXmlDeclaration = true, ConformanceLevel = System.Xml.ConformanceLevel.Fragment, CloseOutput = false };

      var stringBuilder = new System.Text.StringBuilder();
      using (var writer = System.Xml.XmlWriter.Create(stringBuilder, xmlSettings))
      {
        WriteXml(writer);
      }
      return stringBuilder.ToString();
    }

    // THIS IS ONLY CALLED TO CREATE A DEEP COPY
    public static NamedSpecialPosition FromXmlString(string xmlString)
    {
      // Matches the writer's fragment conformance, so the unwrapped sibling elements produced by
      // ToXmlString can be parsed.
      var reader_settings = new System.Xml.XmlReaderSettings() { ConformanceLevel = System.Xml.ConformanceLevel.Fragment };
      using (var stringReader = new System.IO.StringReader(xmlString))
      using (var xmlReader = System.Xml.XmlReader.Create(stringReader, reader_settings))
      {
        var deepcopy = new NamedSpecialPosition();
        deepcopy.ReadXml(xmlReader);
        return deepcopy;
      }
    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
      // Reads child elements until it meets an end tag. After consuming that tag, it continues
      // only if the reader now sits on a node named Position; otherwise it returns. Empty elements
      // are skipped and leave their property unchanged.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case System.Xml.XmlNodeType.Element:
            if (!reader.IsEmptyElement)
            {
              string name = reader.Name;
              switch (name)
              {
                case "Name":
                  Name = reader.ReadString();
                  break;
                case "ToolTip":
                  ToolTip = reader.ReadString();
                  break;
                case "UseZHeightOfPark":
                  // The value is written with bool.ToString, giving "True" or "False", which
                  // bool.Parse accepts; any other text throws FormatException.
                  UseZHeightOfPark = bool.Parse(reader.ReadString());
                  break;
                case "Position":
                  Position = new PositionWithEnabledAxes();
                  Position.ReadXml(reader);
                  break;
                case "Dummy":
                  reader.ReadString();
                  break;
                default:
                  XmlUtils.HandleUnhandledElement(reader, name, this.GetType());
                  break;
              }
            }
            break;
          case System.Xml.XmlNodeType.EndElement:
            reader.ReadEndElement();
            if (reader.Name != "Position")
            {
              return;
            }
            break;
        }
      }
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
      writer.WriteElementString("Name", Name);
      // ToolTip is omitted when null, so the copy keeps a null ToolTip. A null Name is still
      // written, but as an empty element, which ReadXml skips.
      if (ToolTip != null)
      {
        writer.WriteElementString("ToolTip", ToolTip);
      }
      writer.WriteElementString("UseZHeightOfPark", UseZHeightOfPark.ToString(System.Globalization.CultureInfo.InvariantCulture));
      if (Position != null)
      {
        // The position's own fields are nested inside a Position element and are written by
        // PositionWithEnabledAxes.
        writer.WriteStartElement("Position");
        Position.WriteXml(writer);
        writer.WriteEndElement();
      }
      // Trailing placeholder element; ReadXml reads it and discards it.
      writer.WriteElementString("Dummy", null);
    }

    public bool Equals(NamedSpecialPosition other)
    {
      // other must not be null here. Equals(object) never passes null, because null fails the type
      // test and returns false there.
      if (Name != other.Name)
      {
        return false;
      }
      if (ToolTip != other.ToolTip)
      {
        return false;
      }
      if (!Utils.Equals(Position, other.Position))
      {
        return false;
      }
      return true;
    }

    public override bool Equals(object other)
    {
      if (!(other is NamedSpecialPosition))
      {
        return false;
      }

      return Equals((NamedSpecialPosition)other);
    }

    public override int GetHashCode()
    {
      // XOR of the hashes of the non-null fields; for example, if Name and ToolTip are the same
      // string, their hashes cancel out to 0.
      int resultHashCode = 0;
      if (Name != null)
      {
        resultHashCode ^= Name.GetHashCode();
      }
      if (ToolTip != null)
      {
        resultHashCode ^= ToolTip.GetHashCode();
      }
      if (Position != null)
      {
        resultHashCode ^= Position.GetHashCode();
      }
      return resultHashCode;
    }

    public override string ToString()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      // No separator is added between the parts, so Name "A" and ToolTip "B" give
      // "Name=AToolTip=BPosition=...".
      sb.Append("Name=" + Name);
      sb.Append("ToolTip=" + ToolTip);
      sb.Append(string.Format("{0}={1}", "Position", Position));

      return sb.ToString();
    }
  }
}
