/*
 * Holds one test result as a number plus the TestResultType that says what the number measures. It
 * writes and reads that pair as XML with Value and TestResultType child elements, and its equality
 * and hash code use both fields.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
  public class TestResultSingleDouble : ITestResult, IXmlSerializable, IEquatable<TestResultSingleDouble>
  {
    public TestResultType TestResultType { get; set; }  // Indicates the type of the value field.

        public double Value { get; set; }

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader) // deserialize from xml
    {
      // Reads until the closing TestResultSingleDouble tag; elements with other names are skipped
      // without error.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            string nodeName = reader.Name;
            switch (nodeName)
            {
              case nameof(Value):
                Value = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case nameof(TestResultType):
                // An unrecognized type name leaves TestResultType unchanged instead of throwing.
                if (Enum.TryParse<TestResultType>(reader.ReadString(), out TestResultType type))
                {
                  
                  TestResultType = type;
                }
                break;
            }
            break;
          case XmlNodeType.EndElement:
            if (reader.Name == nameof(TestResultSingleDouble))
            {
              return;
            }
            break;
        }
      }
    }

    public void WriteXml(XmlWriter writer) // serialize
    {
      writer.WriteStartElement(GetType().Name);
      // "R" invariant formatting and the enum name from ToString let ReadXml restore equal values.
      writer.WriteElementString(nameof(Value), Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString(nameof(TestResultType), TestResultType.ToString());
      writer.WriteEndElement();
    }

    public bool Equals(TestResultSingleDouble other)
    {
      if (other == null)
      {
        return false; 
      }
      if (TestResultType != other.TestResultType)
      {
        return false;
      }
      if (Value != other.Value)
      {
        return false;
      }
      return true;
    }

    public override int GetHashCode()
    {
      return TestResultType.GetHashCode() ^ Value.GetHashCode();
    }

    public override string ToString()
    {
      StringBuilder str = new StringBuilder();
      // Value here is formatted with the current culture, unlike the XML output.
      str.AppendLine($"Test result type {TestResultType}");
      str.AppendLine($"Value {Value}");
      return str.ToString();
    }
  }
}
