using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.CondorSigmaSensor;
using WELRORA.ImageStoreImpl;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits {
	/// <summary>this is the class that you instantiate from the specific MU assembly</summary>
	public sealed partial class MU :  BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, 
		ISupportsReportConfiguration, 
		ISupportsSanityCheck, ISupportsGetOverView, 
		IRotatingAxisControl, IXmlSerializable, IEquatable<MU>, IFrontEndCommunicator, ISelfStorable,
		ISanityCheckTemperature, IAngleProvider {

		/// <summary>returns whether the correct serialnumber can be found in mu.config</summary>
		private bool HasTweezerSerialNumberBeenMapped(String serialNumber)
		{
			// With no assemblies at all, every connected tweezer is reported as unmapped.
			if (this.SensorAssemblies == null)
			{
				return false;
			}
			foreach (SensorAssembly sensorAssembly in this.SensorAssemblies)
			{
				if (sensorAssembly == null)
				{
					continue; // this record contains no sensorassembly
				}

				IHasTweezer hasTweezer = sensorAssembly.Tool as IHasTweezer;
				if (hasTweezer == null)
				{
					continue; // this record contains a sensorassembly, but without a tweezer
				}

				// The comparison is ordinal and case-sensitive. A null serial number matches only
				// a tweezer whose serial number is also null.
				if (hasTweezer.SerialNoCorrespondingTweezer == serialNumber)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// since the startup sequence involved detection of S, 2S and RS chips, it makes no sense to electrically
		/// remove tweezers of sensors no longer present. That is because these sensors are not yet identified and the
		/// bus is getting too many other electrical devices on it, so electrically configuring and power cycling the tweezer
		/// will not just affect the tweezer/sensor and hence potentially harm other things in the system.
		/// For the same reason, it makes no sense to allow the mapping of a tweezer to the specific slot on the LHAM.
		/// </summary>
		private void CheckIfAllMappedTweezersAreAvailable(IEnumerable<String> tweezerSerialNumbers)
		{
			if (this.SensorAssemblies == null)
			{
				return;
			}

			// n counts every slot, including null ones and those without a tweezer, so 1+n is the
			// 1-based slot number in the message. If slot 0 is null and slot 1 has a missing
			// tweezer, the message names sensor 2. Every path through the loop must increment n
			// exactly once.
			int n = 0;
			foreach (SensorAssembly sensorAssembly in this.SensorAssemblies)
			{
				if (sensorAssembly == null)
				{
					++n;
					continue;
				}

				IHasTweezer hasTweezer = sensorAssembly.Tool as IHasTweezer;
				if (hasTweezer == null)
				{
					++n;
					continue;
				}

				if (!Contains(tweezerSerialNumbers, hasTweezer.SerialNoCorrespondingTweezer))
				{
					String firstMsg = 
						String.Format(Resources.F3_Sensor_is_configured_with_a_tweezer_not_connected, 
						              1+n, sensorAssembly.Name, hasTweezer.SerialNoCorrespondingTweezer);

					// Sensors suited for an integrated sensor assembly only get a plain error
					// asking to plug in the USB connector. All other sensors get a resolvable
					// error offering to detach the tweezer.
					bool isColtUserControllablePullSensor = (sensorAssembly.Sensor as IHasPAxis).IsSuitedForIntegratedSensorAssembly;
					if (!isColtUserControllablePullSensor) 
					{
						// do never call ForgetTheTweezer anymore, since that would bring about loss of power to devices the software hasn't yet seen (S, 2S and RS chips are shipped ~only~ with an EEPROM)
						StringBuilder msgBld = new StringBuilder();
						msgBld.Append(firstMsg);
						msgBld.Append(' ');
						msgBld.Append(Resources.The_advise_is_to_remove_the_tweezer_from_the_sensor_configuration);
						Utils.ReportError(new ResolvableException(msgBld.ToString(), ResolvableExceptionErrors.RemoveTweezerFromSensorConfiguration, (parent) =>
						                                          {
							return this.AskUserToRemoveTweezerFromSensorAssembly(parent, sensorAssembly);
						}));
					}
					else 
					{ // this is a colt pull sensor...
						StringBuilder msgBld = new StringBuilder();
						msgBld.Append(firstMsg); msgBld.Append(' ');
						msgBld.Append(Resources.Please_plug_in_the_tweezers_USB_connector);

						MeasurementUnitException exceptionToReport = 
							new MeasurementUnitException(msgBld.ToString(),ApplicationErrors.TweezerNotConnected);
						exceptionToReport.ErrorSeverity = ErrorSeverity.Medium;
						Utils.ReportError(exceptionToReport);
					}
				}

				++n;
			}
		}

		/// <summary>
		/// This is where it starts to get interesting. An error has been raised that a tweezer has been
		/// connected but it is not mapped. Now, this function [AskUserToAssignTweezerToSensorAssembly] has been delegated
		/// to the topmost layer of SW.
		/// </summary>
		public void CheckTweezerAssignment(IEnumerable<string> tweezerSerialNumbers)
		{
			// check first whether all tweezers, that have been detected by the RMU,
			// are mapped to a sensor and can be identified by the SW.
			// If one or more tweezers are not yet mapped with a specific sensor, this function
			// will ask the user to which sensor a tweezer shall be associated.
			CheckWhetherAllTweezersHaveBeenMapped(tweezerSerialNumbers);

			// this is the reverse:
			// Here, it is ensured that SW checks to which tweezers are mapped.
			// If any of these tweezers is NOT connected, this function will ask the user to which he wants
			// to remove this tweezer from the list of sensors.
			CheckIfAllMappedTweezersAreAvailable(tweezerSerialNumbers);
		}

		private bool AskUserToAssignTweezerToSensorAssembly(Window parent, String tweezerSerialNumber)
		{
			Trace.WriteLine(String.Format("{0}('{1}')",
			                              Utils45.GetNameOfCallingFunction("AskUserToAssignTweezerToSensorAssembly"),
			                              tweezerSerialNumber));

			// Without any assemblies no dialog is shown, and false tells the caller the error was
			// not resolved.
			if (this.SensorAssemblies == null || this.SensorAssemblies.Length == 0)
			{
				Trace.WriteLine("We cannot assign a tweezer to a sensor, since there are no sensors");
				return false;
			}

			StackPanel stackPanel = new StackPanel();

			TextBox textBox = new TextBox();
			textBox.Text = Resources.Assign_this_tweezer_to_any_of_the_following_sensors;
			stackPanel.Children.Add(textBox);

			IList<Tuple<int, SensorAssembly>> sensorAssembliesThatMayHostATweezer = this.GetAllSensorAssembliesThatMayHostATweezer();

			SensorAssembly selectedSensorAssembly = null;

			if (sensorAssembliesThatMayHostATweezer == null || sensorAssembliesThatMayHostATweezer.Count == 0)
			{
				stackPanel.Children.Add(new TextBox() { Text = Resources.This_mu_has_no_sensor_assemblies_that_can_host_a_tweezer });
			}
			else
			{
				ListView listView = new ListView();
				// The choice is kept in a captured local and read only after the dialog has
				// closed.
				listView.SelectionChanged += (s, e) =>
				{
					ListViewItem lvItem = listView.SelectedItem as ListViewItem;
					if (lvItem != null)
					{
						selectedSensorAssembly = lvItem.DataContext as SensorAssembly;
					}
				};

				foreach (Tuple<int, SensorAssembly> element in sensorAssembliesThatMayHostATweezer)
				{
					SensorAssembly sensorAssembly = element.Item2;
					// Item1 is the slot index in SensorAssemblies, counting null slots, and is
					// shown 1-based. Slot 2 appears as "Sensor 3".
					int index = 1 + element.Item1;
					ListViewItem lvItem = new ListViewItem()
					{
						Content = String.Format("Sensor {0}: {1}", index, sensorAssembly.Name),
						DataContext = sensorAssembly
					};
					listView.Items.Add(lvItem);
				}

				if (listView.Items.Count > 0)
				{
					// Setting SelectedIndex raises SelectionChanged, so the first assembly is
					// already chosen. Pressing OK without clicking maps the tweezer to it.
					listView.SelectedIndex = 0;
				}

				stackPanel.Children.Add(listView);
			}

			Window theWindow = Utils.GetSimpleWindowOkCancel(Resources.Found_new_tweezer, stackPanel, parent);
			if (theWindow.ShowDialog().GetValueOrDefault())
			{
				if (selectedSensorAssembly != null)
				{
					Trace.WriteLine(String.Format("sensorAssembly '{0}' has been selected", selectedSensorAssembly.Name));
				}
				else
				{
					Trace.WriteLine("Nothing has been selected");
				}

				// the call below may block (in debug sessions, when the mu has not been connected yet)
				// so we call this from a different thread
				Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(null, "AskUserToAssignTweezerToSensorAssembly");
					try 
					{
						this.AssociateTweezerWithSensorAssembly(selectedSensorAssembly, tweezerSerialNumber);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);	
					}
				}).Wait();

				ISensorAssembly activeSensorAssembly = this.ActiveSensorAssembly;
				// Assemblies are matched by Name, not by reference.
				if (activeSensorAssembly != null && selectedSensorAssembly != null && activeSensorAssembly.Name == selectedSensorAssembly.Name)
				{
					Utils.MessageBoxImpl.MessageBoxShow(
						parent, 
						Resources.Please_note_that_the_tweezer_can_only_be_used_after_etc, 
						MessageBoxButton.OK,  
						MessageBoxImage.Warning, 
						MessageBoxResult.OK);
				}
				// True is returned whenever OK was pressed, even if nothing was selected.
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// This is where SW brings about the ramifications when a tweezer is to be mapped to a sensorassembly.
		/// </summary>
		private void AssociateTweezerWithSensorAssembly(SensorAssembly sensorAssembly, String tweezerSerialNumber)
		{
			Trace.WriteLine(String.Format("{0}('{1}', '{2}')",
			                              Utils45.GetNameOfCallingFunction("AssociateTweezerWithSensorAssembly"),
			                              sensorAssembly.Name, tweezerSerialNumber));

			ITool tool = sensorAssembly.Tool;
			ToolWithTweezerInfo toolInfo = tool as ToolWithTweezerInfo;
			if (toolInfo == null)
			{
				toolInfo = new ToolWithTweezerInfo(tool as BaseTool);
				sensorAssembly.Tool = toolInfo;
				Trace.WriteLine(String.Format("Changed the tool's type to '{0}'", toolInfo.GetType()));
			}
			toolInfo.SerialNoCorrespondingTweezer = tweezerSerialNumber;
			Trace.WriteLine(String.Format("SerialNoCorrespondingTweezer = '{0}'", toolInfo.SerialNoCorrespondingTweezer));

			PullSensor ps = sensorAssembly.Sensor as PullSensor;
			if (ps != null)
			{
				// note: the reference is a copy (so no need to clone it)
				RotationalAxisMeasurementUnit axis = ps.Axis;
				// path limitation
				axis.LimitWorkArea = true;
				// Mapping a tweezer to a pull sensor limits its rotation to -90° to +90°.
				// Detaching only switches LimitWorkArea off and leaves these bounds in place.
				axis.WorkAreaMin = -90.0d;
				axis.WorkAreaMax = +90.0d;
				Trace.WriteLine(String.Format("axis: LimitWorkArea = {0}, WorkAreaMin = {1} [°], WorkAreaMax = {2} [°]",
				                              axis.LimitWorkArea, axis.WorkAreaMin, axis.WorkAreaMax));
			}

			this.UpdateSensorAssembly(sensorAssembly);
		}

		IList<Tuple<int, SensorAssembly>> GetAllSensorAssembliesThatMayHostATweezer()
		{
			if (this.SensorAssemblies == null || this.SensorAssemblies.Length == 0)
			{
				// This returns null rather than an empty list when there are no slots; the caller
				// checks for both.
				return null;
			}

			List<Tuple<int, SensorAssembly>> result = new List<Tuple<int, SensorAssembly>>();

			int i = 0;
			foreach (SensorAssembly sensorAssembly in this.SensorAssemblies)
			{
				// Only slots whose sensor is an IPullSensor are offered. The counter i still
				// advances for every slot, including nulls, so each tuple keeps its real slot
				// index.
				if (sensorAssembly != null && (sensorAssembly.Sensor as IPullSensor) != null)
				{
					result.Add(new Tuple<int, SensorAssembly>(i, sensorAssembly));
				}

				++i;
			}

			return result;
		}

		/// <summary>this function finds the one who owns this serialnumber (is overly complicated since a sensor may be null)</summary>
		/// <exception cref="MeasurementUnitException">when sensor cannot be found</exception>
		private int GetIndexOfSensorAssembly(string serialNumber)
		{
			int index = 0;
			foreach (SensorAssembly sensorAssembly in this.SensorAssemblies)
			{
				if (sensorAssembly != null)
				{
					ISensor sensor = sensorAssembly.Sensor;
					// The first slot whose sensor has this serial number wins. If two slots hold
					// the same serial number, the lower index is returned. Slots that are null, or
					// that have no sensor, are skipped but still counted so the index stays
					// aligned with the array.
					if ((sensor != null) && (sensor.SerialNumber == serialNumber))
					{
						return index;
					}
				}
				++index;
			}
			throw new MeasurementUnitException(
				String.Format("Sensor with serialnumber '{0}' cannot be found in measurement unit", serialNumber), 
				ApplicationErrors.NotSpecified);
		}

		public UIElement GetSetup(ITouchdownExecution touchdownExecution, ISensorController sensorController, 
		                          ITester tester, IBusyIndicator busyIndicator) {
			return new UserControlAssemblySetupMU(this, touchdownExecution, sensorController, tester, busyIndicator);
		}

		public UIElement GetSetupSensors (IBusyIndicator busyIndicator, String sensorDirectory, ISensorController sensorController, 
		                                  IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider) {
			return new UserControlAssemblySetupSensor(this, busyIndicator, sensorDirectory, sensorController, MachineParameters, ApplyLoadProvider);
		}

		#region eeprom access, MU-specific post data conversion methods, so to let us contain all mu-specific knownledge to this dll

		/// <summary>
		/// Calls to this method are removed from callers compiled without DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		public void TestEepromProgramming () {
			foreach (ImageStoreImpl.ImageStoreImpl store in imageStores) {
				store.Test();
			}
		}
		#endregion eeprom access, MU-specific post data conversion methods, so to let us contain all mu-specific knownledge to this dll

		#region testinterface
		public void GetDefaultParametersCleanToolProcedure(out double minPosition, out double maxPosition, out double speed, out double maxSpeed)
		{
			// A missing active assembly and a sensor that cannot rotate both end in the same
			// BaseMuException.
			IHasPAxis ipa = this.ActiveSensorAssembly?.Sensor as IHasPAxis;
			if (ipa == null)
			{
				throw new BaseMuException("This sensor has no possibility to rotate", BaseMuApplicationErrors.MotionControllerDoesNotSupportRotationalAxis);
			}
			ipa.GetDefaultParametersCleanToolProcedure(out minPosition, out maxPosition, out speed, out maxSpeed);
		}
		#endregion testinterface
	}
}
