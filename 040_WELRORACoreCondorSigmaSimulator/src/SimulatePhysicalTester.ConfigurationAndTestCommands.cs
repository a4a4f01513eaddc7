/*
 * Simulates how the tester answers host commands. Parse reads the command group from the first
 * byte and passes the rest to a group parser such as ParseGenericCommand, which decodes the
 * arguments with TesterBitConverter and calls one of the HandleCommand handlers here. Many
 * handlers just log the call. Others reply with the matching event, or change simulator state
 * shared with the rest of the class: protocol version, joystick mapping flag, calibration
 * parameters, overload limits, EEPROM contents, LED counters and the message index. Parsers return
 * the index just past the bytes they used, so the caller can find where the next command starts.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Globalization;
using System.Reflection;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.CoreCondorSigmaSimulator
{
	public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator
	{
		#region Overrides of Commands towards A-level from WELRORA.TesterInterface

		/// <summary>
		/// Accepts only major 0 with minor 2 or 3. For example (0,3) gives true, while (0,1) and
		/// (1,2) give false.
		/// </summary>
		private bool ProtocolVersionSupported(ushort major, ushort minor)
		{
            if(major == 0 && minor >= 2 && minor <= 3)
                return true; // test versions 0.2 and 0.3
            else
                return false;
        }

		private void HandleCommandConfigurationGetBuildTime()
		{
			// GetNameOfCallingFunction puts the handler's own name into the log line. The other
			// handlers use it the same way.
			LogReceive(Utils45.GetNameOfCallingFunction()); 

			string targetDate, targetTime;
			// The build time comes from the entry assembly, which is the program that hosts the
			// simulator. It is sent to the host as a single "date time" string.
			Utils.GetCompilerDateTime(System.Reflection.Assembly.GetEntryAssembly(), out targetDate, out targetTime);
			string date_time = targetDate + " " + targetTime;
			SendConfigurationEventBuildTime(date_time);
		}


		private void HandleCommandConfigurationGetJoystickMappingEnabled()
		{
			LogReceive(Utils45.GetNameOfCallingFunction()); 
			// Replies with the flag's current value and does not change it.
			SendConfigurationEventJoystickMappingEnabled(JoystickMappingEnabled);
		}

		private void HandleCommandConfigurationStoreEepromData(DspChip chip, uint sourceAddress, uint n, byte[] data, int i)
		{
		    // The log text is built on every call, not just when verbose tracing is on, because it
		    // is also the detail text of the error event if the store fails.
		    string logText = string.Format("{0}({1}, sourceAddress={2}, n={3}, data={4} bytes)", Utils45.GetNameOfCallingFunction(),
		                                   chip, sourceAddress, n, data.Length);

		    if (tsStorage.TraceVerbose)
		        LogReceive(logText);

			// If the chip has no EEPROM simulator (null), nothing is stored and no event is sent.
			IStore eeprom = GetEepromSimulator(chip);

			if (eeprom != null)
			{
				try
				{
					uint capacity, currentOccupancy, targetAddress;
					// Writes n bytes of data, starting at offset i, for the given source address.
					// Store reports back the capacity, the occupancy after the write and the
					// target address it used, and these are forwarded to the host.
					eeprom.Store(sourceAddress, data, i, n, out capacity, out currentOccupancy, out targetAddress);

					SendConfigurationEventEepromStored(chip, capacity, currentOccupancy, targetAddress);
				}
				catch (EepromSimulatorException e)
				{
				    // On failure the host gets two things: a StorageDoesNotFit error and an
				    // EepromStored event with all values zero. The zero event means the host
				    // always receives a reply to the store.
				    Utils.HandleExpectedException(e, true, false);
				    SendGenericEventErrorOccurred(errorEnums.StorageDoesNotFit, logText);
					SendConfigurationEventEepromStored(chip, 0, 0, 0);
				}
			}
		}

		private void HandleCommandConfigurationRetrieveEepromData(DspChip chip, uint n, uint destAddress)
		{
		    // Here the log string is built only when verbose tracing is on, because it is not
		    // needed anywhere else.
		    if (tsStorage.TraceVerbose)
		        LogReceive(
		            string.Format(
		                    "{0}({1}, n={2}, destAddress={3})",
		                    Utils45.GetNameOfCallingFunction(), chip, n, destAddress)
		        );

			IStore eeprom = GetEepromSimulator(chip);

			if(eeprom != null)
			{
				try
				{
                    byte[] data;
                    uint curOccupancy;
					// Reads n bytes at destAddress. The data and the current occupancy are then
					// sent back in an EepromData event.
					eeprom.Retrieve(n, destAddress, out data, out curOccupancy);

				    SendConfigurationEventEepromData(chip, destAddress, data, curOccupancy);
				}
				catch (EepromSimulatorException err)
				{
				    Utils.HandleExpectedException(err, true, false);
				    // A failed read sends the exception message as the error detail. It then sends
				    // an EepromData event with address 0, null data and occupancy 0, so the host
				    // still gets a reply.
				    SendGenericEventErrorOccurred(errorEnums.StorageAttemptToReadUnInitializedData, err.Message);
					SendConfigurationEventEepromData(chip, 0, null, 0);
				}
			}
		}

		private void HandleCommandConfigurationEnableJoystickMapping(bool enabled)
		{
		    LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enabled));
            // Stores the new state first and then echoes it, so the reply shows the value that is
            // now in effect.
            JoystickMappingEnabled = enabled;
			SendConfigurationEventJoystickMappingEnabled(JoystickMappingEnabled);
		}

		private void HandleCommandConfigurationMapJoystick(JoystickAxes joystickAxis, JoystickMapping joystickMapping,
		                                                   bool up_and_right_increments)
		{
		    // The axis mapping is only logged and is not kept. The joystick mapping state is
		    // changed by EnableJoystickMapping alone.
		    LogReceive(string.Format("{0}({1}, {2}, {3})",
		                             Utils45.GetNameOfCallingFunction(), joystickAxis, joystickMapping,
		                             up_and_right_increments));
		}

		private void HandleCommandConfigurationFlash(DspChip chip)
		{
		    LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip));
            // Flashing is simulated by confirming it at once with a Flashed event for the same
            // chip.
            SendConfigurationEventFlashed(chip);
		}

		private void HandleCommandConfigurationSetFlashImageProgramLocation(FlashImageLocation flashImageLocation)
		{
		    LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), flashImageLocation));
		}

		private void HandleCommandConfigurationCheckValidityFlashImageLocation(FlashImageLocation flashImageLocation)
		{
		    LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), flashImageLocation));
		    // Every location is reported as valid.
		    SendConfigurationEventValidityFlashImageLocation(flashImageLocation, true);
		}

		private void HandleCommandConfigurationRebootDSP()
		{
		    LogReceive(Utils45.GetNameOfCallingFunction());
		    // Rebooting is logged and traced, but no event is sent back.
		    Trace.WriteLine("Not implemented. Not even by Sigma, 2013-02");
		}

		private void HandleCommandConfigurationSwitchProtocolVersion(ushort majorOld, ushort minorOld, ushort majorNew, ushort minorNew)
		{
			LogReceive(string.Format("{0}({1}, {2}, {3}, {4})",
				Utils45.GetNameOfCallingFunction(), majorOld, minorOld, majorNew, minorNew));

            // The stored version is first set to the old version the host states, so the simulator
            // agrees with the host even if the new version is refused.
            int oldVersion = Utils.MajorMinorToVersion(majorOld, minorOld);
            if (ProtocolVersion != oldVersion)
                ProtocolVersion = oldVersion;

            // For an unsupported new version, nothing is sent and the version stays at the old
            // value set above.
            if (ProtocolVersionSupported(majorNew, minorNew))
			{
                // Two info events are sent. The first repeats the requested major and minor before
                // the switch. The second, after the switch, splits the stored int into its upper
                // 16 bits as major and lower 16 bits as minor.
                SendConfigurationEventProtocolVersionInfo(majorNew, minorNew);

			    ProtocolVersion = Utils.MajorMinorToVersion(majorNew, minorNew);
                SendConfigurationEventProtocolVersionInfo((ushort)(ProtocolVersion >> 16) , (ushort)(ProtocolVersion));
			}
        }

		private void HandleCommandMeasurementUnitControlSubscribeToEvent(eventGroupMeasurementUnitControl evnt, bool enabled)
		{
		    LogReceive(string.Format("{0}({1}, {2})",
		                             Utils45.GetNameOfCallingFunction(), evnt, enabled));
		}

		private void HandleCommandMeasurementUnitControlSendEventOnce(eventGroupMeasurementUnitControl evnt)
		{
		    LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), evnt));
			// Only HeadAttached can be requested once. It is answered with the current
			// HeadAttached value, and any other event gets an ErrorEventRequestedNotImplemented
			// error naming it.
			if (evnt == eventGroupMeasurementUnitControl.HeadAttached)
				SendMeasurementUnitControlEventHeadAttached(HeadAttached);
			else 
				SendGenericEventErrorOccurred(errorEnums.ErrorEventRequestedNotImplemented, evnt.ToString());
		}
		private void HandleCommandADCNullSensorTimed(EnumADCChannels channel, double timespan, double maxPeakFraction)
		{
			// The invariant culture writes '.' as the decimal separator in the log, whatever the
			// local settings.
			LogReceive(string.Format(CultureInfo.InvariantCulture,
				"{0}({1}, timespan = {2} [s], maxPeakFraction = {3})",
				Utils45.GetNameOfCallingFunction(), channel, timespan, maxPeakFraction));
			// messageIndex is shared and is incremented before each send, so the start event and
			// the result event get consecutive indices, for example 5 and 6.
			SendADCEventSensorNulledTimedStart(channel, ++messageIndex);
			// The timed nulling always reports success. Its last value is maxPeakFraction divided
			// by 1.2, so a limit of 0.6 gives a reported 0.5, which stays below the limit.
			SendADCEventSensorNulledTimedEx(channel, ++messageIndex, true, 0, maxPeakFraction / 1.2);
		}

		private void HandleCommandADCNullSensor(EnumADCChannels channel)
		{	
		    LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), channel));
			// Nulling is confirmed at once with the value 0.
			SendADCEventSensorNulled(channel, 0);
		}

		private void HandleCommandADCUndoNullSensor(EnumADCChannels channel)
		{
		    LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), channel));
		}

		private void HandleCommandADCSetCalibrationParameters(EnumADCChannels dummyChannel, double f3, double f2, double f1, double f0)
		{
			// The channel is not used. Only the four coefficients are logged and stored.
			LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2}, {3}, {4})",
			                         Utils45.GetNameOfCallingFunction(), f3, f2, f1, f0));
			// The parameters are stored before they are checked. So when f1 is zero, the new
			// values are already in place by the time the exception is thrown.
			calibrationParameters = new CalibrationParameters{f0 = f0, f1 = f1, f2 = f2, f3 = f3};
			if (f1 == 0)
				throw new SimulatorException("Calibration polynome has f1 = 0, which will cause trouble when calculating raw ad counts");
			if (f2 != 0 || f3 != 0)
				Utils.ReportError(new SimulatorException("Calibration polynome is > 1st order, which is not yet supported with respect to the relation with raw ad counts"));
		}

		private void HandleCommandADCSetCalibrationSegmentParameters(EnumADCChannels b, ushort segmentNr, int start, int stop, double f3, double f2, double f1, double f0)
		{
			// segmentNr, start and stop are only logged. The coefficients are passed to
			// PolynomeToString in order from f3 down to f0.
			LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(segmentNr = {1}, start = {2}, stop = {3}, polynome = '{4}')",
			                         Utils45.GetNameOfCallingFunction(), segmentNr, start, stop,
			                         Utils.PolynomeToString(new []{f3, f2, f1, f0})));
			// Every segment overwrites the one calibrationParameters field that
			// SetCalibrationParameters also writes, so the last command received wins.
			calibrationParameters = new CalibrationParameters{f0 = f0, f1 = f1, f2 = f2, f3 = f3};
			if (f1 == 0)
				throw new SimulatorException("Calibration polynome has f1 = 0, which will cause trouble when calculating raw ad counts");
			if (f2 != 0 || f3 != 0)
				Utils.ReportError(new SimulatorException("Calibration polynome is > 1st order, which is not yet supported with respect to the relation with raw ad counts"));
		}

		private void HandleCommandADCSetSensorOverloadLimits(EnumADCChannels b, int adcLevelMin, int adcLevelMax, bool enabled)
		{
			LogSend(string.Format(CultureInfo.InvariantCulture,
				"{0}(adcLevelMin = {1} [Counts], adcLevelMax = {2} [Counts], enabled = {3})",
				Utils45.GetNameOfCallingFunction(), adcLevelMin, adcLevelMax, enabled));
			// When enabled is false, the limits and overload value set earlier are kept as they
			// are.
			if (enabled)
			{
				OverloadLimitMin = adcLevelMin;
				OverloadLimitMax = adcLevelMax;
				// The simulated overload value is set one count above the maximum, for example
				// 1000 gives 1001, so it is outside the limits.
				SensorOverloadValue = OverloadLimitMax + 1;
			}
		}

		private void HandleCommandMUAndMotionPrepareConcentricityCorrectionCalibration(bool enabled)
		{
			// The MU and motion handlers and the external platform handlers only log their
			// arguments with LogSendSmart, under the handler's name.
			LogSendSmart(string.Format("{0}: {1}", nameof(enabled), enabled), 
				nameof(HandleCommandMUAndMotionPrepareConcentricityCorrectionCalibration));
		}

		private void HandleCommandMUAndMotionGetRotationalVelocityCorrectionFactor()
		{
			LogSendSmart(string.Empty, nameof(HandleCommandMUAndMotionGetRotationalVelocityCorrectionFactor));
		}

		private void HandleCommandMUAndMotionSetRotationalVelocityCorrectionFactor(double rotVelCorrFactor)
		{
			// The "R" format writes a double in round-trip form, so the logged value can be parsed
			// back exactly.
			LogSendSmart($"{nameof(rotVelCorrFactor)}: " + rotVelCorrFactor.ToString("R", CultureInfo.InvariantCulture), 
				nameof(HandleCommandMUAndMotionSetRotationalVelocityCorrectionFactor));
		}

		private void HandleCommandMUAndMotionMoveRelPositionRotationalWithConcentricityCorrection(double rotationInDeg, double rotationalVelocity, double ccParamsLength, double ccParamAngle)
		{
			// The angles are logged with two decimals (F2), the velocity in round-trip form (R),
			// and the length with 17 significant digits (G17).
			LogSendSmart("rotationInDeg: " + rotationInDeg.ToString("F2", CultureInfo.InvariantCulture) + 
				", rotationalVelocity: " + rotationalVelocity.ToString("R", CultureInfo.InvariantCulture) + 
				", ccParamsLength: " + ccParamsLength.ToString("G17", CultureInfo.InvariantCulture) + 
				", ccParamAngle: " + ccParamAngle.ToString("F2", CultureInfo.InvariantCulture), 
				nameof(HandleCommandMUAndMotionMoveRelPositionRotationalWithConcentricityCorrection));
		}

		private void HandleCommandExternalMotionPlatformTouchdown(MotionAxes motionAxis, bool touchdownIsActive)
		{
			LogSendSmart($"{nameof(motionAxis)}: " + motionAxis + ", " +
				$"{nameof(touchdownIsActive)}: " + touchdownIsActive, 
				nameof(HandleCommandExternalMotionPlatformTouchdown));
		}

		private void HandleCommandExternalMotionPlatformJoystickMappingEnabled(bool joystickMappingIsActive)
		{
			LogSendSmart($"{nameof(joystickMappingIsActive)}: " + joystickMappingIsActive, 
				nameof(HandleCommandExternalMotionPlatformJoystickMappingEnabled));
		}

		private void HandleCommandExternalMotionPlatformHomingReady(MotionAxes motionAxis)
		{
			LogSendSmart($"{nameof(motionAxis)}: " + motionAxis, 
				nameof(HandleCommandExternalMotionPlatformHomingReady));
		}

		private void HandleCommandExternalMotionPlatformInPosition(MotionAxes motionAxis)
		{
			LogSendSmart($"{nameof(motionAxis)}: " + motionAxis, 
				nameof(HandleCommandExternalMotionPlatformInPosition));
		}
		
		private void HandleCommandExternalMotionPlatformPositionUpdate(MotionAxes motionAxis, double position)
		{
			LogSendSmart($"{nameof(motionAxis)}: " + motionAxis + ", " +
				$"{nameof(position)}: " + position.ToString("R", CultureInfo.InvariantCulture), 
				nameof(HandleCommandExternalMotionPlatformPositionUpdate));
		}

		private void HandleCommandTestSubscribeToEvent(WELRORA.TesterInterface.eventGroupTest evnt, bool enabled)
		{
			// The test handlers below log with LogReceiveSmart. Those with no arguments pass null
			// as the text.
			LogReceiveSmart(string.Format("{0}: {1}, {2}: {3}", nameof(evnt), evnt, nameof(enabled), enabled),
				nameof(HandleCommandTestSubscribeToEvent));
		}

		private void HandleCommandTestSendEventOnce(WELRORA.TesterInterface.eventGroupTest evnt)
		{
			LogReceiveSmart(string.Format("{0}: {1}", nameof(evnt), evnt), nameof(HandleCommandTestSendEventOnce));
			// No test event can be requested once, so every such request gets a not-implemented
			// error.
			SendGenericEventErrorOccurred(errorEnums.ErrorEventRequestedNotImplemented, evnt.ToString());
		}

		private void HandleCommandTestSetSampleInterval(uint periodInTicks)
		{
			LogReceiveSmart(string.Format("{0}: {1}", nameof(periodInTicks), periodInTicks),
				nameof(HandleCommandTestSetSampleInterval));
		}

		private void HandleCommandTestStartSampling()
		{
			LogReceiveSmart(null, nameof(HandleCommandTestStartSampling));
		}

		private void HandleCommandTestStopSampling()
		{
			LogReceiveSmart(null, nameof(HandleCommandTestStopSampling));
		}

		private void HandleCommandTestReadAdcValues()
		{
			LogReceiveSmart(null, nameof(HandleCommandTestReadAdcValues));
		}

		private void HandleCommandTestConfigDriver(MotionAxes motionAxis)
		{
			LogReceiveSmart($"{nameof(motionAxis)}: {motionAxis}", nameof(HandleCommandTestConfigDriver));
		}

		private void HandleCommandTestSendDebugValuesOnce()
		{
			LogReceiveSmart(null, nameof(HandleCommandTestSendDebugValuesOnce));
		}

		private void HandleCommandTestSendNoiseInjectionGain(double noiseGain)
		{
			// The invariant culture keeps '.' as the decimal separator in the logged gain.
			LogReceiveSmart(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", nameof(noiseGain), noiseGain),
				nameof(HandleCommandTestSendNoiseInjectionGain));
		}

		private void HandleCommandTestEnableCloseLoop(bool enable)
		{
			LogReceiveSmart($"{nameof(enable)}: {enable}", nameof(HandleCommandTestEnableCloseLoop));
		}

		private void HandleCommandTestExecuteTest(TestTypes testType)
		{
			LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), testType));
			switch (testType)
			{
				case TestTypes.SendErrorMessage:
					// Sends a NoError error event and then one message of each kind: a double, an
					// integer and plain text. This lets the host check that it handles each one.
					SendGenericEventErrorOccurred(errorEnums.NoError, "No error");
					SendMessageOneDouble(MessageTypes.Msg, errorEnums.NoError, 
					   3.14, "passing value %f to host");
					SendMessageOneInteger(MessageTypes.Msg, errorEnums.NoError, 
					   22, "passing value %d to host");
					SendMessage(MessageTypes.Msg, errorEnums.NoError, 
					   "passing no values to host");
					break;

				case TestTypes.DspPcCommunication:
					SimulateSendDetailedPositionInformation();
					break;

				case TestTypes.ToggleNextGpLed:
					// cycle the LEDs
					SendGenericEventSetLed((byte)ledIndex, on: ledOn);
					// The increment happens after the send, so the LED just sent is the one before
					// the increment. Sending with index 9 makes ledIndex 10, and 10 % 10 == 0
					// starts the next round.
					if (++ledIndex % 10 == 0)
					{
						ledIndex = 0;
						ledOn = !ledOn;
					}
					break;
			}
		}

		private void HandleCommandTestEnableSimulator(bool enable)
		{
			LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enable));
			// The command is logged and traced with no reply.
			Trace.WriteLine("Not needed since this the PC based simulator is running");
		}

		private void HandleCommandTestLoadApplication(double surfacePositionZPos, double shearObjectPositionYPos, double width)
		{
			LogReceive(Utils45.GetNameOfCallingFunction());
		}

		private void HandleCommandTestUnloadApplication()
		{
			LogReceive(Utils45.GetNameOfCallingFunction());
		}

		private void HandleCommandTestEnableModule(bool enable, ModuleTypes moduleType)
		{
			LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), enable, moduleType));
		}

		private void HandleCommandTestBulkDataToDsp(uint index, byte[] data)
		{
			LogReceive(Utils45.GetNameOfCallingFunction());
		}

		private void HandleCommandTestBulkEchoData(uint index, byte[] data)
		{
			LogReceive(Utils45.GetNameOfCallingFunction());
			// Echo commands send their index and data straight back unchanged. The other bulk
			// commands are only logged.
			SendTestEventBulkEchoData(index, data);
		}

		private void HandleCommandTestBulkDataFromDsp(uint index, uint nrPackages)
		{
			LogReceive(Utils45.GetNameOfCallingFunction());
		}

		private void HandleCommandTestControlEchoData(uint index, byte[] data)
		{
			LogReceive(Utils45.GetNameOfCallingFunction());
			SendTestEventControlEchoData(index, data);
		}
		#endregion
		
		// Overrides of Commands from abstract base class TesterInterface
		#region Overrides of Commands from abstract base class TesterInterface

		/// <summary>
		/// Handles the command at the start of bytes and returns its length, so that commands that
		/// a byte-mode pipe delivers back to back can be parsed one after the other. Commands carry
		/// no length: a command that is not known, and one for the measurement unit or its
		/// bootloader, is taken to fill the rest of bytes.
		/// </summary>
		public int Parse(byte[] bytes)
		{
			int i = 0;
			// The first byte is the command group. i now points at the command byte, which is the
			// index that the group parsers expect.
			commandGroups type = (commandGroups) bytes[i++];
		    
            switch (type)
            {
                case commandGroups.Generic: return ParseGenericCommand(bytes, i);
                case commandGroups.Motion: return ParseMotionCommand(bytes, i);
                case commandGroups.Joysticks: return ParseJoysticksCommand(bytes, i);
                case commandGroups.ForceMeasurements: return ParseForceMeasurementsCommand(bytes, i);
                case commandGroups.Configuration: return ParseConfigurationCommand(bytes, i);
                case commandGroups.MeasurementUnitControl: return ParseMeasurementUnitControlCommand(bytes, i);
                case commandGroups.ADC: return ParseADCCommand(bytes, i);
				case commandGroups.MUAndMotion: return ParseMUAndMotionCommand(bytes, i);
				case commandGroups.ExternalMotionPlatformGen2: return ParseExternalMotionPlatformCommand(bytes, i);
                case commandGroups.MU:
                case commandGroups.BootLoader:
		            // If the MU/bootloader parser is missing, or returns false, control moves on
		            // to the default case. That case reports the group and command bytes as not
		            // implemented.
		            if (commandParserMeasurementUnitOrBootloader == null)
                        Trace.WriteLine("commandParserMeasurementUnitOrBootloader = null, " +
		                                "Measurement Unit has just been removed?");
		            else if (commandParserMeasurementUnitOrBootloader.Parse(bytes))
		                break;
		            goto default;
                case commandGroups.Test: return ParseTestCommand(bytes, i);
                default:
                    Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction(), type));
                    // bytes[1] is the command byte inside the group, so the host is told exactly
                    // which command it was.
                    SendGenericEventCommandNotImplemented((byte)type, bytes[1]);
                    break;
            }
			// This is reached only after break, that is, for a command handled by the
			// MU/bootloader parser or for one not implemented. Either way the whole array counts
			// as used.
			return bytes.Length;
		}

		private int ParseGenericCommand(byte[] data, int i)
		{
			// The assert checks that Parse has already used exactly the group byte, so i points at
			// the command byte.
			Trace.Assert(i == (int)dataIndices.dataIndexD0);
			commandGroupGeneric cmd = (commandGroupGeneric)data[i++];

			switch (cmd)
			{
                case commandGroupGeneric.SubscribeToEvent:
                {
                    eventGroupGeneric evnt = (eventGroupGeneric)data[i++];
                    // Each argument is read at the current index, and i is moved past it: one byte
                    // for an enum or bool, four for a UInt32 and eight for a double.
                    bool enabled = TesterBitConverter.ToBoolean(data, i++);
                    HandleCommandGenericSubscribeToEvent(evnt, enabled);
                    break;
                }
                case commandGroupGeneric.SendEventOnce:
                {
                    eventGroupGeneric evnt = (eventGroupGeneric)data[i++];
                    HandleCommandGenericSendEventOnce(evnt);
                    break;
                }
			    case commandGroupGeneric.SetUserData:
                {
					UInt32 userData = TesterBitConverter.ToUInt32(data, i);
					i += 4;
                    HandleCommandGenericSetUserData(userData);
                    break;
                }
                case commandGroupGeneric.SetLight:
                {
                    double lightIntensity = TesterBitConverter.ToDouble(data, i);
                    i += 8;
                    HandleCommandGenericSetLight(lightIntensity);
                    break;
                }
                case commandGroupGeneric.SetLightChannel:
                {
                    LightChannel lightChannel = (LightChannel)data[i++];
                    double lightIntensity = TesterBitConverter.ToDouble(data, i);
                    i += 8;
                    HandleCommandGenericSetLightChannel(lightChannel, lightIntensity);
                    break;
                }
                case commandGroupGeneric.Switch:
                {
                    OnOffSwitch swtch = (OnOffSwitch)data[i++];
                    bool enabled = TesterBitConverter.ToBoolean(data, i++);
                    HandleCommandGenericSwitch(swtch, enabled);
                    break;
                }
                case commandGroupGeneric.GetTemperature:
                {
                    TemperatureSensorId sensorId = (TemperatureSensorId)data[i++];
                    HandleCommandGenericGetTemperature(sensorId);
                    break;
                }
                case commandGroupGeneric.EnableEventOnInputChange:
                {
                    GPIN_port port = (GPIN_port)data[i++];
                    bool enabled = TesterBitConverter.ToBoolean(data, i++);
                    HandleCommandGenericEnableEventOnInputChange(port, enabled);
                    break;
                }
                case commandGroupGeneric.GetExternalInput:
                {
                    GPIN_port port = (GPIN_port)data[i++];
                    HandleCommandGenericGetExternalInput(port);
                    break;
                }
                case commandGroupGeneric.SetExternalOutput:
                {
                    GPOUT_port port = (GPOUT_port)data[i++];
                    double level = TesterBitConverter.ToDouble(data, i);
                    i += 8;
                    HandleCommandGenericSetExternalOutput(port, level);
                    break;
                }
                case commandGroupGeneric.GetExternalOutput:
                {
                    GPOUT_port port = (GPOUT_port)data[i++];
                    HandleCommandGenericGetExternalOutput(port);
                    break;
                }
				case commandGroupGeneric.EnableUsb:
                {
					bool enabled = TesterBitConverter.ToBoolean(data, i++);
					HandleCommandGenericEnableUsb(enabled);
					break;
				}
				case commandGroupGeneric.GetTimeSinceStart:
					HandleCommandGenericGetTimeSinceStart();
					break;
				case commandGroupGeneric.InsertIntoLog:
				{
					// The string reader moves i on by itself through ref, because the string's
					// length is set by the data and not by a fixed size.
					string logText = TesterBitConverter.ToString(data, ref i);
					HandleCommandGenericInsertIntoLog(logText);
					break;
				}

				case commandGroupGeneric.GetSigmaConfigurationFlags:
					HandleCommandGenericGetSigmaConfigurationFlags();
					break;

				case commandGroupGeneric.SetSigmaConfigurationFlags:
				{
					var flags = (SigmaConfigurationFlags)TesterBitConverter.ToUInt32(data, i);
					i += 4;
					HandleCommandGenericSetSigmaConfigurationFlags(flags);
					break;
				}
				case commandGroupGeneric.EnableSafetySwitch:
				{
					byte safetySwitch = data[i++];
					bool enabled = TesterBitConverter.ToBoolean(data, i++);
					HandleCommandGenericEnableSafetySwitch(safetySwitch, enabled);
						break;
				}

				case commandGroupGeneric.EnableSensorOverHeatedProtection:
				{
					bool enabled = TesterBitConverter.ToBoolean(data, i++);
					HandleCommandGenericEnableSensorOverHeatedProtection(enabled);
						break;
				}
				
				default:
					Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction(), cmd));
					// data[0] and data[1] are the group byte and the command byte of the unknown
					// command.
					SendGenericEventCommandNotImplemented(data[0], data[1]);
					// With no length in the command, the parser cannot know where its arguments
					// end. Setting i to data.Length treats the rest of the array as used.
					i = data.Length;
					break;
			}

		    // This is the index just past the last argument read, and Parse returns it.
		    return i;
		}
		#endregion

	}
}
