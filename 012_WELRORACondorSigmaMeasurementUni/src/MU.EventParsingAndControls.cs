/*
 * Handles events from the measurement unit and the local reactions to them, and provides control
 * factories and shutdown for one part of the MU class. ParseMUEvent decodes one event's payload
 * from a byte buffer, starting at a given offset. It passes the fields to the matching
 * HandleMUEvent method and returns the offset just past the bytes it read; codes it does not know
 * are passed to the base class. The temperature handler keeps previousTemperatureState so that it
 * reacts only when the state changes. ReportSelectedSensor and
 * ParametersOfActiveSensorMayHaveChanged share _lastSensorPositionIndexReportedToUpperLayers,
 * which is the position last announced to upper layers.
 */
namespace WELRORA.CondorSigmaMeasurementUnits {
	using System.Windows;
	using System;
	using WELRORA.BaseClasses;
	using WELRORA.CondorSigma;
	using WELRORA.ImageStoreImpl;
	using WELRORA.MeasurementUnitInterface;
	using WELRORA.SharedClasses;
	using System.Diagnostics;
	using WELRORA.SigmaInterfaces;
	using WELRORA.UtilsManaged;
	using System.Threading.Tasks;
	using static WELRORA.UtilsManaged45.Utils45;
	using WELRORA.TesterInterface;
	using LightChannel = WELRORA.MeasurementUnitInterface.LightChannel;
	using WELRORA.Wpf.MVVM;
	using WELRORA.UtilsManaged45;

	public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, System.Xml.Serialization.IXmlSerializable, IEquatable<MU>, IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider {

		/// <summary>
		/// Finds the sensor position whose assembly has the given serial number and makes it the
		/// active sensor if it is not already. It then shows the calibration dialog modally. If no
		/// valid assembly matches, it returns without selecting anything or opening a dialog.
		/// </summary>
		public void PerformShearHeightClampCurrentCalibration(ITester tester, string sensorSerialNumber, Window owner) {
			# region Fail fast
			int indexToUse = -1;

			// Empty or invalid slots are skipped. The loop breaks on the first match, so if two
			// assemblies report the same serial number, the lower position index is used.
			for(int i = 0; i < this.SensorAssemblies.Length; i++) {
				SensorAssembly sensorAssemblyToUse = this.SensorAssemblies[i];
				if(sensorAssemblyToUse == null || !sensorAssemblyToUse.IsValid()) {
					continue;
				}

				if(sensorAssemblyToUse.GetSensorSerialNumber() == sensorSerialNumber) {
					indexToUse = i;
					break;
				}
			}

			if(indexToUse < 0) {
				return;
			}
			# endregion

			_ = this.SensorAssemblies[indexToUse];
			// The selection runs as a task, and GetAwaiter().GetResult() blocks this thread until
			// the task completes. This way the dialog opens only after the requested sensor has
			// been selected.
			if(this.PositionIndexActiveSensor != indexToUse) {
				TaskServices.RunTask($"{nameof(MU)}.{nameof(PerformShearHeightClampCurrentCalibration)}, select sensor with index {indexToUse}.", ()=> {
					tester.SelectSensorByPosition(indexToUse, true);
				}).GetAwaiter().GetResult();
			}

			// The dialog is built and shown through the dispatcher because it is a WPF window.
			// ShowDialog keeps it modal to the given owner window. The tester is passed as two
			// separate constructor arguments.
			TaskServices.PerformInvokeDispatcherAction(()=> {
				UserControlShearHeightClampCurrentCalibration control = new UserControlShearHeightClampCurrentCalibration(this, tester, tester);
				Window window = Utils.GetSimpleWindowClose("Calibrate shear height clamp current", control, owner, true);
				window.ShowDialog();
			} , nameof(PerformShearHeightClampCurrentCalibration), true);

		}
		#region monitoring temperature
		/// <summary>
		/// Reacts only when the state changes, because each case first compares with
		/// previousTemperatureState. For example, the sequence Hot, Hot, TooHot gives one "getting
		/// hot" error, then one move-down block with one "too hot" error. States that fall to
		/// default do nothing, but they still update previousTemperatureState, so a later return to
		/// Cold, Hot or TooHot fires again.
		/// </summary>
		private void MonitorTemperature_TemperatureStateChanged(object sender, TemperatureStateChangedEventArgs e) {
			TemperatureAndState stateData = e.TemperatureAndState;
			switch(stateData.TemperatureState) {
				// I only want to raise exceptions, when the state has been changed.
				// Otherwise I will spawn way too many exceptions.

				case TemperatureState.Cold:
					if(previousTemperatureState != TemperatureState.Cold) {
						// Entering Cold signals that the sensor may move down again (MayMoveDown
						// true). It raises no error.
						OnSensorMayMoveDownStateChanged(new SensorMayMoveDownEventArgs(e.Monitoree, true));
					}
				break;

				case TemperatureState.Hot:
					if(previousTemperatureState != TemperatureState.Hot) {
						// Hot only reports an error shown in a message box. It leaves the
						// move-down permission as it was.
						Utils.ReportError(new TemperatureTooHighException($"{e.Monitoree} is getting hot", SanityExceptionErrors.TooHot) { ShowInMessageBox = true });
					}
				break;
				case TemperatureState.TooHot:
					if(previousTemperatureState != TemperatureState.TooHot) {
						// Movement is blocked first, and only then is the error reported. The
						// event is therefore raised before the message box error is reported.
						OnSensorMayMoveDownStateChanged(new SensorMayMoveDownEventArgs(e.Monitoree, false));
						Utils.ReportError(new TemperatureTooHighException($"{e.Monitoree} is too hot", SanityExceptionErrors.TooHotOnlyUserCanContinue) { ShowInMessageBox = true });
					}
				break;
				default:
				break;
			}
			// Updated after every notification, including the unhandled states, so the next call
			// compares against the latest state.
			previousTemperatureState = stateData.TemperatureState;
		}
		/// <summary>
		/// Raises SensorMayMoveDownStateChanged with this MU as sender. If nobody has subscribed,
		/// it only writes a trace line, so the change is not delivered to anyone.
		/// </summary>
		private void OnSensorMayMoveDownStateChanged(SensorMayMoveDownEventArgs ea) {
			Utils45.LogFunctionCall($"{nameof(SensorMayMoveDownEventArgs.MayMoveDown)}: {ea.MayMoveDown}");
			if(SensorMayMoveDownStateChanged != null) {
				SensorMayMoveDownStateChanged(this, ea);
			}
			else {
				Trace.WriteLine($"No subscribers for nameof({nameof(SensorMayMoveDownStateChanged)})");
			}
		}
		/// <summary>
		/// Reads the temperature only when the selected sensor supports it, then stores both the
		/// value in Celsius and the state derived from it. A missing sensor at the position is
		/// ignored silently. A bogus reading goes to HandleExpectedException. In both cases
		/// Temperature and TemperatureState keep their previous values, and other exceptions
		/// propagate to the caller.
		/// </summary>
		private void DoMonitorTemperature() {
			try {
				if(this.SelectedSensorSupportsMonitoringTemperature) {
					Temperature = this.RetrieveSensorTemperatureInCelsius();
					TemperatureState = MonitorTemperatureImpl.EvaluateTemperature(Temperature);
				}
			}catch(NoSensorOnThisPosition) {
			}catch(BogusTemperatureMeasurementException ee) {
				Utils.HandleExpectedException(ee, false, false);
			}
		}
		#endregion

		/// <summary>
		/// Builds the firmware version from the stored software major and minor numbers plus a
		/// build and revision number derived from BuildTime. It also stores the result in
		/// VersionFirmware, so calling it has a side effect.
		/// </summary>
		private Version GetVersionFirmwareFromSoftwareVersionAndBuildTime() {
			Utils.DateTimeToBuildAndRevisionNumber(this.BuildTime, out int build, out int revision);
			this.VersionFirmware = new Version(_softwareVersionMajor, _softwareVersionMinor, build, revision);
			return this.VersionFirmware;
		}

		/// <summary>
		/// Shuts the unit down in this order: abort the current operation, update the homed state,
		/// send the user data, switch off the master light and both light channels, and finally
		/// close the communication channel. Closing the channel comes last so that the commands
		/// before it can still be sent.
		/// </summary>
		public void Exit() {
			LogFunctionCallWithoutTimeStamp(this);
			this.Abort();
			this.UpdateHomedState(!this.MustBeHomed);
			SendCommandMUSetUserData((uint)this.UserData);
			// Light errors are handled here and not rethrown, so a failing light command does not
			// stop the communication channel from being closed.
			try {
				ApplyMasterLight(0);
				SendCommandMUEnableLight(LightChannel.Light_0, false);
				SendCommandMUEnableLight(LightChannel.Light_1, false);
			}catch(Exception ex) {
				ex.HandleException();
			}

			SendCommandMUOpenCommunicationChannel(false);
		}

		/// <summary>
		/// For a valid position it raises ActiveSensorAssemblyChanged only when the position
		/// differs from the one last reported. Repeated reports of the same position are only
		/// traced. An invalid position throws a BaseMuException with severity RevokeTakeover; the
		/// message depends on whether the index is negative, the device has no positions, or the
		/// index is too large. Example: with 4 positions, index 4 throws the "only 4 sensor
		/// positions" message.
		/// </summary>
		private void ReportSelectedSensor(int positionIndexActiveSensor) {
			if(positionIndexActiveSensor >= 0 && positionIndexActiveSensor < this.SensorAssemblies.Length) {
				if(this._lastSensorPositionIndexReportedToUpperLayers != positionIndexActiveSensor) {
					OnActiveSensorAssemblyChanged(new ActiveSensorAssemblyChangedEventArgs(this.SensorAssemblies[positionIndexActiveSensor], positionIndexActiveSensor));

					// Remembered only after the event has been raised, so an exception from a
					// subscriber leaves the old position recorded.
					this._lastSensorPositionIndexReportedToUpperLayers = positionIndexActiveSensor;
					// _lastClampSent is reset to null each time a different sensor is reported.
					this._lastClampSent = null;
				} else {
					Trace.WriteLine("  already reported, ignoring ...");
				}
			} else if(positionIndexActiveSensor < 0) {
				BaseMuException ex = new BaseMuException($"currentSensor = {positionIndexActiveSensor}", BaseMuApplicationErrors.NoSensorAssemblyActive);
				ex.ErrorSeverity = ErrorSeverity.RevokeTakeover;
				throw ex;
			} else if(this.SensorAssemblies.Length == 0) {
				BaseMuException ex = new BaseMuException($"currentSensor = {positionIndexActiveSensor}, but there no sensor positions in this device", BaseMuApplicationErrors.NoSensorAssemblyActive);
				ex.ErrorSeverity = ErrorSeverity.RevokeTakeover;
				throw ex;
			} else {
				BaseMuException ex = new BaseMuException($"currentSensor = {positionIndexActiveSensor}, but there are only {this.SensorAssemblies.Length} sensor positions in this device", BaseMuApplicationErrors.NoSensorAssemblyActive);
				ex.ErrorSeverity = ErrorSeverity.RevokeTakeover;
				throw ex;
			}
		}

		/// <summary>
		/// Clears HasTDSensor and HasPAxis, then sets them again from the capabilities of the
		/// assembly last reported to upper layers. If nothing has been reported (-1), or that slot
		/// is empty, both flags stay false.
		/// </summary>
		internal void ParametersOfActiveSensorMayHaveChanged() {
			LogFunctionCallWithoutTimeStamp(this);
			this.HasTDSensor = false;
			this.HasPAxis = false;

			// Uses the last reported position, not PositionIndexActiveSensor, so it works on the
			// sensor that upper layers currently know about.
			int activeSensor = this._lastSensorPositionIndexReportedToUpperLayers;
			if(activeSensor != -1) {
				SensorAssembly tmpActiveSensorAssembly = this.SensorAssemblies[activeSensor];
				if(tmpActiveSensorAssembly != null) {
					this.EvaluateCapabilities(tmpActiveSensorAssembly);
					// A dirty assembly is re-sent to the MU and DSP only when its sensor state is
					// NoError. Otherwise IsDirty stays set, and a later call tries again.
					if(tmpActiveSensorAssembly.IsDirty) {
						Trace.WriteLine("The currently active sensorAssembly's values may have been changed so re-init MU and DSP");
						if(this.SensorStateClasses[activeSensor].SensorState == SensorState.NoError) {
							// Runs in the background, so this method returns before the
							// sensor-specific data has been sent.
							Task.Run(()=> {
								LogStartBackgroundTask(this, "Send sensor specific data to MU (and more)");
								try {
									this.SendSensorSpecificInitialization(tmpActiveSensorAssembly, activeSensor, false);
									this.AllowTesterToSendSensorSpecificDataToDsp(new ActiveSensorAssemblyChangedEventArgs(tmpActiveSensorAssembly, activeSensor));
								} catch(Exception ex) {
									ex.HandleException();
								}
								// Cleared after the catch block, so IsDirty is reset even when
								// sending failed and the exception was only handled.
								tmpActiveSensorAssembly.IsDirty = false;
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// Each call creates a new control bound to this MU; no instance is cached or reused.
		/// </summary>
		public System.Windows.UIElement GetUserControlProperties(ISensorController sensorController, IForceReader forceReader, IApplyLoadProvider applyLoadProvider, IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParametersSensorsWithFilters) {
			return new UserControlEditMUProperties(this, this.imageStoreConfigImage, sensorController, forceReader, applyLoadProvider, userRightsEvaluator, machineParametersSensorsWithFilters);
		}
		public override System.Windows.UIElement GetUserControlManualControl(IUserRightsEvaluator userRightsEvaluator, ISensorController sensorController, IMachineParametersResourceDir machineParametersResourceDir, IMoveZWithTDDetection moveZWithTDDetection) {
			return new UserControlManuallyControlMU(this, userRightsEvaluator, sensorController, machineParametersResourceDir, moveZWithTDDetection);
		}
		public UIElement GetUserControlProductionAid() {
			return new UserControlProductionAidMeasurementUnit(this);
		}
		/// <summary>
		/// Chooses the picture by device type. A PMU with an external clamping provider gets
		/// hf_smu.png. A PMU without one and an SMU both get core_smu.png, and every other device
		/// type gets core_rmu.png. The resource directory comes from the runtime type of this
		/// object.
		/// </summary>
		public UIElement GetUserControlMUPicture(double controlwidth, double controlheight) {
			string filenameEmbeddedResourcePackNotation;
			switch(this.DeviceType) {
				case DeviceType.PMU: {
						if(this.externalClampingProvider != null) {
							filenameEmbeddedResourcePackNotation = "resources/hf_smu.png";
						} else {
							filenameEmbeddedResourcePackNotation = "resources/core_smu.png";
						}
					}
				break;
				case DeviceType.SMU:
					filenameEmbeddedResourcePackNotation = "resources/core_smu.png";
				break;
				default:
					filenameEmbeddedResourcePackNotation = "resources/core_rmu.png";
				break;
			}

			return GetUIElementRepresentingMU(Utils.TypeToResourceDirectoryInPackNotation(this.GetType()), filenameEmbeddedResourcePackNotation, controlwidth, controlheight);
		}

		/// <summary>
		/// Reads the event's payload fields in protocol order, starting at offset i, and moves i
		/// forward by each field's size: 1 byte for a bool or an enum byte, 2 for a ushort, 4 for
		/// an int or uint, 8 for a double. Strings move i themselves through the ref parameter.
		/// Cases either return i directly or break to the final return, and both give the same
		/// value. Example: TouchdownSensorRange at i = 10 reads max from bytes 10 to 17 and min
		/// from 18 to 25, then returns 26.
		/// </summary>
		public override int ParseMUEvent(byte minorCommand, byte[] data, int i) {
			int iOld = i;
			/*
			 * attention, we always hav to return i, is either incremented by bytes that
			 * we already processed here, or the i from the base class.
			 */
			eventGroupMU minorCommandEnum = (eventGroupMU)minorCommand;

			// The byte is cast without checking its range; any value without a case here goes to
			// the default branch and then to the base class.
			switch(minorCommandEnum) {
				case eventGroupMU.TouchdownSensorRange: {
						double sensorMax = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						double sensorMin = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						this.HandleMUEventTouchdownSensorRange(sensorMax, sensorMin);
						return i;
					}

				case eventGroupMU.ToolClamped: {
						bool clamped = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						double curr = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						this.HandleMUEventToolClamped(clamped, curr);
						return i;
					}
				case eventGroupMU.ToolProtectOvertravelForceExceeded: {
						// Reads the single byte at i and then advances i, using the
						// post-increment.
						SensorId activeSensor = (SensorId)data[(i++)];
						double currentForce = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						double limitForce = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						this.HandleMUEventToolProtectOvertravelForceLimitExceeded(activeSensor, currentForce, limitForce);
					}
				return i;

				case eventGroupMU.ToolProtectOvertravelRevoked: {
						SensorId activeSensor = (SensorId)data[(i++)];
						this.HandleMUEventToolProtectOvertravelRevoked(activeSensor);
						break;
					}
				case eventGroupMU.NullOvertravelRejectedBecauseOfToolProtect: {
						SensorId activeSensor = (SensorId)data[(i++)];
						this.HandleMUEventNullOvertravelRejectedBecauseOfToolProtect(activeSensor);
					}
				return i;

				case eventGroupMU.TouchdownForceExceeded: {
						SensorId activeSensor = (SensorId)data[(i++)];
						double currentForce = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						double limitForce = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						this.HandleMUEventTouchdownForceLimitExceeded(activeSensor, currentForce, limitForce);
						break;
					}
				case eventGroupMU.ExternalTouchdownForceExceeded: {
						HandleMUEventExternalTouchdownForceLimitExceeded();
						break;
					}
				case eventGroupMU.ExternalTouchdownForceExceededRevoked: {
						HandleMUEventExternalTouchdownForceLimitRevoked();
						break;
					}
				case eventGroupMU.TestTouchdownFunctionalityResult: {
						bool ok = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventTestTouchdownFunctionalityResult(ok);
					}
				return i;

				case eventGroupMU.SensorSpecialRegisterValue: {
						SensorId activeSensor = (SensorId)data[(i++)];
						FrontEndRegister reg = (FrontEndRegister)data[(i++)];
						ushort val = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						this.HandleMUEventSensorSpecialRegisterValue(activeSensor, reg, val);
					}
				return i;

				case eventGroupMU.UserData: {
						uint val = TesterBitConverter.ToUInt32(data, i);
						// The uint takes 4 bytes, the same as sizeof(int), so the offset is right
						// for this field.
						i += sizeof(int);
						this.HandleMUEventUserData(val);
					}
				return i;

				case eventGroupMU.AmbientSensorTemperature: {
						SensorId activeSensor = (SensorId)data[(i++)];
						double temperature = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						// do not call base because we do the work there
						this.HandleMUEventAmbientSensorTemperature(activeSensor, temperature);
						return i;
					}

				case eventGroupMU.ErrorOccurred: {
						// After the 4-byte error code, a message string is read only if bytes
						// remain in the buffer. Example: with a 15-byte buffer and i equal to 15
						// after the code, the enum name is used as the message.
						MUerrorEnums error = (MUerrorEnums)TesterBitConverter.ToInt32(data, i);
						i += sizeof(int);
						if(i < data.Length) // this is just a transition until everyone sends an error message sanely
						{
							// ToString advances i past the encoded string, so no separate
							// increment follows.
							string messageFromMUController = TesterBitConverter.ToString(data, ref i);
							this.HandleMUEventErrorOccurred(error, messageFromMUController);
						} else {
							this.HandleMUEventErrorOccurred(error, error.ToString());
						}
						break;
					}
				case eventGroupMU.CommandNotImplemented: {
						// Two bytes identify the command the MU did not implement: first the major
						// code, then the minor code.
						byte majorCommandNotImplemented = data[(i++)];
						byte minorCommandNotImplemented = data[(i++)];
						this.HandleMUEventCommandNotImplemented(majorCommandNotImplemented, minorCommandNotImplemented);
						return i;
					}
				case eventGroupMU.HomingResult: {
						MuMotionAxes axis = (MuMotionAxes)data[(i++)];
						bool success = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventHomingResult(axis, success);
						return i;
					}
				case eventGroupMU.SensorSpecificErrorOccurred: {
						SensorSpecificError sensorSpecificError = (SensorSpecificError)data[(i++)];
						// I'm not sure yet if it is a good idea, to open MessageWindow thru this one event
						// there might be other recommended widgets or dialogs in a future version
						// hence I open the MessageWindow not from here
						this.HandleMUEventSensorSpecificErrorOccurred(sensorSpecificError);
					}
				return i;

				case eventGroupMU.Initialized: {
						this.HandleMUEventInitialized();
						return i;
					}
				case eventGroupMU.BuildTime: {
						// The build time arrives as a string; the ref offset moves past it inside
						// ToString.
						string strbufBuildTimeStamp = TesterBitConverter.ToString(data, ref i);
						this.HandleMUEventBuildTime(strbufBuildTimeStamp);
						return i;
					}

				case eventGroupMU.ReadyPositioning: {
						MuMotionAxes axis = (MuMotionAxes)data[(i++)];
						this.HandleMUEventReadyPositioning(axis);
						return i;
					}
				case eventGroupMU.NoHardwareAvailableToDriveMotor: {
						this.HandleMUEventNoHardwareAvailableToDriveMotor();
						return i;
					}
				case eventGroupMU.PositionCannotBeReached: {
						MuMotionAxes axis = (MuMotionAxes)data[(i++)];
						this.HandleMUEventPositionCannotBeReached(axis);
						return i;
					}
				case eventGroupMU.TouchdownSensorADC: {
						ushort adc = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						this.HandleMUEventTouchdownsensorADC(adc);
						return i;
					}

				case eventGroupMU.PositionRotational: {
						MuMotionAxes axis = (MuMotionAxes)data[(i++)];
						double position = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						this.HandleMUEventPositionRotational(axis, position);
						return i;
					}
				case eventGroupMU.VelocityRotational: {
						MuMotionAxes axis = (MuMotionAxes)data[(i++)];
						double velocity = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						// do not call base because we do the work there
						this.HandleMUEventVelocityRotational(axis, velocity);
						return i;
					}
				case eventGroupMU.WrongCalibrationParams: {
						commandGroupMU commandWithWrongParameter = (commandGroupMU)data[(i++)];
						this.HandleMUEventWrongCalibrationParams(commandWithWrongParameter);
						return i;
					}


				case eventGroupMU.TestPinState: {
						bool changed = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventTestPinState(changed);
						return i;
					}
				case eventGroupMU.CurrentTouchdownOvertravelLimit: {
						SensorId activeSensor = (SensorId)data[(i++)];
						double vForce = TesterBitConverter.ToDouble(data, i); // note: overTravelForce is virtual -> 0.0 must not be altered
						i += sizeof(double);
						this.HandleMUEventCurrentTouchdownOvertravelLimit(activeSensor, vForce);
						return i;
					}

				case eventGroupMU.CurrentToolProtectUpperLimit: {
						SensorId activeSensor = (SensorId)data[(i++)];
						double vForce = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						this.HandleMUEventCurrentToolProtectUpperLimit(activeSensor, vForce);
						return i;
					}


				case eventGroupMU.CurrentSensor: {
						SensorId activeSensor = (SensorId)data[(i++)];
						this.HandleMUEventCurrentSensor(activeSensor);
						break;
					}
				case eventGroupMU.State: {
						RMUState ram = (RMUState)data[(i++)];
						this.HandleMUEventState(ram);
						break;
					}
				case eventGroupMU.SensorState: {
						SensorId activeSensor = (SensorId)data[(i++)];
						SensorState accessibility = (SensorState)data[(i++)];
						this.HandleMUEventSensorState(activeSensor, accessibility);
						break;
					}
				case eventGroupMU.SensorEepromState: {
						SensorId sensor = (SensorId)data[(i++)];
						MuEepromState state = (MuEepromState)data[(i++)];
						this.HandleMUEventSensorEepromState(sensor, state);
						break;
					}
				case eventGroupMU.MoveBetweenSensorsPosition: {
						bool changed = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventMoveBetweenSensorsPosition(changed);
						break;
					}
				case eventGroupMU.MoveBackToSensorPosition: {
						bool changed = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventMoveBackToSensorPosition(changed);
						break;
					}
				case eventGroupMU.EepromProgress: {
						MuChip chip = (MuChip)data[(i++)];
						// The progress value is one raw byte and is passed through unchanged.
						byte progress = (byte)data[(i++)];
						MuEepromState state = (MuEepromState)data[(i++)];
						this.HandleMUEventEepromProgress(chip, progress, state);
					}
				break;
				case eventGroupMU.EepromPushed: {
						MuChip chip = (MuChip)data[(i++)];
						MuEepromState state = (MuEepromState)data[(i++)];
						this.HandleMUEventEepromPushed(chip, state);
					}
				break;
				case eventGroupMU.RebuildCacheReady: {
						MuChip eepromChip = (MuChip)data[(i++)];
						MuEepromState state = (MuEepromState)data[(i++)];
						this.HandleMUEventRebuildCacheReady(eepromChip, state);
					}
				break;

				case eventGroupMU.HeadRotationClamped: {
						bool rotationClamped = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventHeadRotationClamped(rotationClamped);
						return i;
					}
				case eventGroupMU.HeadRotationHysteresisCompensation: {
						ushort hysteresisCompensation = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						this.HandleMUEventHeadRotationHysteresisCompensation(hysteresisCompensation);
						return i;
					}
				case eventGroupMU.HeadRotationInitializationRunCompleted: {
						bool hysteresisCompensation = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventHeadRotationInitializationRunCompleted(hysteresisCompensation);
						return i;
					}
				// Five consecutive ushort reference positions take 10 bytes in total; for example,
				// starting at i = 3 the method returns 13.
				case eventGroupMU.HeadRotationReferencePositions: {
						ushort head_ori_zero = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						ushort head_ori_1_p5 = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						ushort head_ori_2 = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						ushort head_ori_3 = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						ushort head_ori_4 = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						this.HandleMUEventHeadRotationReferencePositions(head_ori_zero, head_ori_1_p5, head_ori_2, head_ori_3, head_ori_4);
						return i;
					}

				case eventGroupMU.SensorOutput_Analog: {
						SensorOutput_Ana port = (SensorOutput_Ana)data[i++];
						double d = TesterBitConverter.ToDouble(data, i);
						i += sizeof(double);
						this.HandleMUEventSensorOutput_Analog(port, d);
						return i;
					}
				case eventGroupMU.SensorOutput_Digital: {
						SensorOutput_Dig port = (SensorOutput_Dig)data[i++];
						bool b = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventSensorOutput_Digital(port, b);
						return i;
					}
				// Fourteen one-byte booleans follow each other: the eight digital signal outputs
				// first, then the six square-wave outputs. Together they move i forward by 14.
				case eventGroupMU.SensorOutput_AllDigital: {
						bool OutDigSig1 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutDigSig2 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutDigSig3 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutDigSig4 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutDigSig5 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutDigSig6 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutDigSig7 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutDigSig8 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutSqW1 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutSqW2 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutSqW3 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutSqW4 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutSqW5 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						bool OutSqW6 = TesterBitConverter.ToBoolean(data, i);
						i += 1;
						this.HandleMUEventSensorOutput_AllDigital(
							OutDigSig1,
							OutDigSig2,
							OutDigSig3,
							OutDigSig4,
							OutDigSig5,
							OutDigSig6,
							OutDigSig7,
							OutDigSig8,
							OutSqW1,
							OutSqW2,
							OutSqW3,
							OutSqW4,
							OutSqW5,
							OutSqW6
							);
						return i;
					}
				case eventGroupMU.ShearHeightClampEncoderCounter: {
						ushort encoderCounter = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						this.HandleMUEventShearHeightClampEncoderCounter(encoderCounter);
						return i;
					}

				// Two ushorts, major then minor, take 4 bytes.
				case eventGroupMU.ProtocolVersionInfo: {
						ushort major = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						ushort minor = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						this.HandleMUEventProtocolVersionInfo(major, minor);
						return i;
					}
				// Same layout as the protocol version: major and minor as two ushorts, 4 bytes.
				case eventGroupMU.SoftwareVersionInfo: {
						ushort major = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						ushort minor = TesterBitConverter.ToUInt16(data, i);
						i += sizeof(ushort);
						this.HandleMUEventSoftwareVersionInfo(major, minor);
						return i;
					}
				case eventGroupMU.DeviceType: {
						DeviceType deviceType = (DeviceType)data[(i++)];
						this.HandleMUEventDeviceType(deviceType);
						return i;
					}

				// The base class gets the offset as it was on entry, iOld. No case has read
				// anything at this point, so the base parser starts at the first payload byte, and
				// its returned offset is passed on unchanged.
				default: {
						int ret = base.ParseMUEvent(minorCommand, data, iOld);
						return ret;
					}
			}

			// Reached only by the cases that end with break; i then already points past the bytes
			// they read.
			return i;
		}

		/// <summary>
		/// Reads from the sensor at the active position. The position index is narrowed to a byte
		/// and used directly as the SensorId, so position 2 is read as SensorId value 2.
		/// </summary>
		public ushort RetrieveRegisterValue(int registerIndex) {
			return RetrieveRegisterValue((SensorId)(byte)this.PositionIndexActiveSensor, registerIndex);
		}
		/// <summary>
		/// Holds syncObjectFECommunication while sending, so this command does not overlap with
		/// other front-end communication that takes the same lock. The register index is narrowed
		/// to a byte before it is cast to FrontEndRegister.
		/// </summary>
		public void SetRegisterValue(int registerIndex, ushort value) {
			lock(syncObjectFECommunication) {
				this.SendCommandMUSetSensorSpecialRegisterValue((SensorId)(byte)this.PositionIndexActiveSensor, (FrontEndRegister)(byte)registerIndex, value);
			}
		}
	}
}
