/*
 * Holds time-limited software packages bound to one serial number. Each package is stored as an
 * end time and is enabled only while the current clock is before that time. Every feature flag is
 * derived from the three package checks, so changing an end time is the only way to switch
 * features. End-time setters raise change events for both the time and its derived package flag,
 * so bound UI refreshes. ReadXml and WriteXml persist the serial number and the three end times in
 * the round-trip "o" format, and WriteXml refuses an instance without a serial number.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.SigmaOptions
{
  /// <summary>
  /// Options related to software
  /// </summary>
  public sealed class FunctionalitySwImpl : SimpleINotifyPropertyChangedImplementation, IFunctionality,
                                            IXmlSerializable,
                                            IEquatable<FunctionalitySwImpl>
  {
    /// <summary>
    /// Name of XML root element when serializing this instance
    /// </summary>
    public const string RootElementName = "FunctionalitySw";
    private string _serialNumber;
    private DateTime _endTimeAdvancedAccuracyTuningPackage;
    private DateTime _endTimeManualAutomationPackage;
    private DateTime _endTimeEndTimeFullAutomationPackage;

    /// <summary>
    /// Serial number to which these options are bound to
    /// </summary>
    public string SerialNumber
    {
      get => _serialNumber;

      set
      {
        if (_serialNumber != value)
        {
          _serialNumber = value;
          OnPropertyChanged();
        }
      }
    }

    public DateTime EndTimeAdvancedAccuracyTuningPackage
    {
      set
      {
        if (_endTimeAdvancedAccuracyTuningPackage != value)
        {
          _endTimeAdvancedAccuracyTuningPackage = value;
          OnPropertyChanged();
          // The derived flag has no setter of its own, so this second notification is what tells
          // bindings that AdvancedAccuracyTuningPackage may have flipped.
          OnPropertyChanged(nameof(AdvancedAccuracyTuningPackage));
        }
      }

      get => _endTimeAdvancedAccuracyTuningPackage;
    }

    /// <summary>
    /// Evaluated against the clock on every read, so the result can change from true to false
    /// without any setter running once the end time passes.
    /// </summary>
    public bool AdvancedAccuracyTuningPackage => Check(EndTimeAdvancedAccuracyTuningPackage);

    public DateTime EndTimeManualAutomationPackage
    {
      set
      {
        if (_endTimeManualAutomationPackage != value)
        {
          _endTimeManualAutomationPackage = value;
          OnPropertyChanged();
          OnPropertyChanged(nameof(ManualAutomationPackage));
        }
      }

      get => _endTimeManualAutomationPackage;
    }

    public bool ManualAutomationPackage => Check(EndTimeManualAutomationPackage);

    public DateTime EndTimeFullAutomationPackage
    {
      set
      {
        if (_endTimeEndTimeFullAutomationPackage != value)
        {
          _endTimeEndTimeFullAutomationPackage = value;
          OnPropertyChanged();
          OnPropertyChanged(nameof(FullAutomationPackage));
        }
      }

      get => _endTimeEndTimeFullAutomationPackage;
    }

    public bool FullAutomationPackage => Check(EndTimeFullAutomationPackage);

    /// <summary>
    /// Either automation package enables basic automation, while the fiducial, pattern and
    /// nested-fiducial features below require the full package.
    /// </summary>
    public bool Automation => FullAutomationPackage || ManualAutomationPackage;

    public bool AutomationWithFiducialMarkRecognition => FullAutomationPackage;

    public bool AutomationWithPatterns => FullAutomationPackage;

    public bool AutomationWithNestedFiducials => FullAutomationPackage;

    /// <summary>
    /// Creep correction, active stiffness and dynamic calibration all follow the advanced accuracy
    /// package.
    /// </summary>
    public bool CreepCorrection => AdvancedAccuracyTuningPackage;

    public bool ActiveStiffness => AdvancedAccuracyTuningPackage;

    public bool DynamicCalibration => AdvancedAccuracyTuningPackage;

    /// <summary>
    /// Copies the three end times from other, and takes over the serial number only when this
    /// instance has none yet, so an instance already bound to a serial keeps it. Assigning through
    /// the setters raises change notifications for every value that differs.
    /// </summary>
    public void DeepCopy(FunctionalitySwImpl other)
    {
      if (SerialNumber == null)
      {
        SerialNumber = other.SerialNumber;
      }

      EndTimeAdvancedAccuracyTuningPackage  = other.EndTimeAdvancedAccuracyTuningPackage;
      EndTimeManualAutomationPackage        = other.EndTimeManualAutomationPackage;
      EndTimeFullAutomationPackage          = other.EndTimeFullAutomationPackage;
    }

    /// <summary>
    /// Get an UIElement for Functionality
    /// </summary>
    /// <param name="edit"></param>
    /// <returns></returns>
    public UIElement GetUIElementFunctionalitySw(bool edit)
    {
      return new UserControlFunctionalitySw(edit) {DataContext = this};
    }

    /// <summary>
    /// Generates a FunctionalitySwImpl-instance with all options disabled
    /// </summary>
    /// <returns>The generated FunctionalitySwImpl-instance</returns>
    public static FunctionalitySwImpl CreateDefaultNoOptions()
    {
      var options = new FunctionalitySwImpl();
      // Use method to make testing easier
      options.mkNoOptions();
      return options;
    }

    /// <summary>
    /// Generates a FunctionalitySwImpl-instance with all options enabled
    /// </summary>
    /// <returns>The generated FunctionalitySwImpl-instance</returns>
    public static FunctionalitySwImpl CreateDefaultAllOptions()
    {
      var options = new FunctionalitySwImpl();
      // Use method to make testing easier
      options.mkAllOptions();
      return options;
    }

    internal void mkAllOptions()
    {
      // DateTime.MaxValue keeps DateTime.Now < endTime true for any realistic clock, so these
      // packages stay enabled unless the set-back check in Check reports true.
      EndTimeAdvancedAccuracyTuningPackage = DateTime.MaxValue;
      EndTimeManualAutomationPackage = DateTime.MaxValue;
      EndTimeFullAutomationPackage = DateTime.MaxValue;
    }

    internal void mkNoOptions()
    {
      // DateTime.MinValue makes Check return false for every clock value.
      EndTimeAdvancedAccuracyTuningPackage = DateTime.MinValue;
      EndTimeManualAutomationPackage = DateTime.MinValue;
      EndTimeFullAutomationPackage = DateTime.MinValue;
    }

    /// <summary>
    /// Returns false whenever Utils.TimeHasBeenSetBack reports true, whatever the end time.
    /// Otherwise it compares local now strictly against the end time, so a package whose end time
    /// equals now is already off. Example: an end time of tomorrow noon, read at today noon, gives
    /// true.
    /// </summary>
    private static bool Check(DateTime endTime)
    {
      if (Utils.TimeHasBeenSetBack())
      {
        return false;
      }

      return DateTime.Now < endTime;
    }

    #region IXmlSerializable Members

    public XmlSchema GetSchema() => null;

    public void ReadXml(XmlReader reader)
    {
      // Reads nodes until the first end tag the loop reaches. Element names other than the four
      // below set nothing, and an end time element that is absent leaves its current value.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
          {
            switch (reader.Name)
            {
              case "SerialNumber":
                SerialNumber = reader.ReadString();
                break;
              case "EndTimeAdvancedAccuracyTuningPackage":
                // RoundtripKind keeps the DateTimeKind encoded by the "o" format written in
                // WriteXml, so a UTC or local end time comes back with the same kind. A malformed
                // value throws from DateTime.Parse.
                EndTimeAdvancedAccuracyTuningPackage = DateTime.Parse(reader.ReadString(), null,
                                                                      DateTimeStyles.RoundtripKind);
                break;
              case "EndTimeManualAutomationPackage":
                EndTimeManualAutomationPackage = DateTime.Parse(reader.ReadString(), null,
                                                                DateTimeStyles.RoundtripKind);
                break;
              case "EndTimeFullAutomationPackage":
                EndTimeFullAutomationPackage = DateTime.Parse(reader.ReadString(), null,
                                                              DateTimeStyles.RoundtripKind);
                break;
            }

            break;
          }
          case XmlNodeType.EndElement:
          {
            // Consumes the closing tag, so the caller's reader is positioned after this object's
            // element before returning.
            reader.ReadEndElement();
            return;
          }
        }
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      // Objects made by CreateDefaultNoOptions or CreateDefaultAllOptions have no serial number,
      // so SerialNumber must be set before they can be written.
      if (string.IsNullOrEmpty(SerialNumber))
      {
        throw new OptionsException($"A '{GetType().Name}' should have a serial number");
      }

      writer.WriteElementString("SerialNumber", SerialNumber);
      // "o" is the round-trip format, which ReadXml parses back with RoundtripKind.
      writer.WriteElementString("EndTimeAdvancedAccuracyTuningPackage",
                                EndTimeAdvancedAccuracyTuningPackage.ToString("o"));
      writer.WriteElementString("EndTimeManualAutomationPackage", EndTimeManualAutomationPackage.ToString("o"));
      writer.WriteElementString("EndTimeFullAutomationPackage", EndTimeFullAutomationPackage.ToString("o"));
    }

    #endregion

    #region IEquatable Members

    /// <summary>
    /// Compares the derived Automation flag first, then the serial number with ordinal string
    /// equality, and then the three end times exactly.
    /// </summary>
    public bool Equals(FunctionalitySwImpl other)
    {
      if (Automation != other.Automation)
      {
        return false;
      }

      if (SerialNumber != other.SerialNumber)
      {
        return false;
      }

      if (EndTimeAdvancedAccuracyTuningPackage != other.EndTimeAdvancedAccuracyTuningPackage)
      {
        return false;
      }

      if (EndTimeManualAutomationPackage != other.EndTimeManualAutomationPackage)
      {
        return false;
      }

      if (EndTimeFullAutomationPackage != other.EndTimeFullAutomationPackage)
      {
        return false;
      }

      return true;
    }

    public override bool Equals(object other)
    {
      if (!(other is FunctionalitySwImpl))
      {
        return false;
      }

      return Equals((FunctionalitySwImpl) other);
    }

    /// <summary>
    /// Combines, by XOR, the hashes of the same members that Equals compares; a null serial number
    /// contributes nothing.
    /// </summary>
    public override int GetHashCode()
    {
      // ReSharper disable once NonReadonlyMemberInGetHashCode
      var hash = Automation.GetHashCode();

      if (SerialNumber != null)
      {
        hash ^= SerialNumber.GetHashCode();
      }

      hash ^= EndTimeAdvancedAccuracyTuningPackage.GetHashCode();
      hash ^= EndTimeManualAutomationPackage.GetHashCode();
      hash ^= EndTimeFullAutomationPackage.GetHashCode();

      return hash;
    }

    #endregion

    #region ToString Members

    public override string ToString()
    {
      var sb = new StringBuilder();

      // Builds a single line of name = value pairs separated by semicolons, with no separator
      // after the last pair.
      sb.Append("SerialNumber = '" + SerialNumber + "';");
      sb.Append(string.Format("{0} = {1};", "Automation", Automation));
      sb.Append("EndTimeAdvancedAccuracyTuningPackage = " +
                Utils.FormatDateTime(EndTimeAdvancedAccuracyTuningPackage) + ";");
      sb.Append(string.Format("{0} = {1};", "EndTimeManualAutomationPackage", EndTimeManualAutomationPackage));
      sb.Append("EndTimeFullAutomationPackage = " + Utils.FormatDateTime(EndTimeFullAutomationPackage));

      return sb.ToString();
    }

    #endregion
  }
}
