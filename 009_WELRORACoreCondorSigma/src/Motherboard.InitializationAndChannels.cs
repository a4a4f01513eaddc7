using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma {
	/// <summary>
	/// Core application class for CodorSigma.
	/// Responsible for communication with the DSP board and the functional 'core' of the application.
	/// </summary>
	public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable {
		#region Initialization etc. for this Partial Class file
		/// <summary>
		/// Allocates the <see cref="ManualResetEvent"/>s needed for this class.
		/// </summary>
		internal void InitializeWaitHandles() {
			eventDisposing         = new ManualResetEvent(false);

			waitReadyEeprom        = new ManualResetEvent(false);
			waitReadyInitialisation               = new ManualResetEvent(false);
			waitReadyMotionControl                = new ManualResetEvent(false);
			waitReadyCalibrationRun               = new ManualResetEvent(false);
			waitReadyHoming                = new ManualResetEvent(false);
			waitReadyUserData      = new ManualResetEvent(false);
			waitReadyHeadAttached = new ManualResetEvent(false);
			waitReadyEchoData = new ManualResetEvent(false);
			waitReadyFlashing = new ManualResetEvent(false);
			waitReadyPositioningComposed = new ManualResetEvent(false);
			waitReadyEnableJoystickMapping = new ManualResetEvent(false);
			waitSensorNulled = new ManualResetEvent(false);
			waitSamplesArrivedOrNothingToFlush = new ManualResetEvent(false);
			waitCurrentSampleIndex = new ManualResetEvent(false);
			waitValidityFlashImageLocation = new ManualResetEvent(false);
			waitProtocolVersion = new ManualResetEvent(false);

			motionAbortEvent = new ManualResetEvent(false);
			abortWaitJoystickEvent = new ManualResetEvent(false);
			touchdownEvent = new ManualResetEvent(false);
			toolprotectFromTouchdownSensorEvent = new ManualResetEvent(false);
			toolprotectFromForceSensorEvent = new ManualResetEvent(false);
			forceSensorOverloadEvent=new ManualResetEvent(false);
			endOfTestEvent = new ManualResetEvent(false);
			liftDetectedEvent = new ManualResetEvent(false);
			joystickButtonPressedEvent = new ManualResetEvent(false);
			nullingErrorReportedEvent  = new ManualResetEvent(false);

			abortRequestedEvent = new ManualResetEvent(false);
			iposVersionEvent = new ManualResetEvent(false);																			   
			waitHandleIposApplicationId = new ManualResetEvent(false);

			genericWaitHandle = new ManualResetEvent(false);
			genericErrorHandle = new ManualResetEvent(false);
			waitTemperature = new ManualResetEvent(false);
			waitConcCorrVelFactor = new ManualResetEvent(false);
			waitReadyGetExternalInput = new ManualResetEvent(false);
			waitReadyRevokeForceLimit = new ManualResetEvent(false);
		}
		#endregion

		#region handling of ActiveSensorAssemblyChanged event raised from of tester setup module
		/// <summary>
		/// Triggered when Sigma firmware has reported the availability of a (new) sensor module.
		/// (is done to replace the 'old' version that read w32 data from DSP RAM)
		/// </summary>
		private void MeasurementUnit_ActiveSensorAssemblyChanged(object sender, ActiveSensorAssemblyChangedEventArgs e) {
			Utils45.LogFunctionCallWithoutTimeStamp(this, "MeasurementUnit_ActiveSensorAssemblyChanged");
			try {
				// Stays false until every step below has finished, so an exception part way
				// through leaves the flag reporting a load that did not finish.
				sensorAssemblyLoadedCorrectly = false;

				int step = 0;
				// Clear flags relevant to activating new sensor.
				// (Note that we are still running on Sigma's reporting thread.)
				sensorMayMoveDown = true;
				tweezerMayMoveDown = true;

				// Clear out old data relevant to sensor assembly we just deactivated
				SendCommandGenericEnableSensorOverHeatedProtection(false);
				// The handler is taken off before DeActivate so that the old tweezer can no longer
				// change tweezerMayMoveDown once a new tweezer is in place.
				if (SelectedTweezer != null) {
					SelectedTweezer.SensorMayMoveDownStateChanged -= SelectedTweezer_TweezerMayMoveDownStateChanged;
					SelectedTweezer.DeActivate();
					SelectedTweezer = null;
				}

				Utils.ReportProgress("Tester: Sensor changed " + string.Format("step {0}, clearing lower limit", ++step));
				ClearLowerLimit();	// We never expect so much force to be applied to the new force sensor that the lower limit is exceeded.

				// Prepare new sensor assembly for use
				// (By setting the currently active IForceSensor property to the one just presented by Sigma.)
				ISensorAssembly newSensorAssembly = e.SensorAssembly;
				// CurrentlyActiveSensorAssembly must be set before
				// SetCurrentForceStringProperties, SendSensorSpecificDataToDsp and the steps after
				// them, which work on the new assembly.
				CurrentlyActiveSensorAssembly = e.SensorAssembly; // (Note that this has to happen *before* calling SetCurrentForceStringProperties etc.)

				bool isForceSensor = false;
				var newSensor = newSensorAssembly?.Sensor;
				if (newSensor != null) {
					SetCurrentForceStringProperties(newSensorAssembly.MaxValue);

					Utils.ReportProgress("Tester: Sensor changed " + string.Format("step {0}, sending sensor specific data to Sigma", ++step));
					SendSensorSpecificDataToDsp(newSensorAssembly, false);

					Utils.ReportProgress("Tester: Sensor changed " + string.Format("step {0}, enable null tracking", ++step));
					EnableNullTracking(true);

					Utils.ReportProgress("Tester: Sensor changed " + string.Format("step {0}, updating sensor temperature",++step));
					try {
						GetTemperatureOfForceSensor();
					} catch (BogusTemperatureMeasurementException ex) {  // Ignoring this error, it will resolve itself later on.
						Utils.HandleExpectedException(ex, false, false);
					}

					var sensorWithP = newSensor as IHasPAxis;
					if (sensorWithP != null)
					{
						// Only a sensor with a P axis counts as a force sensor; this value decides
						// below whether the joystick is mapped to the P axis or unmapped from it.
						isForceSensor = true;

						// When the version of the firmware has been read and the object representing the measurement unit has been created we can
						// disable the drivers of external motion platforms for firmware version X.X and above for compatibility purposes.

						// Check minimum version and omit external axis if available
						if (VersionFirmware >= minimumVersionDisableExternalServoAxis 
							&& MeasurementUnit != null 
							&& HasExternalMotionPlatform()){
								var axis = sensorWithP.Axis;
								if (axis != null &&
									axis.HasExternalAxisController)
									SendCommandConfigurationSwitchToExternalAxis(MotionAxes.P, true);
								else
									SendCommandConfigurationSwitchToExternalAxis(MotionAxes.P, false);
							}
					}

					ITool newTool = newSensorAssembly.Tool;
					if (newTool != null) {
						if (newTool is IHasTweezer) // look at tweezer
						{
							Trace.WriteLine(string.Format("Tool is associated with tweezer '{0}'",
								((IHasTweezer) newTool).SerialNoCorrespondingTweezer));
							try {
								// The null-conditional leaves SelectedTweezer null when no tweezer
								// container exists; in that case no tweezer is activated.
								SelectedTweezer = tweezerContainer
									?.GetTweezerBySerialNumber(((IHasTweezer) newTool).SerialNoCorrespondingTweezer);

								if (SelectedTweezer != null) {
									SelectedTweezer.Activate(CancellationToken.None);
									SelectedTweezer.SensorMayMoveDownStateChanged +=
										SelectedTweezer_TweezerMayMoveDownStateChanged;
								}
							} catch (Exception ex) {
								Utils.HandleException(ex, false);
							}
						}
					}
				}

				if (JoysticksConnected) {
					Utils.ReportProgress("Tester: Sensor changed " + string.Format("step {0}, (un)mapping joystick to p-axis", ++step));
					MapJoyStickAxis(JoystickMapping.MotionAxis_P, isForceSensor);
				}

				OnActiveSensorAssemblyChanged(e);
				Utils.ReportProgress("Initialization caused by 'change of sensor module (or its settings)' finished");

				sensorAssemblyLoadedCorrectly = true;
			} catch (Exception ex) {
				Utils.HandleException(ex, false);
			}
		}
		#endregion

		#region handling of SensorMayMoveDownStateChanged event raised from of tester setup module
		/// <summary>
		/// Triggered if the force sensor is allowed to move down over the heat source (again).
		/// </summary>
		private void MeasurementUnit_SensorMayMoveDownStateChanged(object sender, SensorMayMoveDownEventArgs e) {
			try {
				sensorMayMoveDown = e.MayMoveDown;
				// Movement down over the heat source is allowed only when both the sensor and the
				// tweezer allow it.
				MoveAwayFromHeatSource(sensorMayMoveDown && tweezerMayMoveDown);
			} catch (Exception ex) {
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Triggered when state of associated tweezer changes (an associated tweezer exists).
		/// </summary>
		protected void SelectedTweezer_TweezerMayMoveDownStateChanged(object sender, SensorMayMoveDownEventArgs e) {
			Utils45.LogStartBackgroundTask(null, "SelectedTweezer_TweezerMayMoveDownStateChanged");
			try {
				tweezerMayMoveDown = e.MayMoveDown;
				// The same combined rule is used here as in
				// MeasurementUnit_SensorMayMoveDownStateChanged, so whichever event comes last
				// decides using both flags.
				MoveAwayFromHeatSource(sensorMayMoveDown && tweezerMayMoveDown);
			} catch (Exception ex) {
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Triggers the protective movement away over a heat source.
		/// </summary>
		protected virtual void MoveAwayFromHeatSource(bool mayMoveDown) {
			if (mayMoveDown)
				SendTriggerSensorTemperatureOk(DoTriggers, CancellationToken.None);
			else
				SendTriggerSensorTemperatureTooHigh(DoTriggers, CancellationToken.None);
		}
		#endregion

		#region Tester
		/// <summary>
		/// Internal routine to be used by 'SensorAssemblyChanged'
		/// </summary>
		/// <param name="maxForceValue"></param>
		private void SetCurrentForceStringProperties(double maxForceValue) {
			if (UnitForcePreset.ForceUnit == EnForceUnit.Newton)
				SetCurrentForceStringPropertiesInN(maxForceValue);
			else
				SetCurrentForceStringPropertiesInGf(maxForceValue);
		}

		/// <summary>
		/// Internal routine, used by <see cref="SetCurrentForceStringProperties"/>.
		/// </summary>
		/// <param name="maxForceValue"></param>
		private void SetCurrentForceStringPropertiesInGf(double maxForceValue) {
			if (maxForceValue < 13.0.gf()) {
				forceFormat = "{0:F1}"; // can show [0.1 gf]
				// gf bands go up in steps of ten (13, 130, 1300 and 13000 gf), and each step drops
				// one decimal or switches to kgf so that the number of digits shown stays about
				// the same.
				forceStringFactor = 1/SiUnitsBase.NewtonPerGramForce;
				divideRoundMultiplyFactor = 1;
				CurrentForceStringUnit = "[gf]";
			} else if (maxForceValue < 130.0.gf()) {
				forceFormat = "{0:F0}"; // can show [1 gf]
				forceStringFactor = 1/SiUnitsBase.NewtonPerGramForce;
				divideRoundMultiplyFactor = 1;
				CurrentForceStringUnit = "[gf]";
			} else if (maxForceValue < 1300.0.gf()) {
				forceFormat = "{0:F2}"; // can show [0.01 kgf]
				forceStringFactor = 1/SiUnitsBase.NewtonPerKilogramForce;
				divideRoundMultiplyFactor = 1;
				CurrentForceStringUnit = "[kgf]";
			} else if (maxForceValue < 13000.0.gf()) {
				forceFormat = "{0:F1}"; // can show [0.1 kgf]
				forceStringFactor = 1/SiUnitsBase.NewtonPerKilogramForce;
				divideRoundMultiplyFactor = 1;
				CurrentForceStringUnit = "[kgf]";
			} else if (maxForceValue < 260000.0.gf()) {
				forceFormat = "{0:F0}"; // can show [1 kgf]
				forceStringFactor = 1/SiUnitsBase.NewtonPerKilogramForce;
				divideRoundMultiplyFactor = 1;
				CurrentForceStringUnit = "[kgf]";
			} else
				// more than 260 kgf; force shown with 1 kgf precision
			{
				forceFormat = "{0:F0}"; // can show [1 kgf]
				forceStringFactor = 1/SiUnitsBase.NewtonPerKilogramForce;
				divideRoundMultiplyFactor = 1;
				CurrentForceStringUnit = "[kgf]";
			}
			CurrentForceString = FormatCurrentForceString();
		}

		/// <summary>
		/// Internal routine, used by <see cref="SetCurrentForceStringProperties"/>.
		/// </summary>
		/// <param name="maxForceValue"></param>
		private void SetCurrentForceStringPropertiesInN(double maxForceValue) {
			// Every Newton band leaves forceStringFactor at 1, so the bands differ only in
			// decimals and in the rounding step used for the largest ranges.
			forceStringFactor = 1;
			CurrentForceStringUnit = "[N]";
			if (maxForceValue < 13.0.gf()) {
				forceFormat = "{0:F3}"; // can show [0.001 N]
				divideRoundMultiplyFactor = 1;
			} else if (maxForceValue < 130.0.gf()) {
				forceFormat = "{0:F2}"; // can show [0.01 N]
				divideRoundMultiplyFactor = 1;
			} else if (maxForceValue < 1300.0.gf()) {
				forceFormat = "{0:F1}"; // can show [0.1 N]
				divideRoundMultiplyFactor = 1;
			} else if (maxForceValue < 13000.0.gf()) {
				forceFormat = "{0:F0}"; // can show [1 N]
				divideRoundMultiplyFactor = 1;
			} else if (maxForceValue < 260000.0.gf()) {
				// "{0:F0}" alone would show whole newtons; the factor of 10 set on the next line
				// rounds the value to tens in FormatCurrentForceString.
				forceFormat = "{0:F0}"; // can show [10 N]
				divideRoundMultiplyFactor = 10;
			} else
				// more than 260 kgf; force shown with 100 N precision
			{
				forceFormat = "{0:F0}"; // can show [100 N]
				divideRoundMultiplyFactor = 100;
			}
			CurrentForceString = FormatCurrentForceString();
		}

		/// <summary>
		/// Formats the string that will be used to represent the currently applied force.
		/// </summary>
		/// <returns></returns>
		private string FormatCurrentForceString() {
			if (divideRoundMultiplyFactor != 1) {
				// Example with a factor of 10: 1234.6 N becomes 10 * Round(123.46) = 1230, shown
				// as "1230" with "{0:F0}". Math.Round uses banker's rounding, so an exact half
				// such as 1235 N gives 10 * Round(123.5) = 1240.
				double rounded = divideRoundMultiplyFactor *
					Math.Round(forceStringFactor*_currentForce/divideRoundMultiplyFactor);
				return string.Format(forceFormat, rounded);
			}

			// With a factor of 1 no rounding step is needed, because forceFormat alone sets the
			// number of decimals shown.
			return string.Format(forceFormat, forceStringFactor*_currentForce);
		}
		#endregion

		#region Parking and safety checks
		/// <summary>
		/// Returns whether moving to the park position is useful at this moment.
		/// </summary>
		public bool ParkingMakesSense() {
			if (!IsConnected)
				return false;
			if (MustBeHomed)
				return false;

			// zIndex is the offset of Z from X in the axis list, and the list must hold at least
			// zIndex + 1 entries before it is indexed.
			int zIndex = MotionAxes.Z - MotionAxes.X;
			if (!Utils.HasMinimalElements<BaseAxisLinear>(LinearAxes, 1 + zIndex))
				return false;
			if (LinearAxes[zIndex] == null)
				return false;

			return !IsParked();
		}

		/// <summary>
		/// Returns whether all axes that take part in parking are at the park position.
		/// </summary>
		private bool IsParked() {
			if (AbsPositionPark.MoveX) {
				MotionAxes axisId = MotionAxes.X;
				BaseAxisLinear axis = LinearAxes[axisId - MotionAxes.X];
				if (axis == null)
					throw new CoreCondorSigmaException(string.Format("The {0}-axis is not available (or not a linear axis)", axisId), ApplicationErrors.AxisNotAvailable);
				double position = axis.AbsPosition;
				// A tolerance of 0.001 in position units counts as "at the park position", which
				// absorbs small differences in floating point positions.
				if (Math.Abs(((BaseXYVector) AbsPositionPark).x - position) >= 0.001)
					return false;
			}

			if (AbsPositionPark.MoveY) {
				MotionAxes axisId = MotionAxes.Y;
				BaseAxisLinear axis = LinearAxes[axisId - MotionAxes.X];
				if (axis == null)
					throw new CoreCondorSigmaException(string.Format("The {0}-axis is not available (or not a linear axis)", axisId), ApplicationErrors.AxisNotAvailable);
				double position = axis.AbsPosition;
				if (Math.Abs(((BaseXYVector) AbsPositionPark).y - position) >= 0.001)
					return false;
			}

			if (AbsPositionPark.MoveZ) {
				MotionAxes axisId = MotionAxes.Z;
				BaseAxisLinear axis = LinearAxes[axisId - MotionAxes.X];
				if (axis == null)
					throw new CoreCondorSigmaException(string.Format("The {0}-axis is not available (or not a linear axis)", axisId), ApplicationErrors.AxisNotAvailable);
				double position = axis.AbsPosition;
				// With MoveZOnlyIfLower, any Z at or below the park height counts as parked, and
				// this returns true at once; X and Y have already been checked above.
				if (AbsPositionPark.MoveZOnlyIfLower && position <= ((BasePELVILIAVector) AbsPositionPark).z)
					return true;
				if (Math.Abs(((BasePELVILIAVector) AbsPositionPark).z - position) >= 0.001)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Verifies that no sensor reports a condition that forbids starting a test.
		/// </summary>
		/// <param name="message">Reason why a test may not be started, null if it may.</param>
		public bool VerifySafeToStartTest(out string message) {
			// The checks run in a fixed order, so only the first condition found is reported in
			// message.
			if (ForceSensorOverloadError) {
				message = string.Format("{0} ({1})", Resources.Tool_touching_test_piece, Resources.The_touchdown_sensor_is_overloaded_and_cannot_reliably_measure_forces);
				return false;
			}
			if (ToolProtectionErrorForceSensor) {
				message = string.Format("{0} ({1})", Resources.Tool_touching_test_piece, Resources.The_force_sensor_detects_tool_protection_violation);
				return false;
			}
			if (ToolProtectionErrorTDSensor) {
				message = string.Format("{0} ({1})", Resources.Tool_touching_test_piece, Resources.The_touchdown_sensor_detects_tool_protection_violation);
				return false;
			}
			if (TDDetectedTDSensor) {
				message = string.Format("{0} ({1})", Resources.Tool_touching_test_piece, Resources.The_touchdown_sensor_detects_surface);
				return false;
			}
			// Safety switch 3 blocks a test only when NoStartOfTestOnSafetySwitch3 is set.
			if (NoStartOfTestOnSafetySwitch3 && GPSafetySwitch3) {
				message = Resources.There_is_not_sufficient_vacuum;
				return false;
			}
			message = null;
			return true;
		}
		#endregion

		#region Communication channels
		internal void InjectMeasurementUnit(in IMuCommandParser muCommandParser) {
			this.muCommandParser = muCommandParser;
		}

		internal void AttachChannel(IReadFileWriteFileAsync channel) {
			this.channel = channel;
		}

		/// <summary>
		/// Attaches the simulator (if no device was detected and the simulator is enabled) or the control serial port.
		/// </summary>
		private void AttachChannel(bool deviceDetected) {
			Settings settings = Settings.Default;
			// The simulator is tried only when no device was detected; a TimeoutException leaves
			// channel null so that the serial port below can take over.
			if (!deviceDetected && settings.useSimulator) {
				try {
					// Only a Windows pipe keeps messages apart (PipeWrapper reads bytes elsewhere): parse as a stream there.
					communicationprotocolIsMessageBased = Environment.OSVersion.Platform == PlatformID.Win32NT;
					communicationprotocolSeparateChannelForBulk = false;
					communicationprotocolUseWriteDelay = false;
					communicationprotocolReceivedMessagesComeInMultipleThreads = false;
					channel = new PipeWrapper(ThreadPriority.AboveNormal, ".", "simDsp");
					// The simulator sends bulk data over the same pipe as control data.
					channelBulk = channel;
				} catch (TimeoutException) {
					// No simulator available.
				}
			}

			// The serial port is used only when no channel was attached by the simulator step or
			// earlier.
			if (channel == null && settings.useSerialPort) {
				communicationprotocolIsMessageBased = false;
				communicationprotocolSeparateChannelForBulk = true;
				communicationprotocolUseWriteDelay = false;
				communicationprotocolReceivedMessagesComeInMultipleThreads = true;
				try {
					channel = new SerialPortWrapper(settings.SerialPortControl, 64, null);
				} catch (UnauthorizedAccessException ex) {
					// UnauthorizedAccessException on opening the port means the port is already in
					// use, so the error is shown to the user in a message box.
					throw new SerialPortsConfigurationException("The communication channel (" + settings.SerialPortControl + ") is in use, possibly by another instance of the application. Try rebooting the PC", ApplicationErrors.SerialPortInUse, ex) {
						ShowInMessageBox = true
					};
				}
			}
		}

		private void SetupBulkPort() {
			Settings settings = Settings.Default;
			channelBulk = new SerialPortWrapper(settings.SerialPortBulk, 4096, 65536);
			try {
				VerifySerialPorts();
			} catch (VerifySerialPortsException ex) {
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Verifies that the control and bulk ports echo data and are not swapped.
		/// </summary>
		private void VerifySerialPorts() {
			Utils45.LogFunctionCall(this, "VerifySerialPorts");
			DateTime requiredBuildTime = new DateTime(2012, 3, 30);
			// Builds with a BuildTime on or before requiredBuildTime skip the whole port check.
			if (BuildTime <= requiredBuildTime) {
				Trace.WriteLine(string.Format(".. ignoring, required build verifying serial ports = {0}, this build is {1}", requiredBuildTime, BuildTime));
				return;
			}

			// While verifyBulkPort is set, Channel_DataReceived sets bulkPortVerified whenever
			// data arrives from the configured bulk port.
			verifyBulkPort = true;
			bulkPortVerified = false;
			Settings settings = Settings.Default;

			byte[] controlData = GetSampleData(50);
			SendCommandTestControlEchoDataSync(0u, controlData);
			// A bad control echo throws. The bulk checks further down only report an error, so the
			// check still carries on after them.
			if (!Utils.CompareLists(controlData, testDataReceived))
				throw new SerialPortsConfigurationException("Control port does not echo data well");
			testDataReceived = null;
			// After the control echo, bulkPortVerified should still be false; if it is true, data
			// came in on the bulk port instead, which suggests the ports are swapped.
			if (bulkPortVerified)
				Utils.ReportError(new SerialPortsConfigurationException(string.Format("Expected to receive data from {0}. Consider swapping {1} and {2} using Windows device manager", settings.SerialPortControl, settings.SerialPortControl, settings.SerialPortBulk)));

			byte[] bulkData = GetSampleData(100);
			SendCommandTestBulkEchoDataSync(0u, bulkData);
			if (!Utils.TryArraysEqual(bulkData, testDataReceived))
				Utils.ReportError(new SerialPortsConfigurationException(string.Format("Bulk port does not echo data well, expected to receive {0} bytes but received {1} bytes. Consider swapping {2} and {3} using Windows device manager", bulkData.Length, testDataReceived?.Length ?? 0, settings.SerialPortControl, settings.SerialPortBulk)));
			testDataReceived = null;
			if (!bulkPortVerified)
				Utils.ReportError(new SerialPortsConfigurationException(string.Format("Expected to receive data from {0}. Consider swapping {1} and {2} using Windows device manager", settings.SerialPortBulk, settings.SerialPortControl, settings.SerialPortBulk)));

			// verifyBulkPort is not reset when the control echo check throws.
			verifyBulkPort = false;
		}

		/// <summary>
		/// Fills the buffer with its own indices, for example n = 4 gives {0, 1, 2, 3}. Sizes above
		/// 256 would wrap around because of the byte cast.
		/// </summary>
		private static byte[] GetSampleData(int n) {
			byte[] data = new byte[n];
			for (int i = 0; i < n; i++)
				data[i] = (byte) i;
			return data;
		}
		#endregion

		#region Event subscriptions
		/// <summary>
		/// Reads the state of all general purpose inputs.
		/// </summary>
		public void UpdateInputs() {
			Utils45.LogFunctionCall(this, "UpdateInputs");
			for (GPIN_port port = GPIN_port.port_0; port <= GPIN_port.port_3; port++)
				SendCommandGenericGetExternalInputSync(port);
		}

		internal void SubscribeToGenericInputEvents() {
			for (GPIN_port port = GPIN_port.port_0; port <= GPIN_port.port_3; port++) {
				SendCommandGenericGetExternalInput(port);
				SendCommandGenericEnableEventOnInputChange(port, true);
			}
			// The temperature event is only subscribed to for firmware at or above
			// minimumVersionTemperatureCorrection.
			if (VersionFirmware >= minimumVersionTemperatureCorrection)
				SendCommandGenericSubscribeToEvent(eventGroupGeneric.Temperature, true);
		}

		internal void SubscribeToEmergencySwitchEvents() {
			foreach (eventGroupGeneric eventId in new[] { eventGroupGeneric.EmergencySwitchApplied, eventGroupGeneric.DoorSwitchStatus })
				SendCommandGenericSendEventOnce(eventId);
		}

		private void SubscribeToMotionEvents() {
			if (LinearAxes == null)
				return;
			foreach (BaseAxisLinear axis in LinearAxes) {
				MotionAxes axisId = axis.AxisId;
				SendCommandMotionSubscribeToEvent(axisId, eventGroupMotion.PositionLinear, true);
				SendCommandMotionSubscribeToEvent(axisId, eventGroupMotion.VelocityLinear, true);
				SendCommandMotionSubscribeToEvent(axisId, eventGroupMotion.MotionStatus, true);
				SendCommandMotionSubscribeToEvent(axisId, eventGroupMotion.MotionError, true);
				// Following error events are only subscribed to for firmware at or above
				// version_5_4.
				if (VersionFirmware >= version_5_4)
					SendCommandMotionSubscribeToEvent(axisId, eventGroupMotion.FollowingError, true);
			}
		}

		private void OnSetupChanged(bool setup) {
			Trace.WriteLine(string.Format("{0}({1})", Utils45.GetFunctionCallDescription(this, "OnSetupChanged"), setup));
			SetupChanged?.Invoke(this, new PluggableDeviceSetupChanged(setup));
		}
		#endregion

		#region Incoming data
		private void Channel_DataReceived(object sender, UtilsManaged.DataReceivedEventArgs e) {
			// Every arrival of data pushes the watchdog back by communicationTimeoutTime seconds,
			// and the timer fires only once (no repeat period).
			communicationWatchdogTimer?.Change(TimeSpan.FromSeconds(communicationTimeoutTime), Timeout.InfiniteTimeSpan);
			try {
				if (verifyBulkPort) {
					var wrapper = sender as SerialPortWrapper;
					if (wrapper != null) {
						SerialPort serialPort = wrapper.serialPort;
						if (serialPort != null && Settings.Default.SerialPortBulk == serialPort.PortName)
							bulkPortVerified = true;
					}
				}

				if (communicationprotocolReceivedMessagesComeInMultipleThreads)
					ParseEventsFromSigma(e.Bytes);
				else
					ParseEventsFromSigma(e.Bytes);
			} catch (InvalidOperationException ex) {
				Utils.HandleException(ex, false);
			} catch (Exception ex) {
				Utils.HandleException(ex, false);
				Trace.WriteLine("channel_DataReceived" + Environment.NewLine + Utils.byteArray2a(e.Bytes));
			}
		}

		/// <summary>
		/// Decides whether incoming data is dumped to the log; frequently repeated events are only logged verbosely.
		/// </summary>
		private static bool LoggingEventOk(byte[] data) {
			// At verbose level everything is logged and below info level nothing is; the filter on
			// event ids applies only at info level.
			if (tslogDumpOfIncomingData.TraceVerbose)
				return true;
			if (!tslogDumpOfIncomingData.TraceInfo)
				return false;

			// The data must hold at least two bytes: the command group and the event id.
			var group = (commandGroups) data[0];
			byte eventId = data[1];
			switch (group) {
				case commandGroups.Generic:
					return eventId != 11;
				case commandGroups.Motion:
					switch ((eventGroupMotion) eventId) {
						case eventGroupMotion.PositionLinear:
						case eventGroupMotion.VelocityLinear:
						case eventGroupMotion.MotionStatus:
						case eventGroupMotion.TrajectorySample:
							return false;
					}
					break;
				case commandGroups.Configuration:
					switch ((eventGroupConfiguration) eventId) {
						case eventGroupConfiguration.EepromData:
						case eventGroupConfiguration.EepromStored:
						case eventGroupConfiguration.Flashed:
							return false;
					}
					break;
				case commandGroups.Test:
					if (eventId == 2)
						return false;
					break;
			}
			return true;
		}
		#endregion

		#region Events
		public event EventHandler<DataWrittenOrReceivedEventArgs> DataReceived;
		public event EventHandler<SetLedEventArgs> SetLed;
		public event EventHandler<MuChangedEventArgs> MuChanged;
		public event EventHandler<ActiveSensorAssemblyChangedEventArgs> ActiveSensorAssemblyChanged;
		#endregion

		#region Automation
		/// <summary>
		/// Runs an action as part of automation, optionally with the joysticks disabled.
		/// </summary>
		public void PerformAutomationAction(Action action, bool disableJoysticks, CancellationToken cancellationToken) {
			// The finally blocks restore RunningInAutomation on the measurement unit to its
			// earlier value and clear RunningAutomation, even when the action throws.
			RunningAutomation = true;
			try {
				IMeasurementUnit measurementUnit = MeasurementUnit;
				bool wasRunningInAutomation = false;
				if (measurementUnit != null) {
					wasRunningInAutomation = measurementUnit.RunningInAutomation;
					measurementUnit.RunningInAutomation = true;
				}
				try {
					if (disableJoysticks)
						PerformAction(action, cancellationToken);
					else
						action();
				} catch (DisposingException ex) {
					Utils.HandleExpectedException(ex, true, false);
				} finally {
					if (measurementUnit != null)
						measurementUnit.RunningInAutomation = wasRunningInAutomation;
				}
			} finally {
				RunningAutomation = false;
			}
		}
		#endregion
	}
}
