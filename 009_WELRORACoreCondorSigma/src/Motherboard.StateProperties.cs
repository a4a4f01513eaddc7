/*
 * Holds the observable state of the motherboard: connection, safety, abort, firmware, force and
 * settings values that views and other parts of the class read. Most setters compare the new value
 * first, store it, and raise PropertyChanged. Some setters also raise notifications for values
 * derived from them, such as TesterState, or run follow-up steps such as EvaluatePauseRequest and
 * EvaluateAbortStates. Safety and touchdown flags are combined on each read into MachineStalled, a
 * cause text and a status brush. The channel setters attach the receive handler and update the
 * connection flags, and several properties read and write Settings.Default directly instead of a
 * field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
	public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice,
		IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration,
		INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
	{
		/// <summary>
		/// Returns false when AxesLinear is null or empty; otherwise it returns MovesHead of the
		/// first entry only. It raises no notification of its own.
		/// </summary>
		public bool HeadMovesWithXAxis
		{
			get
			{
				if (AxesLinear == null) { return false; }
				if (this.AxesLinear.Count < 1) { return false; }
				return this.AxesLinear[0].MovesHead;
			}
		}

		public bool RecordingForceData
		{
			get => _recordingForceData;
			set
			{
				// Each compare-then-assign setter in this file raises nothing and runs no side
				// effects when the new value equals the stored one.
				if (_recordingForceData != value)
				{
					_recordingForceData = value;
					base.OnPropertyChanged(nameof(RecordingForceData));
				}
			}
		}

		public bool IgnoreJoystickButtons
		{
			get => _ignoreJoystickButtons;
			set
			{
				if (_ignoreJoystickButtons != value)
				{
					_ignoreJoystickButtons = value;
					// The trace is written after the assignment, so it logs the new value.
					Trace.WriteLine(string.Format("{0} = {1}", nameof(IgnoreJoystickButtons), IgnoreJoystickButtons));
					base.OnPropertyChanged(nameof(IgnoreJoystickButtons));
				}
			}
		}

		public bool Flashing
		{
			get => _flashing;
			set
			{
				if (_flashing != value)
				{
					_flashing = value;
					base.OnPropertyChanged(nameof(Flashing));
				}
			}
		}

		public bool ForceFilterEnabled
		{
			get => _forceFilterEnabled;
			set
			{
				if (_forceFilterEnabled != value)
				{
					_forceFilterEnabled = value;
					base.OnPropertyChanged(nameof(ForceFilterEnabled));
				}
			}
		}

		public string LastForceFilterSent
		{
			get { return _lastForceFilterSent; }
			set
			{
				if (_lastForceFilterSent != value)
				{
					_lastForceFilterSent = value;
					base.OnPropertyChanged(nameof(LastForceFilterSent));
				}
			}
		}

		public bool IsConnected
		{
			get => _isConnected;
			// The setter is private; in this file only the channel setter changes it.
			private set
			{
				if (_isConnected != value)
				{
					_isConnected = value;
					base.OnPropertyChanged(nameof(IsConnected));
				}
			}
		}

		public bool LogPidEvents
		{
			get => _logPidEvents;
			set
			{
				if (_logPidEvents != value)
				{
					_logPidEvents = value;
					base.OnPropertyChanged(nameof(LogPidEvents));
				}
			}
		}

		public bool OneOrMoreAxesNotReferenced
		{
			get => _oneOrMoreAxesNotReferenced;
			set
			{
				if (_oneOrMoreAxesNotReferenced != value)
				{
					_oneOrMoreAxesNotReferenced = value;
					base.OnPropertyChanged(nameof(OneOrMoreAxesNotReferenced));
					// TesterState is computed from this flag on each read, so its notification is
					// raised here as well.
					base.OnPropertyChanged(nameof(TesterState));
				}
			}
		}


		#region emergency switch

		public bool EmergencySwitchApplied
		{
			get => _emergencySwitchApplied;
			set
			{
				if (_emergencySwitchApplied != value)
				{
					_emergencySwitchApplied = value;
					base.OnPropertyChanged(nameof(EmergencySwitchApplied));
					// This flag feeds MachineStalled, MachineStalledCause and
					// ToolProtectStateColor but not TesterState.
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		/// <summary>
		/// In MachineStalledCause this flag appears as "Cabin door open". nameof yields the
		/// lower-case name, so listeners must match that spelling.
		/// </summary>
		protected bool axisControlUnsafe
		{
			get => _axisControlUnsafe;
			set
			{
				if (_axisControlUnsafe != value)
				{
					_axisControlUnsafe = value;
					base.OnPropertyChanged(nameof(axisControlUnsafe));
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		/// <summary>
		/// In MachineStalledCause this flag appears as "Touchdown unsafe".
		/// </summary>
		protected bool touchdownUnsafe
		{
			get => _touchdownUnsafe;
			set
			{
				if (_touchdownUnsafe != value)
				{
					_touchdownUnsafe = value;
					base.OnPropertyChanged(nameof(touchdownUnsafe));
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		protected bool axesUnpowered
		{
			get => _axesUnpowered;
			set
			{
				if (_axesUnpowered != value)
				{
					_axesUnpowered = value;
					base.OnPropertyChanged(nameof(axesUnpowered));
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		public bool GPSafetySwitch1
		{
			// This switch stalls the machine only while SafetySwitch1CausesAbort is true. Its
			// setter raises only its own notification.
			get => _gpSafetySwitch1;
			set
			{
				if (_gpSafetySwitch1 != value)
				{
					_gpSafetySwitch1 = value;
					base.OnPropertyChanged(nameof(GPSafetySwitch1));
				}
			}
		}

		public bool GPSafetySwitch2
		{
			get => _gpSafetySwitch2;
			set
			{
				if (_gpSafetySwitch2 != value)
				{
					_gpSafetySwitch2 = value;
					// Reports the change as digital input 5 before the property notification, so
					// that call sees the new value already stored.
					OnDigitalInputChanged(5, value);
					base.OnPropertyChanged(nameof(GPSafetySwitch2));
				}
			}
		}

		public bool GPSafetySwitch3
		{
			get => _gpSafetySwitch3;
			set
			{
				if (_gpSafetySwitch3 != value)
				{
					_gpSafetySwitch3 = value;
					// Same as switch 2, but reported as digital input 4.
					OnDigitalInputChanged(4, value);
					base.OnPropertyChanged(nameof(GPSafetySwitch3));
				}
			}
		}
		#endregion

		#region firmware versions etc

		public Version VersionFirmware
		{
			get => _versionFirmware;
			set
			{
				// System.Version overloads != to compare components, so assigning an equal version
				// held in another instance raises nothing.
				if (_versionFirmware != value)
				{
					_versionFirmware = value;
					base.OnPropertyChanged(nameof(VersionFirmware));
				}
			}
		}

		/// <summary>
		/// Recomputed on each read, so a changed ResourceDir takes effect at once. The cast throws
		/// if MachineParameters does not implement IMachineParametersResourceDir.
		/// </summary>
		protected internal string firmwareDir => Path.Combine(((IMachineParametersResourceDir)this.MachineParameters).ResourceDir, "Firmware");
		/// <summary>
		/// Both image paths are rebuilt from firmwareDir on each read.
		/// </summary>
		string pathServiceApp => Path.Combine(firmwareDir, @"CondorSigmaDspFirmware_Service.bin");
		string pathBootloaderApp => Path.Combine(firmwareDir, @"WelroraPridalinDsp_Bootloader.bin");

		public FlashImageLocation ImageLocationCurrentlyRunningDspFirmware
		{
			get => _imageLocationCurrentlyRunningDspFirmware;
			set
			{
				if (_imageLocationCurrentlyRunningDspFirmware != value)
				{
					_imageLocationCurrentlyRunningDspFirmware = value;
					base.OnPropertyChanged(nameof(ImageLocationCurrentlyRunningDspFirmware));
				}
			}
		}

		public ApplicationId KindOfCurrentlyRunningDspFirmware
		{
			get => _kindOfCurrentlyRunningDspFirmware;
			set
			{
				if (_kindOfCurrentlyRunningDspFirmware != value)
				{
					_kindOfCurrentlyRunningDspFirmware = value;
					base.OnPropertyChanged(nameof(KindOfCurrentlyRunningDspFirmware));
				}
			}
		}

		public bool BootloaderAppValid
		{
			get => _bootloaderAppValid;
			set
			{
				if (_bootloaderAppValid != value)
				{
					_bootloaderAppValid = value;
					base.OnPropertyChanged(nameof(BootloaderAppValid));
				}
			}
		}

		public bool ServiceAppValid
		{
			get => _serviceAppValid;
			set
			{
				if (_serviceAppValid != value)
				{
					_serviceAppValid = value;
					base.OnPropertyChanged(nameof(ServiceAppValid));
				}
			}
		}

		public bool DspAppValid
		{
			get => _dspAppValid;
			set
			{
				if (_dspAppValid != value)
				{
					_dspAppValid = value;
					base.OnPropertyChanged(nameof(DspAppValid));
				}
			}
		}

		/// <summary>
		/// These are plain auto-properties without notification, so bound views do not see their
		/// changes.
		/// </summary>
		public uint SampleIndexFallback { get; private set; }
		public bool FallbackDetected { get; set; }

		public uint UserData
		{
			get => _userData;
			private set
			{
				if (_userData != value)
				{
					_userData = value;
					base.OnPropertyChanged(nameof(UserData));
				}
			}
		}
		#endregion

		public TesterState TesterState
		{
			// Built on each read by starting at Ok and OR-ing in every active condition; for
			// example, with no channel and an unhomed axis the result is
			// CommunicationErrorNoChannel | MustBeHomed. MustBeHomed walks all linear axes on
			// every read.
			get
			{
				TesterState ret = TesterState.Ok;
				if (CommunicationErrorNoChannel)
				{ ret |= TesterState.CommunicationErrorNoChannel; }
				if (MustBeHomed)
				{ ret |= TesterState.MustBeHomed; }
				if (AbortStateAborted)
				{
					ret |= TesterState.Aborted;
				}
				if (this.configurationInvalid)
				{ ret |= TesterState.ConfigurationInvalid; }
				if (this.OneOrMoreAxesNotReferenced)
				{ ret |= TesterState.OneOrMoreAxesNotReferenced; }
				if (CommunicationErrorNoDataFromDsp)
				{ ret |= TesterState.CommunicationErrorNoDataFromDsp; }
				return ret;

			}
		}

		#region members

		#region lists of Tester subsystems

		/// <summary>
		/// Unlike the other lists, Axes has a public setter.
		/// </summary>
		public List<IAxis> Axes { get; set; }

		public List<ForceGraphData> ForceGraphDatas { get; private set; }

		/// <summary>
		/// list of events for the current MU.
		/// </summary>
		public List<IMeasurementEvent> MeasurementEvents { get; private set; }
		#endregion

		public bool GrrModeActive
		{
			get => _grrModeActive;
			private set
			{
				if (_grrModeActive != value)
				{
					_grrModeActive = value;
					base.OnPropertyChanged(nameof(GrrModeActive));
				}
			}
		}

		public bool CalibrationModeActive
		{
			get => _calibrationModeActive;
			private set
			{
				if (_calibrationModeActive != value)
				{
					_calibrationModeActive = value;
					base.OnPropertyChanged(nameof(CalibrationModeActive));
				}
			}
		}


		public double MaxSampleFrequency { get; private set; }
		public double SampleFrequencyScreenUpdate { get; private set; }


		public IMuCommandParser MeasurementUnitOrBootLoader
		{
			get => _measurementUnitOrBootLoader;
			private set
			{
				if (_measurementUnitOrBootLoader != value)
				{
					_measurementUnitOrBootLoader = value;
					// cameraOnMuPositionAssumed becomes true whenever the parser is cleared and
					// false whenever any parser is assigned. MeasurementUnit is derived from this
					// field, so its notification follows.
					this.cameraOnMuPositionAssumed = _measurementUnitOrBootLoader == null;
					base.OnPropertyChanged(nameof(MeasurementUnitOrBootLoader));
					base.OnPropertyChanged(nameof(MeasurementUnit));
					// The trace text is fixed and does not include the new value.
					Trace.WriteLine("cameraOnMuPositionAssumed");
				}
			}
		}

		/// <summary>
		/// Null when no parser is set or when the parser does not implement IMeasurementUnit.
		/// </summary>
		public IMeasurementUnit MeasurementUnit => _measurementUnitOrBootLoader as IMeasurementUnit;
		/// <summary>
		/// Null when no sensor assembly is active.
		/// </summary>
		public ISensor CurrentlyActiveSensor => CurrentlyActiveSensorAssembly?.Sensor;
		public ISensorAssembly CurrentlyActiveSensorAssembly { get; private set; }


		public bool MachineMoving
		{
			get => _machineMoving;
			private set
			{
				if (_machineMoving != value)
				{
					_machineMoving = value;
					base.OnPropertyChanged(nameof(MachineMoving));
					// A change in motion re-evaluates any pending pause request.
					EvaluatePauseRequest();
				}
			}
		}

		public bool MachineBusy
		{
			get => _machineBusy;
			set
			{
				if (_machineBusy != value)
				{
					_machineBusy = value;
					Trace.WriteLine(Utils.Timestamp + string.Format(" {0} = {1}", nameof(MachineBusy), MachineBusy));
					base.OnPropertyChanged(nameof(MachineBusy));
					// Abort states are evaluated before the pause request, so EvaluatePauseRequest
					// sees the abort state that matches the new busy value.
					this.EvaluateAbortStates();
					EvaluatePauseRequest();
				}
			}
		}

		public bool RunningAutomation
		{
			get => _runningAutomation;
			set
			{
				if (_runningAutomation != value)
				{
					_runningAutomation = value;
					Trace.WriteLine(Utils.Timestamp + string.Format(" {0} = {1}", nameof(RunningAutomation), RunningAutomation));
					base.OnPropertyChanged(nameof(RunningAutomation));
					EvaluatePauseRequest();
				}
			}
		}

		/// <summary>
		/// Virtual auto-property without notification.
		/// </summary>
		public virtual bool OnlineRemote { get; set; }

		public bool WaitForJoystickButton
		{
			get => _waitForJoystickButton;
			set
			{
				if (_waitForJoystickButton != value)
				{
					_waitForJoystickButton = value;
					Trace.WriteLine(string.Format("{0} = {1}", nameof(WaitForJoystickButton), WaitForJoystickButton));
					base.OnPropertyChanged(nameof(WaitForJoystickButton));
				}
			}
		}

		public bool AbortInProgress
		{
			get => _abortInProgress;

			set
			{
				if (_abortInProgress != value)
				{
					_abortInProgress = value;
					Trace.WriteLine(string.Format("{0} = {1}", nameof(AbortInProgress), AbortInProgress));
					base.OnPropertyChanged(nameof(AbortInProgress));
					// EvaluateAbortStates runs first, so the TesterState and AbortStateAborted
					// notifications that follow report the re-evaluated state.
					this.EvaluateAbortStates();
					base.OnPropertyChanged(nameof(TesterState));
					base.OnPropertyChanged(nameof(AbortStateAborted));
					try
					{
						// Setting the flag sets abortRequestedEvent and clearing it resets the
						// event; the null-conditional call skips a missing event.
						if (_abortInProgress)
						{ abortRequestedEvent?.Set(); }
						else
						{ abortRequestedEvent?.Reset(); }
					}
					catch (ObjectDisposedException ex)
					{
						// An ObjectDisposedException from a disposed event is handled as expected;
						// any other exception goes to Utils.HandleException. Both are caught here,
						// so the property value and notifications above stay in effect.
						Utils.HandleExpectedException(ex, true, false);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex, false);
					}
				}
			}
		}

		public bool AbortStateAborting
		{
			get => _abortStateAborting;
			// This flag adds "Aborting" to MachineStalledCause but does not count toward
			// MachineStalled.
			private set
			{
				if (_abortStateAborting != value)
				{
					_abortStateAborting = value;
					base.OnPropertyChanged(nameof(AbortStateAborting));
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		public bool AbortStateAborted
		{
			get => _abortStateAborted;
			private set
			{
				if (_abortStateAborted != value)
				{
					_abortStateAborted = value;
					base.OnPropertyChanged(nameof(AbortStateAborted));
					// This flag supplies the Aborted bit of TesterState.
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		public bool MustBeHomed
		{
			get => AnyAxisMustBeHomed;
		}
		private bool AnyAxisMustBeHomed
		{
			// True as soon as one linear axis reports Homed as false, or when the measurement unit
			// reports MustBeHomed. With a null or empty axis list and no measurement unit the
			// result is false; for example, two homed axes and no unit give false.
			get
			{
				if (this.LinearAxes != null)
				{
					foreach (var axis in this.LinearAxes)
					{
						if (!axis.Homed) { return true; }
					}
				}
				if (this.MeasurementUnit != null && this.MeasurementUnit.MustBeHomed)
				{ return true; }
				return false;
			}
		}

		public double CurrentForce
		{
			get => _currentForce;
			private set
			{
				if (_currentForce != value)
				{
					_currentForce = value;
					// The formatted string is updated before CurrentForce is announced, so
					// listeners of either value see a matching pair. NaN never equals itself, so
					// assigning NaN raises notifications every time.
					CurrentForceString = FormatCurrentForceString();
					base.OnPropertyChanged(nameof(CurrentForce));
				}
			}
		}

		public string CurrentForceString
		{
			get => _currentForceString;
			private set
			{
				if (_currentForceString != value)
				{
					_currentForceString = value;
					base.OnPropertyChanged(nameof(CurrentForceString));
				}
			}
		}

		public string CurrentForceStringUnit
		{
			get => _currentForceStringUnit;
			private set
			{
				if (_currentForceStringUnit != value)
				{
					_currentForceStringUnit = value;
					base.OnPropertyChanged(nameof(CurrentForceStringUnit));
				}
			}
		}


		/// <summary>
		/// 24 (fpga) - value from sensor is a 24bit unsigned int
		/// </summary>
		public int AccuracyInBits => 24;

		public double CurrentForceCount
		{
			get => _currentForceCount;
			private set
			{
				if (_currentForceCount != value)
				{
					_currentForceCount = value;
					base.OnPropertyChanged(nameof(CurrentForceCount));
					// Both un-nulled values are computed from this count, so their notifications
					// are raised with it.
					base.OnPropertyChanged(nameof(CurrentForceCountUnNulled));
					base.OnPropertyChanged(nameof(CurrentForceCountUnNulledSigned));
				}
			}
		}

		/// <summary>
		/// Adds back the averaged nulling offset; for example, a count of 1000 with an offset of
		/// 500 gives 1500.
		/// </summary>
		public double CurrentForceCountUnNulled => CurrentForceCount + NulledValueAveragedADCounts;

		/// <summary>
		/// MaxADCount / 2 is an integer division, so an odd maximum drops its remainder before the
		/// double sum.
		/// </summary>
		public double CurrentForceCountUnNulledSigned => CurrentForceCount + NulledValueAveragedADCounts - MaxADCount / 2;

		public int MinADCount => 0;
		public int MaxADCount => Motherboard.cMaxADCount;
		/// <summary>
		/// Integer division gives 4194303, so the signed range is -4194303 to 4194303.
		/// </summary>
		public int MaxADCountSigned => 8388607 / 2;
		public int MinADCountSigned => -MaxADCountSigned;
		public double SampleFrequency
		{
			get => _sampleFrequency;
			private set
			{
				if (_sampleFrequency != value)
				{
					_sampleFrequency = value;
					base.OnPropertyChanged(nameof(SampleFrequency));
				}
			}
		}

		public bool CommunicationErrorNoDataFromDsp
		{
			get
			{
				// The getter and setter lock on the same object, so reads from other threads never
				// see a half-finished update.
				lock (syncObjectCommunicationErrorNoDataFromDsp)
				{ return _communicationErrorNoDataFromDsp; }
			}
			private set
			{
				lock (syncObjectCommunicationErrorNoDataFromDsp)
				{
					if (_communicationErrorNoDataFromDsp != value)
					{
						_communicationErrorNoDataFromDsp = value;
						Trace.WriteLine(Utils.Timestamp + string.Format(" {0} = {1}", nameof(CommunicationErrorNoDataFromDsp), CommunicationErrorNoDataFromDsp));
						// A new error writes a second trace line; clearing the error clears the
						// progress report.
						if (_communicationErrorNoDataFromDsp)
						{ Trace.WriteLine("The Sigma does not seem to respond"); }
						else
						{ Utils.ClearReportProgress(); }
						// Notifications are raised while the lock is held. Monitor locks are
						// re-entrant, so handlers on the same thread can read this property.
						base.OnPropertyChanged(nameof(CommunicationErrorNoDataFromDsp));
						base.OnPropertyChanged(nameof(TesterState));
					}
				}
			}
		}

		public bool CommunicationErrorNoChannel
		{
			get => _communicationErrorNoChannel;
			private set
			{
				if (_communicationErrorNoChannel != value)
				{
					// Only the two channel setters in this file change this flag, and TesterState
					// reads it.
					_communicationErrorNoChannel = value;
					base.OnPropertyChanged(nameof(CommunicationErrorNoChannel));
					base.OnPropertyChanged(nameof(TesterState));
				}
			}
		}

		#region Touchdown flags

		public bool TDDetectedTDSensor
		{
			get => _tdDetectedTDSensor;
			private set
			{
				if (_tdDetectedTDSensor != value)
				{
					_tdDetectedTDSensor = value;
					base.OnPropertyChanged(nameof(TDDetectedTDSensor));
					// A detected touchdown colors the status yellow and is listed as a cause, but
					// does not make MachineStalled true.
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		public bool ToolProtectionErrorTDSensor
		{
			get => _toolProtectionErrorTDSensor;
			private set
			{
				if (_toolProtectionErrorTDSensor != value)
				{
					_toolProtectionErrorTDSensor = value;
					base.OnPropertyChanged(nameof(ToolProtectionErrorTDSensor));
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		public bool ToolProtectionErrorForceSensor
		{
			get => _toolProtectionErrorForceSensor;
			private set
			{
				if (_toolProtectionErrorForceSensor != value)
				{
					_toolProtectionErrorForceSensor = value;
					base.OnPropertyChanged(nameof(ToolProtectionErrorForceSensor));
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		public bool ForceSensorOverloadError
		{
			get => _forceSensorOverloadError;
			private set
			{
				if (_forceSensorOverloadError != value)
				{
					_forceSensorOverloadError = value;
					base.OnPropertyChanged(nameof(ForceSensorOverloadError));
					SignalAllTesterStateDependentProperties();
				}
			}
		}

		public System.Windows.Media.Brush ToolProtectStateColor
		{
			// The first matching condition picks the brush; for example, an overload together with
			// a detected touchdown gives DarkRed, not Yellow. A light curtain counts only when its
			// CausesAbort flag is set, and Green means none of the conditions hold.
			get
			{
				// the sequence of the if defines the importance and therefore the color.
				if (this.ForceSensorOverloadError)
				{ return System.Windows.Media.Brushes.DarkRed; }
				if (this.EmergencySwitchApplied)
				{ return System.Windows.Media.Brushes.IndianRed; }
				if (this.axisControlUnsafe)
				{ return System.Windows.Media.Brushes.IndianRed; }
				if (this.axesUnpowered)
				{ return System.Windows.Media.Brushes.IndianRed; }
				if (this.SafetySwitch1CausesAbort && this.GPSafetySwitch1)
				{ return System.Windows.Media.Brushes.IndianRed; } // "Light Curtain 1"
				if (this.SafetySwitch2CausesAbort && this.GPSafetySwitch2)
				{ return System.Windows.Media.Brushes.IndianRed; } // "Light Curtain 2"
				if (this.SafetySwitch3CausesAbort && this.GPSafetySwitch3)
				{ return System.Windows.Media.Brushes.IndianRed; } // "Light Curtain 3"

				if (this.touchdownUnsafe)
				{ return System.Windows.Media.Brushes.IndianRed; } // "Touchdown conditions unsafe"
				if (this.ToolProtectionErrorForceSensor)
				{ return System.Windows.Media.Brushes.Red; }
				if (this.ToolProtectionErrorTDSensor)
				{ return System.Windows.Media.Brushes.DarkOrange; }
				if (this.TDDetectedTDSensor)
				{ return System.Windows.Media.Brushes.Yellow; }
				return System.Windows.Media.Brushes.Green;
			}
		}

		/// <summary>
		/// Recomputed on every read.
		/// </summary>
		public string MachineStalledCause => GetMachineStalledCause();

		/// <summary>
		/// combined value with big priority
		/// </summary>
		public bool MachineStalled
		{
			// Returns at the first true condition. It checks the same conditions as
			// ToolProtectStateColor except TDDetectedTDSensor, and it ignores AbortStateAborting.
			get
			{
				if (this.ForceSensorOverloadError) { return true; }
				if (this.EmergencySwitchApplied) { return true; }

				if (this.axisControlUnsafe) { return true; }
				if (this.axesUnpowered) { return true; }
				if (this.SafetySwitch1CausesAbort && this.GPSafetySwitch1) { return true; }
				if (this.SafetySwitch2CausesAbort && this.GPSafetySwitch2) { return true; }
				if (this.SafetySwitch3CausesAbort && this.GPSafetySwitch3) { return true; }
				if (this.ToolProtectionErrorForceSensor) { return true; }
				if (this.ToolProtectionErrorTDSensor) { return true; }
				if (this.touchdownUnsafe) { return true; }
				return false;
			}
		}

		#endregion

		private string GetMachineStalledCause()
		{
			// Unlike MachineStalled, this collects every active cause in a fixed order and joins
			// them with "; ". For example, emergency switch plus unpowered axes gives the
			// emergency text, then "; Axes unpowered". With no cause it returns Resources.Ok.
			// Three of the texts are literals rather than resources.
			List<string> causes = new List<string>();
			if (this.EmergencySwitchApplied) { causes.Add(Resources.EmergencySwitch); }
			if (this.axisControlUnsafe) { causes.Add("Cabin door open"); }
			if (this.touchdownUnsafe) { causes.Add("Touchdown unsafe"); }
			if (this.axesUnpowered) { causes.Add("Axes unpowered"); }
			if (this.SafetySwitch1CausesAbort && this.GPSafetySwitch1) { causes.Add(Resources.DoorSwitch1); }
			if (this.SafetySwitch2CausesAbort && this.GPSafetySwitch2) { causes.Add(Resources.DoorSwitch2); }
			if (this.SafetySwitch3CausesAbort && this.GPSafetySwitch3) { causes.Add(Resources.DoorSwitch3); }
			if (this.ForceSensorOverloadError) { causes.Add(Resources.SensorOverload); }
			if (this.ToolProtectionErrorForceSensor) { causes.Add(Resources.ToolProtection); }
			if (this.ToolProtectionErrorTDSensor) { causes.Add(Resources.ToolProtectionTDsensor); }
			if (this.TDDetectedTDSensor) { causes.Add(Resources.TouchdownDetected); }
			if (this.AbortStateAborting) { causes.Add(Resources.Aborting); }
			if (causes.Count == 0) { return Resources.Ok; }
			return string.Join("; ", causes);
		}

		public bool HeadMounted
		{
			get => _headMounted;
			private set
			{
				if (_headMounted != value)
				{
					_headMounted = value;
					base.OnPropertyChanged(nameof(HeadMounted));
				}
			}
		}

		public bool JoysticksEnabled
		{
			get => _joysticksEnabled;
			private set
			{
				if (_joysticksEnabled != value)
				{
					_joysticksEnabled = value;
					base.OnPropertyChanged(nameof(JoysticksEnabled));
				}
			}
		}

		/// <summary>
		/// Compares exactly with zero, so only a limit of 0 counts as disabled.
		/// </summary>
		public bool ToolProtectionDisabled => this.CurrentForceLimit == 0;
		public double CurrentForceLimit
		{
			get => _currentForceLimit;
			private set
			{
				if (_currentForceLimit != value)
				{
					_currentForceLimit = value;
					base.OnPropertyChanged(nameof(CurrentForceLimit));
				}
			}
		}

		public double CurrentTemporaryForceLimit
		{
			get => _currentTemporaryForceLimit;
			private set
			{
				if (_currentTemporaryForceLimit != value)
				{
					_currentTemporaryForceLimit = value;
					base.OnPropertyChanged(nameof(CurrentTemporaryForceLimit));
				}
			}
		}

		public double NulledValueAveragedADCounts
		{
			get { return _nulledValueAveragedADCounts; }
			private set
			{
				if (_nulledValueAveragedADCounts != value)
				{
					_nulledValueAveragedADCounts = value;
					// Both un-nulled values include this offset, so they are re-announced here.
					base.OnPropertyChanged(nameof(this.NulledValueAveragedADCounts));
					base.OnPropertyChanged(nameof(this.CurrentForceCountUnNulled));
					base.OnPropertyChanged(nameof(this.CurrentForceCountUnNulledSigned));
				}
			}
		}

		public double TimedNullingFraction
		{
			get { return _timedNullingFraction; }
			set
			{
				if (_timedNullingFraction != value)
				{
					_timedNullingFraction = value;
					base.OnPropertyChanged(nameof(TimedNullingFraction));
				}
			}
		}

		public int SensorOverloadForceMinInAdCounts
		{
			get => _sensorOverloadForceMinInAdCounts;
			private set
			{
				if (_sensorOverloadForceMinInAdCounts != value)
				{
					_sensorOverloadForceMinInAdCounts = value;
					base.OnPropertyChanged(nameof(SensorOverloadForceMinInAdCounts));
				}
			}
		}

		public int SensorOverloadForceMaxInAdCounts
		{
			get => _sensorOverloadForceMaxInAdCounts;
			private set
			{
				if (_sensorOverloadForceMaxInAdCounts != value)
				{
					_sensorOverloadForceMaxInAdCounts = value;
					base.OnPropertyChanged(nameof(SensorOverloadForceMaxInAdCounts));
				}
			}
		}

		public double SensorOverloadForceMin
		{
			get => _sensorOverloadForceMin;
			private set
			{
				if (_sensorOverloadForceMin != value)
				{
					_sensorOverloadForceMin = value;
					base.OnPropertyChanged(nameof(SensorOverloadForceMin));
				}
			}
		}

		public double SensorOverloadForceMax
		{
			get => _sensorOverloadForceMax;
			private set
			{
				if (_sensorOverloadForceMax != value)
				{
					_sensorOverloadForceMax = value;
					base.OnPropertyChanged(nameof(SensorOverloadForceMax));
				}
			}
		}

		public bool ApplyAirValveAfterEachMeasurement
		{
			// Reads and writes Settings.Default directly. This setter does not call Save, so the
			// change stays in memory until the settings are saved elsewhere.
			get => Settings.Default.ApplyAirValveAfterEachMeasurement;
			set
			{
				if (Settings.Default.ApplyAirValveAfterEachMeasurement != value)
				{
					Settings.Default.ApplyAirValveAfterEachMeasurement = value;
					base.OnPropertyChanged(nameof(ApplyAirValveAfterEachMeasurement));
				}
			}
		}

		public double DurationAirValveAfterEachMeasurement
		{
			get => Settings.Default.DurationAirValveAfterEachMeasurement;
			set
			{
				if (Settings.Default.DurationAirValveAfterEachMeasurement != value)
				{
					Settings.Default.DurationAirValveAfterEachMeasurement = value;
					base.OnPropertyChanged(nameof(DurationAirValveAfterEachMeasurement));
				}
			}
		}

		public List<LightChannelClass> LightChannels { get; private set; }

		#region channel handling

		private IReadFileWriteFileAsync channel
		{
			get => _channel;
			set
			{
				// The DataReceived handler is attached only to a non-null channel. Assigning null
				// marks the channel as missing and the board as disconnected.
				_channel = value;
				if (_channel != null)
				{
					_channel.DataReceived += Channel_DataReceived;
					CommunicationErrorNoChannel = false;
					IsConnected = true;
				}
				else
				{
					CommunicationErrorNoChannel = true;
					IsConnected = false;
				}
			}
		}

		private IReadFileWriteFileAsync channelBulk
		{
			get => _channelBulk;
			set
			{
				_channelBulk = value;
				if (_channelBulk != null)
				{
					// The bulk channel gets the same receive handler only when the protocol uses a
					// separate channel for bulk data. This setter never changes IsConnected.
					if (this.communicationprotocolSeparateChannelForBulk)
					{
						_channelBulk.DataReceived += Channel_DataReceived;
					}
					CommunicationErrorNoChannel = false;
				}
				else
				{ CommunicationErrorNoChannel = true; }
			}
		}
		#endregion

		public bool MinimizeMessageBoxes
		{
			get => Settings.Default.MinimizeMessageBoxes;
			set
			{
				// There is no compare here, so every assignment raises a notification, and the
				// value is not saved.
				Settings.Default.MinimizeMessageBoxes = value;
				base.OnPropertyChanged(nameof(MinimizeMessageBoxes));
			}
		}

		public bool CameraMovesControlXYSimultanously
		{
			get => Settings.Default.CameraMovesControlXYSimultanously;
			set
			{
				if (Settings.Default.CameraMovesControlXYSimultanously != value)
				{
					Settings.Default.CameraMovesControlXYSimultanously = value;
					// Unlike the plain settings properties above, this one saves Settings.Default
					// at once.
					Settings.Default.Save();
					base.OnPropertyChanged(nameof(CameraMovesControlXYSimultanously));
				}
			}
		}

		public bool InitializeOutputsAtStartupOrExit
		{
			// Backed by the settings key InitializeOutputsAtPowerDownOrPowerUp, and saved on each
			// change.
			get => Settings.Default.InitializeOutputsAtPowerDownOrPowerUp;
			set
			{
				if (Settings.Default.InitializeOutputsAtPowerDownOrPowerUp != value)
				{
					Settings.Default.InitializeOutputsAtPowerDownOrPowerUp = value;
					Settings.Default.Save();
					base.OnPropertyChanged(nameof(InitializeOutputsAtStartupOrExit));
				}
			}
		}

		public bool ShowClosedLoopControlParameters
		{
			// Derived from MotionControl, whose setter raises this notification.
			get => this.MotionControl == MotionControl.ClosedLoopFeedForwardAndPID;
		}

		public MotionControl MotionControl
		{
			get => _motionControl;
			set
			{
				if (_motionControl != value)
				{
					_motionControl = value;
					base.OnPropertyChanged(nameof(MotionControl));
					base.OnPropertyChanged(nameof(ShowClosedLoopControlParameters));
				}
				// This loop runs on every assignment, even an unchanged one, so re-assigning the
				// current mode still brings any linear axis with a different mode into line.
				if (this.LinearAxes != null)
				{
					foreach (var a in this.LinearAxes)
					{
						if (a.MotionControlMode != value)
						{
							a.MotionControlMode = value;
						}
					}
				}
			}
		}

		public bool IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell
		{
			get => _ifZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell;
			set
			{
				// There is no compare here, so every assignment raises a notification.
				this._ifZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell = value;
				base.OnPropertyChanged(nameof(IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell));
			}
		}

		public string Name
		{
			get => _name;
			set
			{
				this._name = value;
				base.OnPropertyChanged(nameof(Name));
			}
		}

		public string SerialNumber
		{
			get => _serialNumber;
			set
			{
				this._serialNumber = value;
				base.OnPropertyChanged(nameof(SerialNumber));
			}
		}

		public DateTime BuildTime
		{
			// The setter is private; only code inside the class sets the build time.
			get => _buildTime;
			private set
			{
				if (_buildTime != value)
				{
					_buildTime = value;
					base.OnPropertyChanged(nameof(BuildTime));
				}
			}
		}

		public DateTime ManufacturingDate
		{
			get => _manufacturingDate;
			set
			{
				if (_manufacturingDate != value)
				{
					_manufacturingDate = value;
					base.OnPropertyChanged(nameof(ManufacturingDate));
				}
			}
		}

		public DateTime SigmaStartTime
		{
			get => _sigmaStartTime;
			private set
			{
				if (_sigmaStartTime != value)
				{
					_sigmaStartTime = value;
					base.OnPropertyChanged(nameof(SigmaStartTime));
				}
			}
		}
		#endregion
	}
}
