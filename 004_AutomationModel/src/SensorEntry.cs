/*
 * A serializable automation step makes the tester use a sensor that matches a stored type, force
 * range and optional serial number. Each setting is a property that raises a change notification
 * only when its value changes, and the sensor type is stored as an assembly-qualified name because
 * XmlSerializer cannot store a Type. Execute first checks the active sensor assembly and returns
 * early if it already matches. Otherwise it scans the measurement unit's sensor assemblies for
 * candidates, selects a single match directly, lets the user pick among several through a window,
 * or throws. GetEditControl and ToString show the same settings in the editor and as text.
 */
using System;
using System.Collections.Generic;
using WELRORA.CondorSigma;
using System.Windows;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

namespace AutomationModel
{
	[Serializable]
	public class SensorEntry : AutomationEntry
	{
		/// <summary>
		/// Defaults to the shear sensor interface, so a new entry has a resolvable type before
		/// anything is set.
		/// </summary>
		private string _sensorTypeString = typeof(IShearSensor).AssemblyQualifiedName;
		private double _ForceRange;
		private string _PreferredSensorSerialNumber;

		/// <summary>
		/// Get type name of this entry
		/// </summary>
		[XmlIgnore]
		public override string TypeName
		{
			get { return Resources.Sensor; }
		}

		/// <summary>
		/// Get indicator if edit action is supported
		/// </summary>
		[XmlIgnore]
		public bool SupportEditAction
		{
			get { return true; }
		}

		/// <summary>
		/// Sensor type
		/// </summary>
		[XmlIgnore] // Use SensorTypeString instead
		public Type SensorType
		{
			// Type.GetType returns null when the stored name cannot be resolved;
			// SensorTypeToHumanReadableString then yields an empty string.
			get { return Type.GetType(SensorTypeString); }
			set
			{
				// Compares by assembly-qualified name, so assigning the same type again raises
				// nothing. Going through the SensorTypeString setter also raises
				// "SensorTypeString" before "SensorType".
				if (SensorTypeString != value.AssemblyQualifiedName)
				{
					SensorTypeString = value.AssemblyQualifiedName;
					OnPropertyChanged("SensorType");
				}
			}
		}

		/// <summary>
		/// Sensor type string, XmlSerializer does not work on Types
		/// </summary>
		public string SensorTypeString
		{
			get { return _sensorTypeString; }
			set
			{
				if (_sensorTypeString != value)
				{
					_sensorTypeString = value;
					OnPropertyChanged("SensorTypeString");
				}
			}
		}

		/// <summary>
		/// Force range
		/// </summary>
		public double ForceRange
		{
			get { return _ForceRange; }
			set
			{
				if (_ForceRange != value)
				{
					_ForceRange = value;
					OnPropertyChanged("ForceRange");
				}
			}
		}

		/// <summary>
		/// Serial number of the sensor, which should be used 
		/// </summary>
		public string PreferredSensorSerialNumber
		{
			get
			{
				return _PreferredSensorSerialNumber;
			}
			set
			{
				if (_PreferredSensorSerialNumber != value)
				{
					_PreferredSensorSerialNumber = value;
					OnPropertyChanged("PreferredSensorSerialNumber");
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public SensorEntry()
		{
			CommandType = CommandTypes.Sensor;
		}

		/// <summary>
		/// Execute (Sense) on tester
		/// </summary>
		public override void Execute(bool safeZHeight = true)
		{
            ITester tester = GetTester();
            RunSettings runSettings = GetActiveRunSettings();
            string preferredSensorSerialNumber = PreferredSensorSerialNumber;
            string preferredSensorTypeString = SensorTypeToHumanReadableString(SensorType);

            // A force range of zero counts as unset and stops the step before any sensor check or
            // selection.
            if (ForceRange == 0)
            {
                throw new RunAutomationException(string.Format("No valid force range has been selected for a sensor with type {0}",
                    preferredSensorTypeString), AutomationApplicationErrors.ForceRangeNotValid);
            }

            // Check if the correct sensor is currently inserted
            ISensorAssembly currentlyInsertedSensorAssembly = tester.CurrentlyActiveSensorAssembly;
            if (currentlyInsertedSensorAssembly != null && currentlyInsertedSensorAssembly.IsValid() )
            {
                ISensor currentlyInsertedSensor = currentlyInsertedSensorAssembly.Sensor;
                if (currentlyInsertedSensor != null)
                {
                    // When a serial number is set, only that number decides whether the current
                    // sensor is enough. If it differs, the force range is not checked here and the
                    // search below runs.
                    if (preferredSensorSerialNumber != null)
                    {
                        if (currentlyInsertedSensor.SerialNumber == preferredSensorSerialNumber)
                        {
                            runSettings.RunAutomationMessage = string.Format("Sensor change to sensor with serial number {0} is not needed. Sensor already active.", preferredSensorSerialNumber);
                            return;
                        }
                    }
                    else
                    {
                        // Without a serial number, only the force range is compared with the
                        // active assembly; its sensor type is not checked.
                        var currentlyInsertedForceRange = currentlyInsertedSensorAssembly.GetForceRange();
                        if ( (ForceRange == currentlyInsertedForceRange) )
                        {
                            runSettings.RunAutomationMessage = string.Format("Sensor change to {0} with force range {1} [N] is not needed. Sensor already active.", preferredSensorTypeString, ForceRange);
                            return;
                        }
                    }
                }
            }

            //Select Sensor
            IMeasurementUnit measurementUnit = tester.MeasurementUnit;
            if (measurementUnit != null)
            {
                var sensorAssemblys = measurementUnit.SensorAssemblies;
                if (sensorAssemblys != null)
                {
                    // Collects the positions of candidate assemblies; entries that are null or
                    // have no sensor are skipped.
                    int noOfSensors = sensorAssemblys.Length;
                    List<int> poslist = new List<int>();
                    var found = false;
                    for (int i = 0; i < noOfSensors; i++)
                    {
                        ISensorAssembly sensorAssembly = sensorAssemblys[i];
                        if ((sensorAssembly != null) && !found)
                        {
                            ISensor sensor = sensorAssembly.Sensor;
                            if (sensor != null)
                            {
                                var forceRangeMounted = sensorAssembly.GetForceRange();

                                // A serial match clears all earlier range and type candidates, and
                                // found blocks any later additions. For example, if positions 0
                                // and 2 match the range and type and position 3 matches the serial
                                // number, the list ends as [3].
                                if (preferredSensorSerialNumber != null && preferredSensorSerialNumber == sensor.SerialNumber)
                                {
                                    poslist.Clear();
                                    poslist.Add(i);
                                    found = true;
                                }
                                else if (!found && (ForceRange == forceRangeMounted) && (sensorAssembly.GetSensorType() == SensorType) )
                                {
                                    poslist.Add(i);
                                }
                            }
                        }
                    }

					var formatter = new FormatterForceToUserPreference();
					// The force range is converted to the user's preferred unit only for the error
					// message text.
					var forceRangeInNewtons = formatter.Convert(ForceRange, typeof(string), null, UnitForcePreset.Culture);

                    // No candidate raises the resolvable exception; exactly one is selected
                    // without asking the user.
                    if (poslist.Count < 1)
                    {
						throw new ResolvableRunAutomationException(string.Format("No valid sensor of type {0} and force range {1} {2} available", 
							preferredSensorTypeString,
							forceRangeInNewtons,
							UnitForcePreset.UnitInBrackets), AutomationApplicationErrors.NoValidSensor);

                    }
                    else if (poslist.Count == 1)
                    {
                        TesterServices.PerformSensorSelection(tester, runSettings, poslist[0]);
                        return;
                    }
                    else
                    {
                        int? selectedSensorPos = null;
                        var baseControl = GetActiveRunSettings().BaseControl.GetBaseControl();
                        // The selection window runs through the base control's Invoke. Any
                        // exception inside it is handled in the lambda, which leaves
                        // selectedSensorPos null and leads to the exception below.
                        baseControl.Invoke(() => { try { selectedSensorPos = tester.GetSelectSensorFromPositionListWindow(Window.GetWindow(baseControl), poslist); } catch (Exception ex) { Utils.HandleException(ex); } });

                        if (selectedSensorPos != null)
                        {
                            TesterServices.PerformSensorSelection(tester, runSettings, (int)selectedSensorPos);
                            return;
                        }
                    }
                    // Reached when the window returns no position or fails, so several candidates
                    // never lead to an implicit choice.
                    throw new RunAutomationException("No valid sensor selected. Automation will stop", AutomationApplicationErrors.NoValidSensor);
                }
            }
		}

		/// <summary>
		/// Get Xaml edit control
		/// </summary>
		public override UIElement GetEditControl()
		{
			// Each call builds a new view model that wraps this entry and a new view bound to it.
			var viewModel = new ViewModels.ViewModelSensorEntry(this);
			return new Views.ViewUserControlSensorEntry() { DataContext = viewModel };
		}

		/// <summary>
		/// Custom to string method
		/// </summary>
		public override string ToString()
		{
			var formatter = new FormatterForceToUserPreference();
			return string.Format("Sensor entry, Type: {0}, Force range: {1} {2}",
				SensorTypeToHumanReadableString(SensorType),
				formatter.Convert(ForceRange, typeof(string), null, UnitForcePreset.Culture),
                PreferredSensorSerialNumber);
		}

        /// <summary>
        /// Only the shear and pull sensor interfaces have readable names; any other type, including
        /// null, gives an empty string.
        /// </summary>
        public static string SensorTypeToHumanReadableString(Type sensorType)
        {
            if (sensorType == typeof(IShearSensor)) return "Shear sensor";

            if (sensorType == typeof(IPullSensor)) return "Pull sensor";

            return "";
        }
	}
}
