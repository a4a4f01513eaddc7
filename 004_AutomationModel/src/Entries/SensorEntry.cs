/*
 * Switches the tester to the sensor assembly that an automation step asks for, chosen by preferred
 * serial number or by force range together with sensor type. ExecuteAsync first checks whether the
 * currently active assembly already satisfies the request and returns early if it does. Otherwise
 * it scans the measurement unit's assemblies and builds a list of candidate positions. No
 * candidate throws. One candidate is selected directly through TesterServices. Several candidates
 * open a selection window on the run's base view. The sensor type is persisted as an
 * assembly-qualified name string and resolved back to a Type on each read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Members marked XmlIgnore exist only at runtime; the other public read/write properties, such
    /// as SensorTypeString, ForceRange and PreferredSensorSerialNumber, are what XML serialization
    /// stores.
    /// </summary>
    [Serializable]
    public class SensorEntry : AutomationEntry
    {
        System.Windows.UIElement _sensorEntryContent;

        [System.Xml.Serialization.XmlIgnore] public override string TypeName => Resources.Sensor;
        [System.Xml.Serialization.XmlIgnore] public override bool SupportEditAction => true;

        [System.Xml.Serialization.XmlIgnore]
        public Type SensorType
        {
            // Type.GetType returns null when the stored name can't be resolved, and
            // SensorTypeToHumanReadableString then yields an empty string.
            get { return Type.GetType(SensorTypeString); }
            set
            {
                if (SensorTypeString != value.AssemblyQualifiedName)
                {
                    // Assigning through the SensorTypeString property raises its own change
                    // notification first, so listeners see both property names.
                    SensorTypeString = value.AssemblyQualifiedName;
                    OnPropertyChanged(nameof(SensorType));
                }
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.UIElement SensorEntryContent
        {
            get { return _sensorEntryContent; }
            set
            {
                if(_sensorEntryContent != value)
                {
                    _sensorEntryContent = value;
                    this.OnPropertyChanged(nameof(SensorEntryContent));
                }
            }
        }

        /// <summary>
        /// A new entry targets IShearSensor until another type is set.
        /// </summary>
        private string _sensorTypeString = typeof(IShearSensor).AssemblyQualifiedName;

        public string SensorTypeString
        {
            get
            {
                return _sensorTypeString;
            }
            set
            {
                if(_sensorTypeString != value)
                {
                    _sensorTypeString = value;
                    OnPropertyChanged(nameof(SensorTypeString));
                }
            }
        }


        double _ForceRange;
        /// <summary>
        /// Compared with == against each assembly's GetForceRange(), so only an exactly equal value
        /// counts as a match.
        /// </summary>
        public double ForceRange
        {
            get => _ForceRange;
            set
            {
                if (_ForceRange != value)
                {
                    _ForceRange = value;
                    OnPropertyChanged(nameof(ForceRange));
                }
            }
        }

        string _PreferredSensorSerialNumber;
        /// <summary>
        /// Only null disables the serial preference; any other value, including an empty string, is
        /// compared against sensor serial numbers.
        /// </summary>
        public string PreferredSensorSerialNumber
        {
            get => _PreferredSensorSerialNumber;
            set
            {
                if(_PreferredSensorSerialNumber != value)
                {
                    _PreferredSensorSerialNumber = value;
                    OnPropertyChanged(nameof(PreferredSensorSerialNumber));
                }
            }
        }

        public SensorEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.Sensor;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task; failures surface as thrown
        /// exceptions rather than a faulted task.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            var activeRunSettings = GetActiveRunSettings();
            var serial = PreferredSensorSerialNumber;
            var tester = GetTester();
            string sensorType = SensorTypeToHumanReadableString(SensorType);
            // A zero range is only logged. Execution continues, and the search below then matches
            // only assemblies that report a range of 0, unless a serial number matches.
            if (ForceRange == 0)
            {
                AutomationLogging.LogAutomation($"No valid force range has been selected for a sensor with type {sensorType}");
            }

            ISensorAssembly sensorAssembly = tester.CurrentlyActiveSensorAssembly;
            if (sensorAssembly != null && sensorAssembly.IsValid())
            {
                ISensor sensor = sensorAssembly.Sensor;
                if (sensor != null)
                {
                    //prefer active sesor serialNumber over forceRange
                    if (serial != null)
                    {
                        // With a serial set, only a serial match on the active sensor ends the
                        // step. A mismatch falls through to the full search even if the force
                        // range already fits.
                        if (sensor.SerialNumber == serial)
                        {
                            return Task.CompletedTask;
                        }
                    }
                    else if (ForceRange == sensorAssembly.GetForceRange())
                    {
                        // This shortcut compares force range only, not sensor type, and it is the
                        // only early exit that sets a run message.
                        activeRunSettings.RunAutomationMessage = $"Sensor change to {sensorType} with force range {ForceRange} [N] is not needed. Sensor already active.";
                        return Task.CompletedTask;
                    }
                }
            }

            // If the tester has no measurement unit or no assembly array, the step completes
            // without selecting a sensor or throwing.
            var measurementUnit = tester.MeasurementUnit;
            if (measurementUnit != null)
            {
                var sensorAssemblies = measurementUnit.SensorAssemblies;
                if (sensorAssemblies != null)
                {
                    int cnt = sensorAssemblies.Length;
                    var poslist = new List<int>();
                    // Once set, later assemblies are skipped, so the first serial match wins.
                    bool exactMatch = false;
                    for (int i = 0; i < cnt; i++)
                    {
                        var sensorAssembly1 = sensorAssemblies[i];
                        if (sensorAssembly1 != null && !exactMatch)
                        {
                            var sensor1 = sensorAssembly1.Sensor;
                            if (sensor1 != null)
                            {
                                var forceRange = sensorAssembly1.GetForceRange();

                                //we prefer a serial number over the force range
                                if (serial != null && serial == sensor1.SerialNumber)
                                {//we found our exact match. Clear the pos list
                                    // The serial hit replaces any force-range candidates gathered
                                    // so far, and the sensor type is not checked for it. Example:
                                    // with preferred serial X and assemblies [0: 500 shear, 1: 500
                                    // shear serial X], index 0 is added first, then cleared,
                                    // leaving [1].
                                    poslist.Clear();
                                    poslist.Add(i);
                                    exactMatch = true;
                                }
                                else if (!exactMatch && ForceRange == forceRange && sensorAssembly1.GetSensorType() == SensorType)
                                {
                                    // Without a serial match, every assembly with the same range
                                    // and type is collected. Example: ForceRange 500 and two 500
                                    // shear assemblies give [0, 1], which leads to the selection
                                    // window.
                                    poslist.Add(i);
                                }
                            }
                        }
                    }
                    // Formats the range in the user's force unit for the error message only.
                    var sensorForceRangeAsString = new FormatterForceToUserPreference().Convert(ForceRange,
                        typeof(string), null, UnitForcePreset.Culture);
                    if (poslist.Count < 1)
                    {
                        throw new ResolvableRunAutomationException(
                            $"No valid sensor of type {sensorType} and force range {sensorForceRangeAsString} {UnitForcePreset.UnitInBrackets} available",
                            AutomationApplicationErrors.NoValidSensor);
                    }
                    else if (poslist.Count == 1)
                    {
                        // Selection is by position in SensorAssemblies, not by serial.
                        TesterServices.PerformSensorSelection(tester, activeRunSettings,poslist[0]);
                    }
                    else  //kind of manual mode needed
                    {
                        int? index = null;
                        var baseView = GetActiveRunSettings().BaseControl.GetBaseControl();
                        // The lambda writes the chosen position into the captured index. An
                        // exception from the window is handled and leaves index null, so the run
                        // stops below.
                        baseView.Invoke(()=>{
                        try
                        {
                          index =  ((ITester)tester).GetSelectSensorFromPositionListWindow(
                                System.Windows.Window.GetWindow(baseView),
                                 poslist);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                        });
                        if (index != null)
                        {
                            TesterServices.PerformSensorSelection(tester, activeRunSettings, index.Value);
                        }
                        else
                        {
                            throw new RunAutomationException("No valid sensor selected. Automation will stop", AutomationApplicationErrors.NoValidSensor);
                        }
                    }
                }
            }
            return Task.CompletedTask; 
        }


        public override string ToString()
        {
            var formatter = new FormatterForceToUserPreference();

            return $"Sensor entry, Type: {SensorTypeToHumanReadableString(SensorType)}, Force range: {formatter.Convert(ForceRange, typeof(string), null, UnitForcePreset.Culture)} [{UnitForcePreset.Unit}], {nameof(PreferredSensorSerialNumber)}: '{PreferredSensorSerialNumber}'";
        }

        /// <summary>
        /// Maps only the shear and pull interfaces to text; any other type, or null, gives an empty
        /// string.
        /// </summary>
        public static string SensorTypeToHumanReadableString(Type sensorType)
        {
            if (sensorType == typeof(WELRORA.CondorSigma.IShearSensor))
            {
                return "Shear sensor";
            }
            else if (sensorType == typeof(WELRORA.CondorSigma.IPullSensor))
            {
                return "Pull sensor";
            }
            return "";
        }
    }
}
