/*
 * Holds the settings of one digital-output trigger and round-trips the four persisted ones
 * (IsEnabled, Trigger, Duration, SignalHigh) through XML as child elements. The other members are
 * set at run time: the owning peripheral fills Description and NameInRules, and DigitalOutput is
 * assigned from the IO setup. Each persisted setter raises a change notification only when the
 * value actually differs.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.TriggerDigitalOutput
{
  [Serializable]
  public class TriggerDefinition : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
  {
    private bool _isEnabled;
    public bool IsEnabled { get => _isEnabled; set { if (_isEnabled != value) { _isEnabled = value; OnPropertyChanged(); } } }

    private bool _trigger;
    public bool Trigger { get => _trigger; set { if (_trigger != value) { _trigger = value; OnPropertyChanged(); } } }

    private bool _signalHigh;
    public bool SignalHigh { get => _signalHigh; set { if (_signalHigh != value) { _signalHigh = value; OnPropertyChanged(); } } }

    private double _duration;
    public double Duration { get => _duration; set { if (_duration != value) { _duration = value; OnPropertyChanged(); } } }
    /// <summary>
    /// Not written to XML; Description is display text, and NameInRules ties this trigger to IO
    /// connection rules by name.
    /// </summary>
    [XmlIgnore] public string Description { get; set; }
    [XmlIgnore] public IOConnectionRule IOConnectionRule { get; set; }

    private IDigitalOutput _digitalOutput;
    [XmlIgnore] public IDigitalOutput DigitalOutput { get => _digitalOutput; set { if (_digitalOutput != value) { _digitalOutput = value; OnPropertyChanged(); } } }

    [XmlIgnore] public string NameInRules { get; set; }

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // Reads child elements until the loop meets an end tag, which it takes as the close of the
      // wrapping element; it consumes that tag and returns, and children absent from the input
      // leave their current values.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            var elementName = reader.Name;
            switch (elementName)
            {
              case nameof(IsEnabled):
                IsEnabled = bool.Parse(reader.ReadString());
                break;
              case nameof(Trigger):
                Trigger = bool.Parse(reader.ReadString());
                break;
              case nameof(Duration):
                // Invariant culture matches the "R" format in WriteXml, so a value such as 0.25 is
                // written and read back as "0.25" whatever the locale.
                Duration = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                break;
              case nameof(SignalHigh):
                SignalHigh = bool.Parse(reader.ReadString());
                break;
              default:
                XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                break;
            }
            break;

          case XmlNodeType.EndElement:
            reader.ReadEndElement();
            return;
        }
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      writer.WriteElementString("IsEnabled", IsEnabled.ToString());
      writer.WriteElementString("Trigger", Trigger.ToString());
      writer.WriteElementString("Duration", Duration.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("SignalHigh", SignalHigh.ToString());
    }
  }
}
