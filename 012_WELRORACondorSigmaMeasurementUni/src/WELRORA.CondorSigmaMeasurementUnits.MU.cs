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

		void DeferredCtor()
		{
			referenced=false;
			// -1 matches no slot index, so any real index compares as different.
			_lastSensorPositionIndexReportedToUpperLayers = -1;
			_lastClampSent = null;
            ReferenceSegments = new ObservableCollection<MuReferenceSegment>();
			MaintenanceTouchdownSensorElectricalTest1 = new MaintenanceTouchdownSensorElectricalTest1(this);
			MaintenanceTouchdownSensorElectricalTest2 = new MaintenanceTouchdownSensorElectricalTest2(this);
			MaintenanceTouchdownSensorMechanicalTest1 = new MaintenanceTouchdownSensorMechanicalTest1(this);
			MaintenanceTouchdownSensorMechanicalTest2 = new MaintenanceTouchdownSensorMechanicalTest2(this);
			MaintenanceTouchdownSensorMechanicalTest3 = new MaintenanceTouchdownSensorMechanicalTest3(this);
		}
		void SetSensorProperties () {
			// Without an active assembly, ActiveSensorName keeps its previous value.
			if (ActiveSensorAssembly == null) { return; }
			ActiveSensorName = ActiveSensorAssembly.Name;
		}
		/// <summary>this one is used by the software</summary>
		void CheckFirmwareVersion (string firmwareDir) {
			try {
				string strNewestVersion;
				versionShipped = SoftwareVersionMatcher_Major_Minor_Build_Revision.GetNewestVersion(firmwareDir, this.baseFilenameFirmware, out strNewestVersion);
				// An update is offered both when the shipped firmware is newer and when it is
				// older than the loaded one. Only the wording of the message differs.
				if (versionShipped != VersionFirmware) {
					string msg = (versionShipped>VersionFirmware) ? 
						String.Format(Resources.F2_Found_new_mu_firmware_currently_loaded_is , this.VersionFirmware, versionShipped)
						:
						String.Format(Resources.F2_Originally_shipped_with_older_mu_firmware_currently_loaded_is , this.VersionFirmware, versionShipped)
						;
					// pathNewestFirmware is a field read when the user answers, not when the error
					// is raised. A later call that changes it also changes which image this prompt
					// loads.
					pathNewestFirmware = Path.Combine(firmwareDir, strNewestVersion);
					ResolvableException reSolv = new ResolvableException (msg , ResolvableExceptionErrors.FirmwareVersionUpdatable, 
					                                                      (parent) => {
						MessageBoxResult response = Utils.MessageBoxImpl.MessageBoxShow(parent, Resources.Warning_update_firmware, Resources.Title_update_firmware, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
						if (response == MessageBoxResult.OK) {
							LastLocationMuFirmwareImage = pathNewestFirmware; //force the Firmwareimage to the newest version found
							StartBootloader(parent);
							return true;
						}
						else {
							return false;
						}
					});
					Utils.ReportError(reSolv);
				}
			} 
			catch (Exception ex) {
				// Any failure, such as an unreadable firmware directory, is handled here and not
				// rethrown. In that case no update is offered.
				Utils.HandleException(ex);
			}
		}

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
		/// Checks whether all tweezers, connected to the MBT, are mapped
		/// to an existing sensor.
		/// </summary>
		private void CheckWhetherAllTweezersHaveBeenMapped(IEnumerable<String> tweezerSerialNumbers)
		{
			// A null list skips only this direction of the check;
			// CheckIfAllMappedTweezersAreAvailable is still called with it.
			if (tweezerSerialNumbers == null)
			{
				return; // no tweezers are connected to the MBT
			}

			foreach (String tweezerSerialNumber in tweezerSerialNumbers)
			{
				// Three search parameters are involved:
				// (1) sensor(1 S, 2 S or RS) , (2) serial number of tweezer, (3) the index of the tweezer
				// The third item (the index of the tweezer) serves a mere informational purpose and is
				// not required for instantiation of a tweeze.
				// However,
				// the first two items (sensor + serial number) play an essential role:
				// that is what glues a certain tweeze to a specific sensor.

				if (!HasTweezerSerialNumberBeenMapped(tweezerSerialNumber))
				{
					String msg = String.Format(Resources.F1_Tweezer_with_serial_number_has_not_yet_been_mapped, tweezerSerialNumber);
					// a resolvable error means: present the message to the user, with a cancel button,
					// and when user clicks yes, then we call AskUserToAssignTweezerToSensorAssembly.....
					Utils.ReportError(new ResolvableException(msg, ResolvableExceptionErrors.TweezerIsNotYetMapped, (parent) =>
					                                          {
						return this.AskUserToAssignTweezerToSensorAssembly(parent, tweezerSerialNumber);                                                          
					}));
				}
			}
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
						Utils.ReportError(new ResolvableException(msgBld.ToString(), ResolvableExceptionErrors.TweezerNotConnected, (parent) =>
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

		private bool AskUserToRemoveTweezerFromSensorAssembly(Window parent, ISensorAssembly sensorAssembly)
		{
			MessageBoxResult result = 
				Utils.MessageBoxImpl.MessageBoxShow(parent, 
				                                    Resources.Resolve_this_error_by_detaching_the_tweezer_from_its_sensor_assembly,
				                                    MessageBoxButton.YesNo,
				                                    MessageBoxImage.Question,
				                                    MessageBoxResult.No);
			if (result == MessageBoxResult.Yes)
			{
				// Detaching runs in the background, and true is returned before it completes.
				// Failures are only passed to HandleException there.
				Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(null, "AskUserToRemoveTweezerFromSensorAssembly");
					try 
					{
						this.DetachTweezerFromSensorAssembly(sensorAssembly);
						// After detaching, the work-area limit is also cleared on the unit for
						// R_and_X.
						this.SendCommandMUClearWorkArea(MuMotionAxes.R_and_X);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);	
					}
				});   
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// This function brings about the ramifications for a sensor assembly when a tweezer is detached.
		/// Will for instance remove the Serial number from IHasTweezer, and set limitworkarea for
		/// the rotational axis.
		/// </summary>
		private void DetachTweezerFromSensorAssembly(ISensorAssembly sensorAssembly)
		{
			Trace.WriteLine(String.Format("{0}('{1}')", 
			                              Utils45.GetNameOfCallingFunction("DetachTweezerFromSensorAssembly"),
			                              sensorAssembly.Name));

			ToolWithTweezerInfo toolInfo = sensorAssembly.Tool as ToolWithTweezerInfo;
			if (toolInfo != null)
			{
				SensorAssembly sa = sensorAssembly as SensorAssembly;
				if (sa != null)
				{
					// Rebuilding the tool as a plain BaseTool drops SerialNoCorrespondingTweezer.
					// HasTweezerSerialNumberBeenMapped then no longer matches this assembly.
					sa.Tool = new BaseTool(toolInfo);
					Trace.WriteLine(String.Format("Changed the tool's type to '{0}' (this removes the serial number)",
					                              sa.Tool.GetType()));
				}
			}

			PullSensor ps = sensorAssembly.Sensor as PullSensor;
			if (ps != null)
			{
				// note: the reference is a copy (so no need to clone it)
				RotationalAxisMeasurementUnit axis = ps.Axis;
				// path limitation
				axis.LimitWorkArea = false;
				Trace.WriteLine(String.Format("axis: LimitWorkArea = {0}, WorkAreaMin = {1} [°], WorkAreaMax = {2} [°]",
				                              axis.LimitWorkArea, axis.WorkAreaMin, axis.WorkAreaMax));
			}

			// This runs even when the tool had no tweezer info and the sensor is not a PullSensor.
			this.UpdateSensorAssembly(sensorAssembly);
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

			SimpleWindow theWindow = Utils.GetSimpleWindowOkCancel(Resources.Found_new_tweezer, stackPanel, parent);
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

		/// <summary>
		/// need this getter to read from config image (for ram and eeproms that contain sensors assemblies  the get/set must access the image!)
		/// </summary>
		internal ImageStoreForSensorAssembly GetImageStoreForSensorAssembly(int index) { return imageStoreSensorAssemblies[index];}

		/// <summary>
		/// this function directly returns the image store (from the instantiated array, without reencoding the eeprom or to ram)
		/// </summary>
		internal ImageStoreForSensorAssembly GetImageStoreForSensorAssemblyBySensorSerialNumber(string serialNumber)
		{
			// The returned index is used directly into imageStoreSensorAssemblies. This holds only
			// because both arrays are created with MaxNrOfAssemblies entries and are filled in the
			// same slot order.
			int index = GetIndexOfSensorAssembly(serialNumber);
			return GetImageStoreForSensorAssembly(index);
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
		/// <summary>this function finds the one who owns this sensor (is overly complicated since a sensor may be null)</summary>
		/// <exception cref="MeasurementUnitException">when sensor cannot be found</exception>
		private ImageStoreForSensorAssembly GetImageStoreForSensorAssembly(SensorAssembly sensorAssembly)
		{
			ISensor sensor = sensorAssembly.Sensor;
			if (null != sensor)
			{
				int index = GetIndexOfSensorAssembly(sensor.SerialNumber);
				return GetImageStoreForSensorAssembly(index);
			}
			// An assembly without a sensor yields null here instead of the exception that
			// GetIndexOfSensorAssembly throws for an unknown serial number.
			return null;
		}


		static string GetUserFriendlyName (MuChip muChip) {
			switch (muChip) {
				case MuChip.Rmu: return "Configuration RMU";
				case MuChip.EepromSensorL:
				case MuChip.EepromSensorR:
				case MuChip.EepromSensor1:
				case MuChip.EepromSensor2:
				case MuChip.EepromSensor3:
				case MuChip.EepromSensor4:
					// The number shown is one plus the distance from EepromSensorL in the enum.
					// EepromSensorL gives "Eeprom sensor no 1", and the next enum value gives
					// "Eeprom sensor no 2".
					return String.Format("Eeprom sensor no {0}", 1+ (byte) (muChip - MuChip.EepromSensorL) );
				default:
					throw new ArgumentOutOfRangeException (muChip.ToString());
			}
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

		void CreateWaitHandles () {
			eventMotionAborted                       = new ManualResetEvent(false);
			waitReadyReceivedPositionIndexActiveSensor      = new ManualResetEvent(false);
			waitReadyInitialize                      = new ManualResetEvent(false);
			waitReadyToolProtectUpperLimit = new ManualResetEvent(false);
			waitReadyBuildTimeEventReceived     = new ManualResetEvent(false);
			waitReadyToolClamped                     = new ManualResetEvent(false);
			waitReadyHoming                          = new ManualResetEvent(false);
			waitReadyMoveAbsPositionRotational       = new ManualResetEvent(false);
			waitReadyReceivedSensorState                      = new ManualResetEvent(false);
			waitReadyPushEepromData                    = new ManualResetEvent(false);
			waitReadyRebuildCache                    = new ManualResetEvent(false);
			waitReadyReceivedEepromState                    = new ManualResetEvent(false);
			waitReadyReceivedFrontEndRegisterValue   = new ManualResetEvent(false);
			waitReadyReceivedSensorTemperature                = new ManualResetEvent(false);
			waitReadyCalibrationRun                  = new ManualResetEvent(false);
			waitReadyTouchdownSensorADC              = new ManualResetEvent(false);
			waitReadySensorOutputAnalog              = new ManualResetEvent(false);
			waitReadySensorOutputDigital             = new ManualResetEvent(false);
			waitReadyGetTestPin                      = new ManualResetEvent(false);
			waitReadyGetShearHeightClampEncoderCounter=new ManualResetEvent(false);
			waitReadyGetTouchdownSensorRange         = new ManualResetEvent(false);
			// These two handles start signaled, unlike every other handle here, which stays
			// blocked until its reply sets it. A wait on either before any command has been sent
			// returns at once.
			waitReadyGeneric                         = new ManualResetEvent(true);
			waitReadyGetPosition = new ManualResetEvent(true);
		}

		/// <summary>create place holders to contain sensor information (one for each possible sensor)</summary>
		private void CreatePlaceHoldersForSensorInfo()
		{
			SensorStateClasses = new SensorStateClass[MaxNrOfAssemblies];
			for (int i = 0; i < SensorStateClasses.Length;  ++i )
			{
				SensorStateClasses[i] = new SensorStateClass();
			}
		}
		/// <summary>when the object has been constructed</summary>
		protected override void ThingsToDoWhenObjectIsCompletelyConstructed () {
			// The base class finishes first. The wait handles are created before anything that
			// could wait on them.
			base.ThingsToDoWhenObjectIsCompletelyConstructed();
			CreateWaitHandles();
			CreatePlaceHoldersForSensorInfo();
			// create the image store objects
			imageStores = new List<ImageStoreImpl.ImageStoreImpl>();
			imageStoreConfigImage = new ImageStoreForConfigurationData("MU", 0, this);
			// The MU configuration store is added first, so it comes before the sensor stores. The
			// sensor stores follow in slot order.
			imageStores.Add(imageStoreConfigImage);
			// create the positions where the sensor information will be made persistent in configuration information in ram
			this.SensorAssemblies = new SensorAssembly[MaxNrOfAssemblies];
			for ( int i = 0; i < SensorAssemblies.Length; ++i)
			{
				// Index records the slot position, matching the index used for the image stores.
				SensorAssemblies[i] = new SensorAssembly() { Index=i };
			}
			// create positions where images of the EEPROMs will be kept temporarily in ram
			imageStoreSensorAssemblies = new ImageStoreForSensorAssembly[MaxNrOfAssemblies];
			// The sensor EEPROM chips are walked by adding one to the enum value for each slot,
			// starting at EepromSensorL. Slot i therefore gets chip EepromSensorL + i as its store
			// id and name. If MaxNrOfAssemblies runs past the sensor EEPROM values,
			// GetUserFriendlyName throws ArgumentOutOfRangeException and construction fails.
			MuChip muChip = MuChip.EepromSensorL; 
			for (int i = 0; i < imageStoreSensorAssemblies.Length; ++i) {
				ImageStoreForSensorAssembly imageStore = new ImageStoreForSensorAssembly (GetUserFriendlyName(muChip), (int)muChip, this);
				imageStoreSensorAssemblies [i] = imageStore;
				muChip = (MuChip)((byte)muChip+1);
			}
			imageStores.AddRange(imageStoreSensorAssemblies);

			// -1 matches no slot index, since slots run from 0 to MaxNrOfAssemblies-1; it stands
			// for no active sensor.
			this.PositionIndexActiveSensor = -1;
			LastError = MUerrorEnums.None;
			LastErrorMsg = null;
		}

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
		/// <summary> this command will give the position of theencoder at that instant.</summary>
		/// <param name="rotationalAxis">only Rotational1 is supported</param>
		/// <param name="updateNowAndWait">when returning from this method, it is guaranteed that the current position is known in the object (only valid when the axis isn't moving)</param>
		/// <returns>for Rotational2 the function always return 0</returns>
		public Double GetPositionRotational(RotationalAxis rotationalAxis, bool updateNowAndWait) 
		{			
			// Only Rotational1 is read. Any other axis returns 0.0 without contacting the unit.
			if (rotationalAxis == RotationalAxis.Rotational1)
			{
				if (updateNowAndWait)
				{
					try
					{
						String nameFunction = Utils45.GetNameOfCallingFunction("GetPositionRotational");
						// The timeout here is 1. A timeout is logged as expected and not rethrown,
						// so the position returned below may be the last one known rather than a
						// fresh one.
						SendCommandSync(
							// action to execute
							() => SendCommandMUSendEventOnce(eventGroupMU.Motion),
							// pass nice tracing message
							nameFunction,
							// pass the true wait cycle to wait for 
							this.waitReadyGetPosition,
							"waitReadyGetPosition",
							// timeout, shouldn't take more than 1 second
							1, 
							BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose); // ok - it can be verbose stuff
					}
					catch (ApplicationTimeoutException ex)
					{
						// we don't want to rethrow this, because
						// -> we just log it as expected, and subsequently continue
						Utils.HandleExpectedException(ex, bKnownException: true);
					}
				}
				// Without a P axis, 0.0 is returned even for Rotational1 and even after the
				// refresh above.
				if (HasPAxis && (AxisP != null) )
				{
					return AxisP.AbsPosition;
				}
			}
			return 0.0;
		}

		public double GetRelativePosition()
		{
			if (HasPAxis && (AxisP != null) )
			{
				return AxisP.RelPosition;
			}
			return 0.0;
		}

		/// <summary>need to know the maximum speed of the rotational axes to adjust the speeds</summary>
		public double GetMaxRotationalAxisSpeed(RotationalAxis rotationalAxis)
		{
			// Any axis other than Rotational1, or the lack of a P axis, gives 0.0. A caller
			// dividing by this speed must handle zero.
			if ((rotationalAxis == RotationalAxis.Rotational1) && HasPAxis && (AxisP != null) )
			{
				return AxisP.MaxSpeed;
			}
			return 0.0;
		}

		public void GotoAbsPositionRotational(RotationalAxis rotationalAxis, Double positionInDegrees, Double speedInDegreesPerSec)
		{
			if ((rotationalAxis == RotationalAxis.Rotational1) && HasPAxis && (AxisP != null) )
			{
				Trace.WriteLine(String.Format (CultureInfo.InvariantCulture, "{0}({1:F2} [°], {2:F1} [°/s])", Utils45.GetNameOfCallingFunction("GotoAbsPositionRotational"), positionInDegrees, speedInDegreesPerSec));
				// When the axis controller normalises angles itself, the raw encoder position is
				// sent. GetOptimalPosition and the normalisation below are skipped.
				if (AxisP.AngleNormalisationDoneByAxisController) {
					SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.R_and_X, AxisP.PositionToEncoderPosition(positionInDegrees), speedInDegreesPerSec);
					return;
				}
				RotationalDirection angularDir;
				positionInDegrees = this.GetOptimalPosition(AxisP.AbsPosition, positionInDegrees, out angularDir);
				var position = Utils.NormateBetweenMinus180InclusiveAnd180(AxisP.PositionToEncoderPosition(positionInDegrees));
				// The comparison is strict. Firmware equal to
				// minimumVersionMoveAbsPositionExtended takes the plain command, and the direction
				// chosen by GetOptimalPosition is then not sent.
				if (VersionFirmware > minimumVersionMoveAbsPositionExtended) {
					SendCommandMUMoveAbsPositionRotationalExtendedSync(MuMotionAxes.R_and_X, position, speedInDegreesPerSec, angularDir);
				}
				else  {
					SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.R_and_X, position, speedInDegreesPerSec);
				}
			}
		}

		public void GotoRelPosition (Double distanceInDegrees, Double speedInDegreesPerSec, bool async) 
		{
			if (HasPAxis)
			{
				Trace.WriteLine(String.Format (CultureInfo.InvariantCulture, "{0}({1:F2} [°], {2:F1} [°/s])", Utils45.GetNameOfCallingFunction("GotoRelPosition"), distanceInDegrees, speedInDegreesPerSec));
				if (async)
				{
					SendCommandMUMoveRelPositionRotationalSyncAsync(MuMotionAxes.R_and_X, distanceInDegrees, speedInDegreesPerSec, true);
				}
				else
				{
					SendCommandMUMoveRelPositionRotationalSync(MuMotionAxes.R_and_X, distanceInDegrees, speedInDegreesPerSec);
					// only if immediately requesting the position can we use the display of the 'rel position'-field in the gui
					this.GetPositionRotational(RotationalAxis.Rotational1, true);
				}
			}
		}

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
