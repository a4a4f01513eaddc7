/*
 * Exposes six named trigger events (test start and stop, force exceeded, stop signal received,
 * temperature too high and ok) as digital-output signals, each described by one TriggerDefinition.
 * Each public Send method logs and hands its definition to SendTrigger, which returns at once and
 * drives the output on a background task as a timed pulse or a held level. GetNamesOfOutputs and
 * SetDigitalOutputs both walk the enabled triggers in list order, so the n-th name matches the
 * n-th output passed in. Settings persist as XML with one element per trigger, through
 * GetConfiguration, SetConfiguration or a save request raised to the host.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows;
using System.Diagnostics;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

#endregion

namespace WELRORA.TriggerDigitalOutput
{
  public class TriggerDigitalOutputImpl : SimpleINotifyPropertyChangedImplementation, IDoTrigger, IPeripheral,
    IDigitalOutputConsumer, IOutputConsumer, ISavesConfigurationExternally
  {
    /// <summary>
    /// Runs once before the type is first used; exceptions from the settings upgrade are only
    /// reported, so a failure there does not leave the type failing with a
    /// TypeInitializationException.
    /// </summary>
    static TriggerDigitalOutputImpl()
    {
      try
      {
        UpgradeUserSettings();
      }
      catch (Exception e)
      {
        Utils.HandleException(e, false);
      }
    }

    #region Properties

    //##############################################################################################

    private List<TriggerDefinition> _triggerDefinitions;

    //##############################################################################################

    public string Name => "Trigger digital outputs";

    //##############################################################################################

    public string TypeName => GetType().Name;

    //##############################################################################################

    public List<TriggerDefinition> TriggerDefinitions { get => _triggerDefinitions; set { if (_triggerDefinitions != value) { _triggerDefinitions = value; OnPropertyChanged(); } } }

    //##############################################################################################

    private readonly TriggerDefinition TriggerToStartTesting = new TriggerDefinition { Description = "Test starts", NameInRules = nameof(TriggerToStartTesting) };

    /// <summary>
    /// Each trigger field's name doubles as its NameInRules, its XML element name and the suffix of
    /// its entry in GetAssociatedFunctions, so renaming a field changes all three and sends
    /// previously saved elements to the unhandled-element path.
    /// </summary>
    private readonly TriggerDefinition TriggerToStopTesting = new TriggerDefinition { Description = "Test stops", NameInRules = nameof(TriggerToStopTesting) };

    private readonly TriggerDefinition TriggerIndicatingForceExceeded = new TriggerDefinition { Description = "Force exceeded", NameInRules = nameof(TriggerIndicatingForceExceeded) };

    private readonly TriggerDefinition TriggerIndicatingStopSignalReceived = new TriggerDefinition { Description = "Stop signal received", NameInRules = nameof(TriggerIndicatingStopSignalReceived) };

    private readonly TriggerDefinition TriggerSensorTemperatureTooHigh = new TriggerDefinition { Description = "Temperature too high", NameInRules = nameof(TriggerSensorTemperatureTooHigh) };

    private readonly TriggerDefinition TriggerSensorTemperatureOk = new TriggerDefinition { Description = "Temperature ok", NameInRules = nameof(TriggerSensorTemperatureOk) };

    //##############################################################################################

    private UIElement _userControl;
    /// <summary>
    /// Created on first access and reused afterwards, so every caller of UserControl gets the same
    /// control instance.
    /// </summary>
    public UIElement UserControl { get { if (_userControl == null) { _userControl = new UserControlTriggerDigitalOutput(this); } return _userControl; } }

    #endregion

    #region Constructors

    public TriggerDigitalOutputImpl()
    {
      // The list order fixes the order in which GetNamesOfOutputs reports enabled triggers and
      // SetDigitalOutputs assigns outputs; the list holds the same instances as the fields, so
      // edits made through it reach the Send methods and the XML.
      TriggerDefinitions = new List<TriggerDefinition>
      {
        TriggerToStartTesting
        , TriggerToStopTesting
        , TriggerIndicatingForceExceeded
        , TriggerIndicatingStopSignalReceived
        , TriggerSensorTemperatureTooHigh
        , TriggerSensorTemperatureOk
      };
    }

    #endregion

    #region Methods

    //##############################################################################################

    public event EventHandler<SaveConfigurationRequestEventArgs> SaveConfigurationRequested;

    //##############################################################################################

    internal void SendTrigger(TriggerDefinition triggerDefinition, CancellationToken cancellationToken)
    {
      // A disabled trigger is skipped silently, before the output is checked, so an unassigned
      // output only raises an error for enabled triggers.
      if (!triggerDefinition.IsEnabled)
        return;
      var digitalOutput = triggerDefinition.DigitalOutput;
      // Thrown on the caller's thread, before any task starts.
      if (digitalOutput == null)
        throw new ConfigurationException($"The IO for '{GetType().Name}' ('{triggerDefinition.Description}') has not been assigned properly (do you need to configure an IO extension?)", UtilsManagedApplicationErrors.DigitalOutputIsNull);
      // Returns without waiting; because the token is passed, a task whose token is already
      // cancelled is never started.
      Task.Run(() =>
      {
        try
        {
          Utils45.LogStartBackgroundTask((string)null);
          // Pulse mode: with SignalHigh true and Duration 0.5 it writes true, waits 0.5 s, then
          // writes false. Level mode writes SignalHigh once and leaves it set.
          if (triggerDefinition.Trigger)
          {
            digitalOutput.Write(triggerDefinition.SignalHigh);
            // Cancellation cuts the wait short, but the next line still runs, so a cancelled pulse
            // still ends at the inactive level; Math.Abs makes a Duration of -2 wait 2 s.
            cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(Math.Abs(triggerDefinition.Duration)));
            digitalOutput.Write(!triggerDefinition.SignalHigh);
          }
          else
            digitalOutput.Write(triggerDefinition.SignalHigh);
        }
        catch (Exception e)
        {
          // Errors inside the task are reported here and never reach the caller of SendTrigger.
          Utils.HandleException(e, false);
        }
      }, cancellationToken);
    }

    //##############################################################################################

    public void SendTriggerStartTesting(CancellationToken cancellationToken)
    {
      // Each public Send method follows this pattern: log the call, then delegate to SendTrigger
      // with its own trigger.
      LogSend(Utils45.GetNameOfCallingFunction());
      SendTrigger(TriggerToStartTesting, cancellationToken);
    }

    //##############################################################################################

    public void SendTriggerStopTesting(CancellationToken cancellationToken)
    {
      LogSend(Utils45.GetNameOfCallingFunction());
      SendTrigger(TriggerToStopTesting, cancellationToken);
    }

    //##############################################################################################

    public void SendTriggerForceExceeded(CancellationToken cancellationToken)
    {
      LogSend(Utils45.GetNameOfCallingFunction());
      SendTrigger(TriggerIndicatingForceExceeded, cancellationToken);
    }

    //##############################################################################################

    public void SendTriggerStopSignalReceived(CancellationToken cancellationToken)
    {
      LogSend(Utils45.GetNameOfCallingFunction());
      SendTrigger(TriggerIndicatingStopSignalReceived, cancellationToken);
    }

    //##############################################################################################

    public void SendTriggerSensorTemperatureTooHigh(CancellationToken cancellationToken)
    {
      LogSend(Utils45.GetNameOfCallingFunction());
      SendTrigger(TriggerSensorTemperatureTooHigh, cancellationToken);
    }

    //##############################################################################################

    public void SendTriggerSensorTemperatureOk(CancellationToken cancellationToken)
    {
      LogSend(Utils45.GetNameOfCallingFunction());
      SendTrigger(TriggerSensorTemperatureOk, cancellationToken);
    }

    //##############################################################################################

    public IEnumerable<string> GetAssociatedFunctions()
    {
      // Entries are TypeName-prefixed, e.g. "TriggerDigitalOutputImpl.TriggerToStartTesting",
      // unlike the bare NameInRules values used by GetNamesOfOutputs and ExecuteOutputFunction.
      return new List<string>
      {
        TypeName + "." + nameof(TriggerToStartTesting),
        TypeName + "." + nameof(TriggerToStopTesting),
        TypeName + "." + nameof(TriggerIndicatingForceExceeded),
        TypeName + "." + nameof(TriggerIndicatingStopSignalReceived),
        TypeName + "." + nameof(TriggerSensorTemperatureTooHigh),
        TypeName + "." + nameof(TriggerSensorTemperatureOk)
      };
    }

    //##############################################################################################

    public void SetDigitalOutputs(IList<IDigitalOutput> outputs)
    {
      // Outputs are consumed by position, one per enabled trigger in list order; with only the
      // second and fifth triggers enabled, outputs[0] goes to TriggerToStopTesting and outputs[1]
      // to TriggerSensorTemperatureTooHigh. Disabled triggers keep whatever output they had, and
      // outputs needs at least as many entries as there are enabled triggers or the indexer
      // throws.
      var i = 0;
      foreach (var triggerDefinition in TriggerDefinitions)
        if (triggerDefinition.IsEnabled)
          triggerDefinition.DigitalOutput = outputs[i++];
    }

    //##############################################################################################

    public IList<string> GetNamesOfOutputs()
    {
      // Yields the NameInRules of enabled triggers in the same order SetDigitalOutputs expects its
      // outputs.
      var r = new List<string>();
      foreach (var triggerDefinition in TriggerDefinitions)
        if (triggerDefinition.IsEnabled)
          r.Add(triggerDefinition.NameInRules);
      return r;
    }

    //##############################################################################################

    /// <summary>
    /// Sets the output of the trigger named function (its NameInRules) and holds it, e.g. from a
    /// manually executed IO connection rule; no pulse.
    /// </summary>
    public void ExecuteOutputFunction(string function, bool value)
    {
      // Looks up by NameInRules without checking IsEnabled; an unknown name and an unassigned
      // output both end in the exception below.
      var digitalOutput = TriggerDefinitions.Find(t => t.NameInRules == function)?.DigitalOutput;
      if (digitalOutput == null)
        throw new ConfigurationException($"No output assigned to '{function}' in '{GetType().Name}'", UtilsManagedApplicationErrors.DigitalOutputIsNull);
      digitalOutput.Write(value);
    }

    //##############################################################################################

    public void Initialize(CancellationToken cancellationToken)
    {
    }

    //##############################################################################################

    public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
    {
      // Creates a fresh overview control on each call, unlike the cached UserControl.
      return new UserControlForPeripheralOverview(this);
    }

    //##############################################################################################

    public void ReportConfiguration(XmlWriter writer)
    {
    }

    //##############################################################################################

    public void SanityCheck()
    {
    }

    //##############################################################################################

    internal void RequestSaveConfiguration()
    {
      // Serializes the current settings and hands them, with TypeName, to whichever handler is
      // attached; with no handler nothing happens and nothing is saved here.
      SaveConfigurationRequested?.Invoke(this, new SaveConfigurationRequestEventArgs(TypeName, GetConfiguration()));
    }

    //##############################################################################################

    private static void UpgradeUserSettings()
    {
      var settings = Properties.Settings.Default;
      // The flag defaults to True, so Upgrade runs once; clearing and saving the flag afterwards
      // keeps later starts from upgrading again.
      if (settings.UpgradeSettings)
      {
        settings.Upgrade();
        settings.UpgradeSettings = false;
        settings.Save();
      }
      Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
      Trace.WriteLine(GetAppConfig());
    }

    //##############################################################################################

    private static string GetAppConfig()
    {
      return new StringBuilder().ToString();
    }

    //##############################################################################################

    private static void LogSend(string msg)
    {
      // Prefixes a timestamp and the class name, giving lines of the form "<timestamp> >
      // TriggerDigitalOutputImpl.<msg>".
      Trace.WriteLine(Utils.Timestamp + " > " + nameof(TriggerDigitalOutputImpl) + "." + msg);
    }

    //******************************************************************************************

    #region Configuration

    public byte[] GetConfiguration()
    {
      // WriteXml and ReadXml are passed as callbacks, so the byte content is whatever XmlUtils
      // builds around the per-trigger elements written here.
      return XmlUtils.GetConfiguration(WriteXml, GetType().Name);
    }

    //##############################################################################################

    public void SetConfiguration(byte[] bytes)
    {
      // Only the four persisted values of each trigger change; DigitalOutput assignments and the
      // list itself stay as they are.
      XmlUtils.SetConfiguration(bytes, ReadXml, GetType().Name);
    }

    //******************************************************************************************

    #region XML serialization

    public XmlSchema GetSchema()
    {
      return null;
    }

    //##############################################################################################

    public void ReadXml(XmlReader reader)
    {
      // Passes ReadXmlElement as the handler for each element name.
      XmlUtils.ReadXml(reader, ReadXmlElement);
    }

    //##############################################################################################

    private void ReadXmlElement(XmlReader reader, string elementName)
    {
      // Each known name hands the reader to that trigger's ReadXml, which reads up to and
      // including the trigger's closing tag; triggers missing from the input keep their current
      // settings.
      switch (elementName)
      {
        case nameof(TriggerToStartTesting):
          TriggerToStartTesting.ReadXml(reader);
          return;
        case nameof(TriggerToStopTesting):
          TriggerToStopTesting.ReadXml(reader);
          return;
        case nameof(TriggerIndicatingForceExceeded):
          TriggerIndicatingForceExceeded.ReadXml(reader);
          return;
        case nameof(TriggerIndicatingStopSignalReceived):
          TriggerIndicatingStopSignalReceived.ReadXml(reader);
          return;
        case nameof(TriggerSensorTemperatureTooHigh):
          TriggerSensorTemperatureTooHigh.ReadXml(reader);
          return;
        case nameof(TriggerSensorTemperatureOk):
          TriggerSensorTemperatureOk.ReadXml(reader);
          return;
        default:
          XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
          return;
      }
    }

    //##############################################################################################

    public void WriteXml(XmlWriter writer)
    {
      // Element names match the cases in ReadXmlElement; each trigger writes its four values
      // inside its own element.
      writer.WriteStartElement(nameof(TriggerToStartTesting));
      TriggerToStartTesting.WriteXml(writer);
      writer.WriteEndElement();

      writer.WriteStartElement(nameof(TriggerToStopTesting));
      TriggerToStopTesting.WriteXml(writer);
      writer.WriteEndElement();

      writer.WriteStartElement(nameof(TriggerIndicatingForceExceeded));
      TriggerIndicatingForceExceeded.WriteXml(writer);
      writer.WriteEndElement();

      writer.WriteStartElement(nameof(TriggerIndicatingStopSignalReceived));
      TriggerIndicatingStopSignalReceived.WriteXml(writer);
      writer.WriteEndElement();

      writer.WriteStartElement(nameof(TriggerSensorTemperatureTooHigh));
      TriggerSensorTemperatureTooHigh.WriteXml(writer);
      writer.WriteEndElement();

      writer.WriteStartElement(nameof(TriggerSensorTemperatureOk));
      TriggerSensorTemperatureOk.WriteXml(writer);
      writer.WriteEndElement();
    }

    //******************************************************************************************

    #endregion

    //******************************************************************************************

    #endregion

    #endregion
  }
}
