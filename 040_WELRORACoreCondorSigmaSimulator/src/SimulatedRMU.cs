/*
 * Emulates a measurement unit for a tester driver. Parse decodes each incoming command frame and
 * hands it to a handler. Handlers answer by building event frames, each starting with byte 100 and
 * the event id, and pass them to the data sender. Slow actions (rotation, homing, sensor change,
 * tool clamping, EEPROM pushes and the head-rotation calibration run) run on long-running
 * background tasks that sleep to mimic device timing and report progress as events, while most
 * queries are answered at once on the calling thread. EEPROM commands go to one unit store and six
 * per-sensor stores backed by image files; device state lives in change-notifying properties that
 * background tasks and Parse both read and write, and part of it can be saved and restored as XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.FrontEnd;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using LightChannel = WELRORA.MeasurementUnitInterface.LightChannel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigmaSimulator
{
	internal class SimulatedRMU : SimpleINotifyPropertyChangedImplementation, ICommandParser, ISimulatedMU, IXmlSerializable, IDisposable
	{
        /// <summary>
        /// Trace switch looked up by the name "logStorage" in the application's diagnostics
        /// configuration. The EEPROM store and retrieve handlers and their replies write trace
        /// lines only when it is at Verbose level, so bulk EEPROM transfers do not flood the trace
        /// otherwise.
        /// </summary>
        protected static TraceSwitch tsStorage = new TraceSwitch("logStorage", "");

		/// <summary>
		/// Every outgoing event frame passes through this sender in SendData. It stays null when
		/// the parameterless constructor is used, so an instance built that way cannot send
		/// anything.
		/// </summary>
		private readonly IDataSender dataSender;
		/// <summary>
		/// Backs the MuChip.EepromAssignedToMuConfiguration chip. It is null when the constructor
		/// gets no image directory, and each EEPROM handler then takes its no-store branch.
		/// </summary>
		private readonly IStore storeMUConfiguration;
		/// <summary>
		/// Fixes the length of Sensors, eepromStates and the per-sensor store array, so every
		/// sensor- or chip-derived index used with them must stay between 0 and 5.
		/// </summary>
		private const int maxNrOfSensors = 6;
		/// <summary>
		/// One store per sensor EEPROM, indexed by the chip's distance from MuChip.EepromSensor0.
		/// The whole array stays null without an image directory; GetEepromSimulator and Dispose
		/// both allow for that.
		/// </summary>
		private readonly IStore[] storeConfigurationSensors;
		/// <summary>
		/// Written by EnableFrontEndTestPin and echoed back by GetTestPin; nothing else reads it.
		/// </summary>
		private bool testPin;
		private DeviceType _deviceType;
		private double _maxForceLimitTDSensor;
		private bool _toolClamped;
		private double _shearHeightClampCurrent;
		private double _touchdownLimit;
		private double _toolProtectUpperLimit;
		private bool _tdDetectionEnabled;
		private bool _tpDetectionEnabled;
		private uint _userData;
		private int _positionCurrentSensor;
		private RMUState _rmustate;
		private double _positionInDegrees;
		private double _speedInDegreesPerSec;
		/// <summary>
		/// Written by ClampHeadRotation and read back as the HeadRotationClampOpto digital output.
		/// </summary>
		private bool headRotationClamp;
		private bool _disposed;

		public event EventHandler BootloaderModeRequested;

		/// <summary>
		/// Six slots. The full constructor fills each slot with a new SimulatedSensor; the
		/// parameterless one leaves all six null. Copy and ReadXml replace the whole array
		/// reference rather than its entries.
		/// </summary>
		internal SimulatedSensor[] Sensors = new SimulatedSensor[maxNrOfSensors];
		/// <summary>
		/// Per-sensor EEPROM state reported by RetrieveSensorEepromState. Every slot starts at the
		/// enum's default value. Outside demo mode the constructor sets slot 4 to CRC_Error, and
		/// RebuildCache sets the slot it addresses back to NoError.
		/// </summary>
		private readonly MuEepromState[] eepromStates = new MuEepromState[maxNrOfSensors];
		/// <summary>
		/// Only reported by the TouchdownSensorRange event; no force value in this class is checked
		/// against this minimum or the maximum below.
		/// </summary>
		private readonly double TouchdownSensorForceMin = 0.2;
		private readonly double TouchdownSensorForceMax = 20.0;
		/// <summary>
		/// Linear ADC/temperature converter built from the two coefficients as given, with no
		/// sanity checker attached. It is used only to produce the Reg00_ADC_Out register reading.
		/// </summary>
		private readonly ITemperatureConverter temperatureConverterExternalDiode = new TemperatureConverterLinear(-0.005788752, 163.3571193, (ISanityCheckTemperature)null);

        /// <summary>
        /// Leaves dataSender and both store fields null, all six Sensors slots null and
        /// MaxForceLimitTDSensor at 0. With a limit of 0, SetTouchdownOvertravelLimit and
        /// SetToolProtectUpperLimit would clamp any positive request to 0.
        /// </summary>
        public SimulatedRMU()
		{ }

		/// <summary>
		/// Prepares the sensors, the optional EEPROM stores and the initial EEPROM and device
		/// state. A null eepromImageDir means no stores at all; demoMode decides whether sensor 4
		/// starts with a CRC error.
		/// </summary>
		public SimulatedRMU(IDataSender dataSender, string eepromImageDir, bool demoMode)
		{
			this.dataSender = dataSender;

			// Upper bound for the touchdown and tool-protect limits: the two set-limit handlers
			// take the smaller of the requested force and this value.
			this.MaxForceLimitTDSensor = 100.0;

			for (int i = 0; i < Sensors.Length; ++i)
			{
				this.Sensors[i] = new SimulatedSensor();
			}

			// Without an image directory no store is created, so ClearEeprom still reports
			// success, GetEepromConfig reports zeros, and store, retrieve and push-related storage
			// replies are skipped.
			if (eepromImageDir != null)
			{
				string file = Path.Combine(eepromImageDir, "eepromRMuSimulation.bin");
				// The unit's own EEPROM image is 4096 bytes. The last two arguments are passed
				// unchanged to every store created in this constructor.
				storeMUConfiguration = new EepromSimulator(file, 4096u, 53, 52);


				storeConfigurationSensors = new IStore[SimulatedRMU.maxNrOfSensors];
				// Count() on the array equals its Length, so this creates exactly maxNrOfSensors
				// stores.
				for (int i = 0; i < storeConfigurationSensors.Count(); ++i)
				{
					// One image file per sensor, named by index: sensor 2 uses
					// eepromSimulationSensor2.bin in the same directory as the unit's image.
					string dummyFilename = string.Format("eepromSimulationSensor{0}.bin", i);
					string filename = Path.Combine(eepromImageDir, dummyFilename);
					// Sensor stores use SensorConstants.sizeOfSensorEeprom as their size instead
					// of the 4096 bytes of the unit's store.
					storeConfigurationSensors[i] = new EepromSimulator(filename, (uint)SensorConstants.sizeOfSensorEeprom, 53, 52);
				}
			}

			// In demo mode all six EEPROM states keep their default value. Otherwise sensor 4
			// reports CRC_Error until a RebuildCache for its chip resets it.
			if (!demoMode)
			{
				this.eepromStates[4] = MuEepromState.CRC_Error;
			}

			// Assigned through the property, so PropertyChanged is raised only if Idle differs
			// from the enum's default value.
			RMUState = RMUState.Idle;
		}

		/// <summary>
		/// Creates a fresh UserControlSimulatedRmu bound to this instance on every call; callers
		/// receive it typed as object.
		/// </summary>
		public object GetUIElementSimulatedMU()
		{
			return new UserControlSimulatedRmu(this);
		}

		/// <summary>
		/// Takes over only the current sensor position, the state and the Sensors reference. The
		/// array is shared rather than cloned, so later edits to a sensor show in both instances.
		/// Limits, clamp flags, angle, user data and the stores stay as they were.
		/// </summary>
		public void Copy(SimulatedRMU source)
		{
			this.PositionCurrentSensor = source.PositionCurrentSensor;
			this.RMUState = source.RMUState;
			this.Sensors = source.Sensors;
		}

		/// <summary>
		/// Final step of every SendMUEvent method: the assembled list becomes one array and is
		/// written to the data sender in a single call.
		/// </summary>
		protected void SendData(List<byte> data)
		{
			this.dataSender.WriteFile(data.ToArray());
		}

		/// <summary>
		/// Reads the frame the driver sends: byte 0 (the measurement unit's group, 100) is not read
		/// here, data[1] is the command and its arguments follow from data[2]. Each case advances i
		/// by the size of what it reads: 1 for a byte or bool, 2 for ushort, 4 for uint or int, 8
		/// for double.
		/// An unknown command returns false after a trace line, and no event is sent back.
		/// </summary>
		public bool Parse(byte[] data)
		{
			// Starts at 1 because the group byte at data[0] is not needed to pick a handler; from
			// here on i always points at the next unread byte.
			int i = 1;

			// Get the first payload byte.
			commandGroupMU cg = (commandGroupMU)data[i++];

			// Casting the byte to the enum never fails, so a command value the enum does not name
			// simply reaches the default branch.
			switch (cg)
			{
				case commandGroupMU.SubscribeToEvent:
					{
						eventGroupMU eventId = (eventGroupMU)data[i++];
						// A SubscribeToEvent frame is therefore [group, command, eventId, flag],
						// and i finishes at 4.
						bool enabled = TesterBitConverter.ToBoolean(data, i); i += 1;
						HandleCommandMUSubscribeToEvent(eventId, enabled);
					}
					break;

				case commandGroupMU.SendEventOnce:
					{
						eventGroupMU eventId = (eventGroupMU)data[i++];
						HandleCommandMUSendEventOnce(eventId);
					}
					break;

				case commandGroupMU.Initialize:
					HandleCommandMUInitialize();
					break;

				case commandGroupMU.ClampTool:
					{
						bool clamp = TesterBitConverter.ToBoolean(data, i); i += 1;
						HandleCommandMUClampTool(clamp);
					}
					break;

				case commandGroupMU.ClearEeprom:
					{
						MuChip chip = (MuChip)data[i++];
						HandleCommandMUClearEeprom(chip);
					}
					break;

				case commandGroupMU.GetEepromConfig:
					{
						MuChip chip = (MuChip)data[i++];
						HandleCommandMUGetEepromConfig(chip);
					}
					break;

				case commandGroupMU.StoreEepromData:
					{
						MuChip chip = (MuChip)data[i++];
						uint sourceAddress = TesterBitConverter.ToUInt32(data, i); i += 4;
						uint n = TesterBitConverter.ToUInt32(data, i); i += 4;
						// The payload starts at index 11: command at 1, chip at 2, address at
						// 3..6, count at 7..10. The store receives the whole frame plus this
						// offset, not a sliced copy.
						HandleCommandMUStoreEepromData(chip, sourceAddress, n, data, i);
					}
					break;

				case commandGroupMU.RetrieveEepromData:
					{
						MuChip chip = (MuChip)data[i++];
						// Unlike StoreEepromData, the count comes before the address here: chip at
						// 2, n at 3..6 and destAddress at 7..10.
						uint n = TesterBitConverter.ToUInt32(data, i); i += 4;
						uint destAddress = TesterBitConverter.ToUInt32(data, i); i += 4;
						HandleCommandMURetrieveEepromData(chip, n, destAddress);
					}
					break;

				case commandGroupMU.PushEepromData:
					{
						MuChip chip = (MuChip)data[i++];
						HandleCommandMUPushEepromData(chip);
					}
					break;

				case commandGroupMU.SetUserData:
					{
						// The break sits inside the braces here, which has the same effect as the
						// break after the block in the other cases.
						uint userdata = TesterBitConverter.ToUInt32(data, i); i += 4;
						HandleCommandMUSetUserData(userdata);
						break;
					}

				case commandGroupMU.StartHoming:
					{
						MuMotionAxes motionAxis = (MuMotionAxes)data[i++];
						HandleCommandMUStartHoming(motionAxis);
					}
					break;

				case commandGroupMU.TestTouchdownFunctionality:
					HandleCommandMUTestTouchdownFunctionality();
					break;

				case commandGroupMU.RetrieveSensorSpecialRegisterValue:
					{
						SensorId sensorId = (SensorId)data[i++];
						FrontEndRegister frontendRegister = (FrontEndRegister)data[i++];
						HandleCommandMURetrieveSensorSpecialRegisterValue(sensorId, frontendRegister);
					}
					break;

				case commandGroupMU.RetrieveAmbientSensorTemperature:
					{
						SensorId sensorId = (SensorId)data[i++];
						HandleCommandMURetrieveAmbientSensorTemperature(sensorId);
					}
					break;

				case commandGroupMU.SetSensorSpecialRegisterValue:
					{
						SensorId sensorId = (SensorId)data[i++];
						FrontEndRegister frontendRegister = (FrontEndRegister)data[i++];
						ushort value = TesterBitConverter.ToUInt16(data, i); i += 2;
						HandleCommandMUSetSensorSpecialRegisterValue(sensorId, frontendRegister, value);
					}
					break;

				case commandGroupMU.EnableFrontEndTestPin:
					{
						bool enable = TesterBitConverter.ToBoolean(data, i); i += 1;
						HandleCommandMUEnableFrontEndTestPin(enable);
					}
					break;

				case commandGroupMU.RetrieveType:
					HandleCommandMURetrieveType();
					break;

				case commandGroupMU.SetTypeAndReboot:
					{
						DeviceType deviceType = (DeviceType)data[i++];
						HandleCommandSetTypeAndReboot(deviceType);
					}
					break;

				case commandGroupMU.SetWorkArea:
					{
						MuMotionAxes motionAxis = (MuMotionAxes)data[i++];
						// Layout: axis at 2, minimum at 3..10, maximum at 11..18, both as 8-byte
						// doubles.
						double workAreaMin = TesterBitConverter.ToDouble(data, i); i += 8;
						double workAreaMax = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUMoveSetWorkArea(motionAxis, workAreaMin, workAreaMax);
					}
					break;

				case commandGroupMU.MoveWithoutProfileRotational:
					{
						MuMotionAxes motionAxis = (MuMotionAxes)data[i++];
						HandleCommandMUMoveWithoutProfileRotational(motionAxis);
					}
					break;

				case commandGroupMU.MoveAbsPositionRotational:
					{
						MuMotionAxes motionAxis = (MuMotionAxes)data[i++];
						// Same layout as SetWorkArea: axis byte, then target and speed as two
						// 8-byte doubles; the Extended variant adds one direction byte after them.
						double targetPositionInDegrees = TesterBitConverter.ToDouble(data, i); i += 8;
						double speedInDegreesPerSec = TesterBitConverter.ToDouble(data, i); i += 8;
						this.HandleCommandMUMoveAbsPositionRotational(motionAxis, targetPositionInDegrees, speedInDegreesPerSec);
					}
					break;

				case commandGroupMU.MoveAbsPositionRotationalExtended:
					{
						MuMotionAxes motionAxis = (MuMotionAxes)data[i++];
						double targetPositionInDegrees = TesterBitConverter.ToDouble(data, i); i += 8;
						double speedInDegreesPerSec = TesterBitConverter.ToDouble(data, i); i += 8;
						// The direction byte is first reinterpreted as sbyte, so values above 127
						// become negative before the enum cast: 0xFF yields -1, 0x01 yields 1.
						RotationalDirection rotationalDirection = (RotationalDirection)((sbyte)data[i++]);
						this.HandleCommandMUMoveAbsPositionRotationalExtended(motionAxis, targetPositionInDegrees, speedInDegreesPerSec, rotationalDirection);
					}
					break;

				case commandGroupMU.MoveRelPositionRotational:
					{
						MuMotionAxes motionAxis = (MuMotionAxes)data[i++];
						double distanceInDegrees = TesterBitConverter.ToDouble(data, i); i += 8;
						double speedInDegreesPerSec = TesterBitConverter.ToDouble(data, i); i += 8;
						this.HandleCommandMUMoveRelPositionRotational(motionAxis, distanceInDegrees, speedInDegreesPerSec);
					}
					break;

				case commandGroupMU.SetHomingSensorType:
					{
						SensorId sensorId = (SensorId)data[i++];
						HomingSensorType homingSensorType = (HomingSensorType)data[i++];
						HandleCommandMUSetHomingSensorType(sensorId, homingSensorType);
					}
					break;

				case commandGroupMU.ClearError:
					{
						// The error code travels as a 4-byte signed integer and is cast to
						// MUerrorEnums without a range check.
						MUerrorEnums errorEnum = (MUerrorEnums)TesterBitConverter.ToInt32(data, i); i += 4;
						HandleCommandMUClearError(errorEnum);
					}
					break;

				case commandGroupMU.StartBootloader:
					this.HandleCommandMUStartBootloader();
					break;

				case commandGroupMU.OpenCommunicationChannel:
				{
						// Passing i++ hands ToBoolean the old index and advances i by one
						// afterwards, the same effect as the separate i += 1 in the other cases.
						bool open = TesterBitConverter.ToBoolean(data, i++);
						this.HandleCommandMUOpenCommunicationChannel(open);
				}
				break;

				case commandGroupMU.AbortAllMotion:
					this.HandleCommandMUAbortAllMotion();
					break;

				case commandGroupMU.ClearWorkArea:
					this.HandleCommandMUClearWorkArea();
					break;

				case commandGroupMU.RetrieveTouchdownSensorADC:
					HandleCommandMURetrieveTouchdownsensorADC();
					break;

				case commandGroupMU.NullOvertravel:
					HandleCommandMUNullOvertravel();
					break;

				case commandGroupMU.SetTouchdownOvertravelLimit:
					{
						double force = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUSetTouchdownOvertravelLimit(force);
					}
					break;

				case commandGroupMU.SetToolProtectUpperLimit:
					{
						double force = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUSetToolProtectUpperLimit(force);
					}
					break;

				case commandGroupMU.SetOvertravelCalibrationParams:
					{
						// Four doubles in descending order f3, f2, f1, f0, at bytes 2..9, 10..17,
						// 18..25 and 26..33.
						double f3 = TesterBitConverter.ToDouble(data, i); i += 8;
						double f2 = TesterBitConverter.ToDouble(data, i); i += 8;
						double f1 = TesterBitConverter.ToDouble(data, i); i += 8;
						double f0 = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUSetOvertravelCalibrationParams(f3, f2, f1, f0);
					}
					break;

				case commandGroupMU.EnableTouchdownOvertravelLimit:
					{
						bool enable = TesterBitConverter.ToBoolean(data, i++);
						HandleCommandMUEnableTouchdownOvertravelLimit(enable);
					}
					break;

				case commandGroupMU.EnableToolProtect:
					{
						bool enable = TesterBitConverter.ToBoolean(data, i++);
						HandleCommandMUEnableToolProtect(enable);
					}
					break;

				case commandGroupMU.SetI2tShearHeightClampMotorCurrentLimit:
					{
						double maxI2tCurrent = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUSetI2tShearHeightClampMotorCurrentLimit(maxI2tCurrent);
					}
					break;

				case commandGroupMU.PushSectionEepromData:
					{
						MuChip chip = (MuChip)data[i++];
						uint destination = TesterBitConverter.ToUInt32(data, i); i += 4;
						uint n = TesterBitConverter.ToUInt32(data, i); i += 4;
						HandleCommandMUPushSectionEepromData(chip, destination, n);
					}
					break;

				case commandGroupMU.GetTestPin:
					HandleCommandMUGetTestPin();
					break;

				case commandGroupMU.SetMaxVelocityInDegreesPerSecond:
					{
						SensorId sensorId = (SensorId)data[i++];
						// The sensor byte precedes the velocity: sensor at 2, velocity as a double
						// at 3..10.
						double maxVelocityInDegreesPerSecond = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUSetMaxVelocityInDegreesPerSecond(sensorId, maxVelocityInDegreesPerSecond);
					}
					break;

				case commandGroupMU.RebuildCache:
					{
						MuChip chip = (MuChip)data[i++];
						HandleCommandMURebuildCache(chip);
					}
					break;

				case commandGroupMU.SetLight:
					{
						double brightness = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUSetLight(brightness);
					}
					break;

				case commandGroupMU.EnableLight:
					{
						LightChannel lightChannel = (LightChannel)data[i++];
						bool enable = TesterBitConverter.ToBoolean(data, i++);
						HandleCommandMUEnableLight(lightChannel, enable);
					}
					break;

				case commandGroupMU.SetTouchdownFunctionalityTestPinValue:
					{
						bool set = TesterBitConverter.ToBoolean(data, i++);
						HandleSetTouchdownFunctionalityTestPinValue(set);
					}
					break;

				case commandGroupMU.SelectSensorByPosition:
					{
						// The position byte is passed on unchanged; any value 0..255 is accepted
						// and later becomes PositionCurrentSensor.
						byte position = data[i++];
						HandleCommandMUSelectSensorByPosition(position);
					}
					break;

				case commandGroupMU.GetDeviceType:
					HandleCommandMUGetDeviceType();
					break;

				case commandGroupMU.RetrieveState:
					HandleCommandMURetrieveState();
					break;

				case commandGroupMU.RetrieveSensorState:
					{
						SensorId sensorId = (SensorId)data[i++];
						HandleCommandMURetrieveSensorState(sensorId);
					}
					break;

				case commandGroupMU.SetSensorProperty:
					{
						SensorId sensorId = (SensorId)data[i++];
						SensorProperty sensorProperty = (SensorProperty)data[i++];
						// Layout: sensor at 2, property at 3, value at 4..11; the break again sits
						// inside the braces.
						double value = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUSetSensorProperty(sensorId, sensorProperty, value);
						break;
					}

				case commandGroupMU.RetrieveSensorEepromState:
					{
						SensorId sensorId = (SensorId)data[i++];
						HandleCommandMURetrieveSensorEepromState(sensorId);
					}
					break;

				case commandGroupMU.MoveBetweenSensorsPosition:
					HandleCommandMUMoveBetweenSensorsPosition();
					break;

				case commandGroupMU.MoveBackToSensorPosition:
					HandleCommandMUMoveBackToSensorPosition();
					break;

				case commandGroupMU.ClampHeadRotation:
					{
						bool clamp = TesterBitConverter.ToBoolean(data, i); i += 1;
						HandleCommandMUClampHeadRotation(clamp);
					}
					break;

				case commandGroupMU.SetShearHeightClampCurrent:
					{
						double shearHeightClampCurrent = TesterBitConverter.ToDouble(data, i); i += 8;
						HandleCommandMUSetShearHeightClampCurrent(shearHeightClampCurrent);
					}
					break;

				case commandGroupMU.SendHeadRotationHysteresisCompensation:
					{
						ushort hysteresisCompensation = TesterBitConverter.ToUInt16(data, i); i += 2;
						HandleCommandMUSendHeadRotationHysteresisCompensation(hysteresisCompensation);
					}
					break;

				case commandGroupMU.HeadRotationStartCalibrationRun:
					HandleCommandMUHeadRotationStartCalibrationRun();
					break;

				case commandGroupMU.SendHeadRotationReferencePositions:
					{
						// Five 2-byte values in order at bytes 2..3, 4..5, 6..7, 8..9 and 10..11.
						ushort dis0 = TesterBitConverter.ToUInt16(data, i); i += 2;
						ushort dis1 = TesterBitConverter.ToUInt16(data, i); i += 2;
						ushort dis2 = TesterBitConverter.ToUInt16(data, i); i += 2;
						ushort dis3 = TesterBitConverter.ToUInt16(data, i); i += 2;
						ushort dis4 = TesterBitConverter.ToUInt16(data, i); i += 2;
						this.HandleCommandMUSendHeadRotationReferencePositions(dis0, dis1, dis2, dis3, dis4);
					}
					break;

				case commandGroupMU.GetSensorOutput_Analog:
					{
						SensorOutput_Ana sensorOutput_Ana = (SensorOutput_Ana)data[i++];
						HandleCommandMUGetSensorOutput_Analog(sensorOutput_Ana);
					}
					break;

				case commandGroupMU.GetSensorOutput_Digital:
					{
						SensorOutput_Dig sensorOutput_Dig = (SensorOutput_Dig)data[i++];
						HandleCommandMUGetSensorOutput_Digital(sensorOutput_Dig);
					}
					break;

				case commandGroupMU.GetSensorOutput_AllDigital:
					{
						HandleCommandMUGetSensorOutput_AllDigital();
					}
					break;

				case commandGroupMU.GetShearHeightClampEncoderCounter:
					{
						HandleGetShearHeightClampEncoderCounter();
					}
					break;

				case commandGroupMU.EnableAxis:
					{
						MuMotionAxes motionAxis = (MuMotionAxes)data[i++];
						bool enable = TesterBitConverter.ToBoolean(data, i); i += 1;
						this.HandleCommandMUEnableAxis(motionAxis, enable);
					}
					break;

				case commandGroupMU.SetTypeHeadRotationPositionDetectFlag:
					{
						HeadRotationPositionDetectFlag headRotationPositionDetectFlag = (HeadRotationPositionDetectFlag)data[i++];
						this.HandleCommandMUSetTypeHeadRotationPositionDetectFlag(headRotationPositionDetectFlag);
					}
					break;

				case commandGroupMU.SetTypeHeadRotationBearing:
					{
						HeadRotationBearing headRotationBearing = (HeadRotationBearing)data[i++];
                        // Consumes the byte that follows the bearing value without using it, so i
                        // ends one byte further than the enum alone needs.
                        byte blankByte = data[i++];
						this.HandleCommandMUSetTypeHeadRotationBearing(headRotationBearing);
					}
					break;

				default:
					Trace.WriteLine(Utils45.GetNameOfCallingFunction() + "(" + cg + "): N.Y.I.");
					return false;
			}

			// True only means the command was recognised; the handler may just have logged it, or
			// its work may still be running on a background task.
			return true;
		}

		/// <summary>
		/// Homing is a rotation to 0° at 360 °/s through SimulateRotation, which ends with
		/// ReadyPositioning, so the driver sees ReadyPositioning before HomingResult. The result is
		/// always reported as success. Starting at 90°, the position drops about 36° per 100 ms
		/// step, so the snap to 0° follows after roughly three steps.
		/// </summary>
		private void SimulateHoming(MuMotionAxes motionAxis)
		{
			Trace.WriteLine(Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ")");

			// Move Head to position (0.0°)
			this.SimulateRotation(motionAxis, 0.0, 360.0);

			// Report Homing finished
			this.SendMUEventEventHomingResult(motionAxis, true);
		}

		/// <summary>
		/// Blocking animation of one axis move, called from background tasks. It picks the sign of
		/// the speed from target versus current angle, then samples the position every 100 ms and
		/// emits PositionRotational events, and finally snaps to the target, sends zero velocity
		/// and ReadyPositioning. All of this uses the single shared PositionInDegrees, whatever
		/// axis is named.
		/// </summary>
		private void SimulateRotation(MuMotionAxes motionAxis, double targetPositionInDegrees, double speedInDegreesPerSec)
		{
			Trace.WriteLine(Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ", " + targetPositionInDegrees + " [°], " + speedInDegreesPerSec + " [°/s])");

			// Exact floating-point equality. When the target equals the current angle, only
			// ReadyPositioning is sent: no position or velocity events and no change of speed.
			if (targetPositionInDegrees == this.PositionInDegrees)
			{
				SendMUEventReadyPositioning(motionAxis);
				return;
			}
			else if (targetPositionInDegrees < this.PositionInDegrees)
			{
				// Set speed to clockwise.
				this.SpeedInDegreesPerSec = -System.Math.Abs(speedInDegreesPerSec);
			}
			else
			{
				// Set speed to counterclockwise.
				this.SpeedInDegreesPerSec = System.Math.Abs(speedInDegreesPerSec);
			}

			// lastTime and lastPositionInDegrees are captured once and never updated, so each
			// sample is computed from the start point and the total elapsed time rather than by
			// adding increments; uneven Sleep durations do not accumulate error.
			DateTime lastTime = DateTime.Now;
			double lastPositionInDegrees = this.PositionInDegrees;

			this.SendMUEventPositionRotational(motionAxis, this.PositionInDegrees);
			this.SendMUEventVelocityRotational(motionAxis, this.SpeedInDegreesPerSec);

			// Loops while each new sample is strictly closer to the target than the previous one;
			// the first sample that has passed the target, or has not moved closer, ends the loop.
			// Example: 0° to 90° at 45 °/s samples about 4.5°, 9°, and so on, and stops at the
			// first sample beyond 90°. With speed 0 the angle never changes, so the loop ends
			// after one 100 ms step and the position then jumps to the target.
			for (double lastDistance = double.MaxValue, currDistance = System.Math.Abs(targetPositionInDegrees - this.PositionInDegrees);
				 lastDistance > currDistance;
				 lastDistance = currDistance, currDistance = System.Math.Abs(targetPositionInDegrees - this.PositionInDegrees))
			{
				// Rotate head from position0 to position1 with requested speed (speedInDegreesPerSec)
				Thread.Sleep(100); // 10 Hz
				TimeSpan timeSpan = DateTime.Now - lastTime;
				// Elapsed wall-clock time times signed speed: after 0.3 s at -360 °/s from 90°,
				// the position is about -18°.
				this.PositionInDegrees = lastPositionInDegrees + this.SpeedInDegreesPerSec * timeSpan.TotalSeconds;
				this.SendMUEventPositionRotational(motionAxis, this.PositionInDegrees);
			}

			// Snaps to the exact target reduced with %, which keeps the sign of the dividend: 450°
			// becomes 90°, 360° becomes 0°, and -90° stays -90°.
			this.PositionInDegrees = targetPositionInDegrees % 360.0;
			this.SpeedInDegreesPerSec = 0.0;
			this.SendMUEventPositionRotational(motionAxis, this.PositionInDegrees);
			// The final zero velocity and position are reported before ReadyPositioning, so a
			// listener that reacts to ReadyPositioning already has the end state.
			this.SendMUEventVelocityRotational(motionAxis, this.SpeedInDegreesPerSec);

			// Report positioning finished
			SendMUEventReadyPositioning(motionAxis);
		}

		/// <summary>
		/// The request is only traced; the enabled flag is not stored, and none of the event
		/// senders in this class consult a subscription before sending.
		/// </summary>
		void HandleCommandMUSubscribeToEvent(eventGroupMU evnt, bool enabled)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + evnt + ", " + enabled + ")");
		}

		/// <summary>
		/// Answers a one-off event request synchronously with the current value of the matching
		/// property or setting. An event id without a case here gets ErrorOccurred with
		/// ErrorEventRequestedNotImplemented and the event's name as its message.
		/// </summary>
		void HandleCommandMUSendEventOnce(eventGroupMU evnt)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + evnt + ")");

			switch (evnt)
			{
				case eventGroupMU.ProtocolVersionInfo:
					// Version numbers come from the application settings and are narrowed to
					// ushort before being sent as two 2-byte fields.
					SendMUEventProtocolVersionInfo((ushort)Settings.Default.RmuProtocolVersionMajor,
								     (ushort)Settings.Default.RmuProtocolVersionMinor);
					break;

				case eventGroupMU.SoftwareVersionInfo:
					SendMUEventSoftwareVersionInfo((ushort)Settings.Default.RmuSoftwareVersionMajor,
										 (ushort)Settings.Default.RmuSoftwareVersionMinor);
					break;

				case eventGroupMU.ToolClamped:
					// The clamp state and the stored shear-height clamp current go out together in
					// one frame.
					SendMUEventToolClamped(this.ToolClamped, this.ShearHeightClampCurrent);
					break;

				case eventGroupMU.ErrorOccurred:
					// A request for the last error is always answered with NoError and an empty
					// message, since this simulator keeps no error state.
					SendMUEventErrorOccurred(MUerrorEnums.NoError, "");
					break;

				case eventGroupMU.UserData:
					SendMUEventUserData(this.UserData);
					break;

				case eventGroupMU.CurrentSensor:
					// PositionCurrentSensor is an int but travels as one byte; values set through
					// SelectSensorByPosition come from a byte and so always fit.
					this.SendMUEventCurrentSensor((byte)this.PositionCurrentSensor);
					break;

				case eventGroupMU.State:
					this.SendMUEventState(this.RMUState);
					break;

				case eventGroupMU.TouchdownSensorRange:
					this.SendMUEventTouchdownSensorRange(this.TouchdownSensorForceMin, this.TouchdownSensorForceMax);
					break;

				case eventGroupMU.BuildTime:
					string bt, bd;
					// The build time and date come from the entry assembly, not from this class's
					// assembly; the reply joins bt and bd with one space in that order.
					Utils.GetCompilerDateTime(Assembly.GetEntryAssembly(), out bt, out bd);
					string buildTime = bt + " " + bd;
					this.SendMUEventBuildTime(buildTime);
					break;

				case eventGroupMU.PositionRotational:
					// Always reported for axis P, because the simulator keeps a single angle for
					// every axis.
					this.SendMUEventPositionRotational(MuMotionAxes.P, this.PositionInDegrees);
					break;

				default:
					this.SendMUEventErrorOccurred(MUerrorEnums.ErrorEventRequestedNotImplemented, evnt.ToString());
					break;
			}
		}

		/// <summary>
		/// Returns at once. The sensor change runs on a long-running task, which the default
		/// scheduler gives its own thread, so the one-second wait does not hold up Parse. Any
		/// exception on that task goes to Utils.HandleException.
		/// </summary>
		void HandleCommandMUSelectSensorByPosition(byte position)
		{
			string functionName = Utils45.GetNameOfCallingFunction();
			LogReceive(functionName + "(" + position + ")");

			Task.Factory.StartNew(
				() =>
				{
					try
					{
						Utils45.LogStartBackgroundTask(this, "SimulateChangeSensor", functionName);
						this.SimulateChangeSensor(position);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		void HandleCommandMUGetDeviceType()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
			this.SendMUEventDeviceType(this.DeviceType);
		}

		void HandleCommandMURetrieveState()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
			this.SendMUEventState(this.RMUState);
		}

		void HandleCommandMURetrieveSensorState(SensorId sensorId)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ")");
			// Answers NoError when the addressed sensor is marked available and NotFound
			// otherwise. sensorId must be below six, the Sensors length, and the slot must hold a
			// sensor, which the parameterless constructor does not provide.
			this.SendMUEventSensorState(sensorId, this.Sensors[(int)(byte)sensorId].SensorAvailable ? SensorState.NoError : SensorState.NotFound);
		}

		void HandleCommandMUSetSensorProperty(SensorId sensorId, SensorProperty sensorProperty, double value)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ", " + sensorProperty + ", value = " + value + ")");
		}

		void HandleCommandMURetrieveSensorEepromState(SensorId sensorId)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ")");
			// Reports the stored per-sensor EEPROM state; see eepromStates for how the values
			// start and change. sensorId must be below six.
			this.SendMUEventSensorEepromState(sensorId, this.eepromStates[(int)(byte)sensorId]);
		}

		void HandleCommandMUMoveBetweenSensorsPosition()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "()");
			// Both move commands answer immediately with success and change neither the position
			// nor the state.
			this.SendMUEventMoveBetweenSensorsPosition(true);
		}

		void HandleCommandMUMoveBackToSensorPosition()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "()");
			this.SendMUEventMoveBackToSensorPosition(true);
		}

		/// <summary>
		/// Answers with Initialized straight away; no state, limit or store is reset.
		/// </summary>
		void HandleCommandMUInitialize()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
			this.SendMUEventInitialized();
		}

		/// <summary>
		/// Replies after a 0.5 s delay on a background task; the reply carries the new clamp flag
		/// together with the stored shear-height clamp current.
		/// </summary>
		void HandleCommandMUClampTool(bool clamp)
		{
			string functionName = Utils45.GetNameOfCallingFunction();
			LogReceive(functionName + "(" + clamp + ")");

			Task.Factory.StartNew(
				() =>
				{
					Utils45.LogStartBackgroundTask(this, "SimulateToolClamping", functionName);
					try
					{
						this.SimulateToolClamping(clamp);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		/// <summary>
		/// The store is cleared when one exists, but EepromCleared with NoError is sent in either
		/// case, so the driver sees success even without image files.
		/// </summary>
		void HandleCommandMUClearEeprom(MuChip chip)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + chip + ")");

			IStore store = this.GetEepromSimulator(chip);
			if (store != null)
			{
				store.Clear();
			}

			this.SendMUEventEepromCleared(chip, SensorState.NoError);
		}

		/// <summary>
		/// With a store, its configuration is queried and forwarded; without one, every numeric
		/// field of the reply is 0.
		/// </summary>
		void HandleCommandMUGetEepromConfig(MuChip chip)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + chip + ")");

			IStore store = this.GetEepromSimulator(chip);
			if (store != null)
			{
				uint size;
				uint totallyStored;
				uint maxNrOfBytesToSendInOnePackage;
				byte byteValueWhenNotInitialized;
				store.GetConfig(out size, out totallyStored, out maxNrOfBytesToSendInOnePackage, out byteValueWhenNotInitialized);
				this.SendMUEventEepromConfig(chip, size, maxNrOfBytesToSendInOnePackage, totallyStored, byteValueWhenNotInitialized);
			}
			else
			{
				this.SendMUEventEepromConfig(chip, 0, 0, 0, 0);
			}
		}

		/// <summary>
		/// Writes n bytes of the frame, starting at offset i, into the store at sourceAddress, and
		/// replies with the store's size, the number written now and the running total. Without a
		/// store nothing is sent at all, unlike ClearEeprom.
		/// </summary>
		void HandleCommandMUStoreEepromData(MuChip chip, uint sourceAddress, uint n, byte[] data, int i)
		{
			if (tsStorage.TraceVerbose)
			{
				this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + chip + ", sourceAddress=" + sourceAddress + ", n=" + n + ", data=" + data.Length + " bytes)");
			}

			IStore store = this.GetEepromSimulator(chip);
			if (store != null)
			{
				try
				{
					uint size;
					uint stored;
					uint totallyStored;
					store.Store(sourceAddress, data, i, n, out size, out stored, out totallyStored);
					this.SendMUEventEepromStored(chip, size, stored, totallyStored);
				}
				catch (EepromSimulatorException e)
				{
					// A rejected write produces two frames: ErrorOccurred with StorageDoesNotFit
					// and the exception message, then EepromStored with all counts 0 so the driver
					// is not left waiting.
					Utils.HandleExpectedException(e, true);
					this.SendMUEventErrorOccurred(MUerrorEnums.StorageDoesNotFit, e.Message);
					this.SendMUEventEepromStored(chip, 0, 0, 0);
				}
			}
		}

		/// <summary>
		/// Reads up to n bytes at destAddress and returns them in one EepromData frame. The frame's
		/// length field comes from the returned array; the stored count appears only in the trace.
		/// Without a store nothing is sent.
		/// </summary>
		void HandleCommandMURetrieveEepromData(MuChip chip, uint n, uint destAddress)
		{
			if (tsStorage.TraceVerbose)
			{
				this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + chip + ", n=" + n + ", destAddress=" + destAddress + ")");
			}

			IStore store = this.GetEepromSimulator(chip);
			if (store != null)
			{
				try
				{
					byte[] data = null;
					uint stored = 0;
					store.Retrieve(n, destAddress, out data, out stored);
					this.SendMUEventEepromData(chip, destAddress, data, stored);
				}
				catch (EepromSimulatorException e)
				{
					Utils.HandleExpectedException(e, true);
					this.SendMUEventErrorOccurred(MUerrorEnums.StorageAttemptToReadUnInitializedData, e.Message);
					// On failure the error frame is followed by an EepromData reply with address 0
					// and no data, whose length field is therefore 0.
					this.SendMUEventEepromData(chip, 0, null, 0);
				}
			}
		}

		void SimulatePushingSensor(MuChip chip)
		{
			// Sends ten progress events, 0 to 90 in steps of 10, spaced 0.1 s apart, so the push
			// takes about one second. 100 is never sent as progress; the pushed event marks
			// completion. The reported state is always NoError.
			for (byte progressValue = 0; progressValue < 100; progressValue += 10)
			{
				this.SendMUEventEepromProgress(chip, progressValue, MuEepromState.NoError);
				Thread.Sleep(TimeSpan.FromSeconds(0.1));
			}

			this.SendMUEventEepromPushed(chip, MuEepromState.NoError);
		}

		/// <summary>
		/// Runs the one-second progress sequence of SimulatePushingSensor on a background task, so
		/// Parse returns before the first progress frame is sent.
		/// </summary>
		void HandleCommandMUPushEepromData(MuChip chip)
		{
			var functionName = Utils45.GetNameOfCallingFunction();
			this.LogReceive(functionName + "(" + chip + ")");

			Task.Factory.StartNew(
				() =>
				{
					try
					{
						Utils45.LogStartBackgroundTask(this, "SimulatePushingSensor", functionName);
						this.SimulatePushingSensor(chip);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		/// <summary>
		/// Stored for later UserData event requests; no reply is sent. The trace uses X4, which
		/// pads to at least four hex digits: 0x1F shows as 001F, while 0x12345 shows as 12345.
		/// </summary>
		void HandleCommandMUSetUserData(uint userdata)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + userdata.ToString("X4") + ")");
			this.UserData = userdata;
		}

		/// <summary>
		/// Homing runs on a background task because SimulateRotation sleeps between its samples.
		/// </summary>
		void HandleCommandMUStartHoming(MuMotionAxes motionAxis)
		{
			var functionName = Utils45.GetNameOfCallingFunction();
			this.LogReceive(functionName + "(" + motionAxis + ")");

			Task.Factory.StartNew(
				() =>
				{
					Utils45.LogStartBackgroundTask(this, "SimulateHoming", functionName);
					try
					{
						this.SimulateHoming(motionAxis);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		void HandleCommandMUTestTouchdownFunctionality()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
		}

		/// <summary>
		/// Answers from a fixed value per register, the same for every sensorId; registers without
		/// a case return 0. Only Reg00_ADC_Out is computed, by converting +27.8125 °C to ADC counts
		/// with the linear diode converter.
		/// </summary>
		void HandleCommandMURetrieveSensorSpecialRegisterValue(SensorId sensorId, FrontEndRegister reg)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ", " + reg + ")");

			ushort value = 0;
			switch (reg)
			{
				case FrontEndRegister.Reg00_ADC_Out:
					value = temperatureConverterExternalDiode.DegreesCelsiusToADCounts(+27.8125);
					break;

				case FrontEndRegister.Reg01_ZeroDAC:
					value = 0x4000;
					break;

				case FrontEndRegister.Reg02_GainDAC:
					value = 0x4000;
					break;

				case FrontEndRegister.Reg03_RefLin:
					value = 0x07FF;
					break;

				case FrontEndRegister.Reg04_GainVosCfg1:
					value = 0x6615;
					break;

				case FrontEndRegister.Reg05_Cfg2OverUnder:
					value = 0x0000;
					break;

				case FrontEndRegister.Reg06_Cfg3:
					value = 0x1E03;
					break;

				case FrontEndRegister.Reg07_OutEnblCounter:
					value = 0x0000;
					break;

				case FrontEndRegister.Reg08_AlarmStatus_Out:
					value = 0x0000;
					break;

				default:
					value = 0x0000;
					break;
			}

			this.SendMUEventSensorSpecialRegisterValue(sensorId, reg, value);
		}

		void HandleCommandMURetrieveAmbientSensorTemperature(SensorId sensorId)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
		}

		/// <summary>
		/// Writes into the addressed sensor's FrontEndRegisterValues, indexed by the register's
		/// numeric value; sensorId must be below six and reg must lie inside that sensor's array.
		/// No reply is sent.
		/// </summary>
		void HandleCommandMUSetSensorSpecialRegisterValue(SensorId sensorId, FrontEndRegister reg, ushort value)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ", " + reg + ", " + value + ")");
			this.Sensors[(int)sensorId].FrontEndRegisterValues[(int)reg] = value;
		}

		void HandleCommandMUEnableFrontEndTestPin(bool enable)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + enable + ")");
			this.testPin = enable;
		}

		void HandleCommandMURetrieveType()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
			// Always answers with this fixed type name, whatever DeviceType is set.
			this.SendMUEventType("WELRORA.CondorSigmaMeasurementUnits.RMU");
		}

		/// <summary>
		/// Changes only DeviceType, raising PropertyChanged if it differs. No reboot, state reset
		/// or reply is simulated here.
		/// </summary>
		void HandleCommandSetTypeAndReboot(DeviceType deviceType)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + deviceType + ")");
			this.DeviceType = deviceType;
		}

		void HandleCommandMUMoveSetWorkArea(MuMotionAxes motionAxis, double workAreaMin, double workAreaMax)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ", workAreaMin = " + workAreaMin + " [°], workAreaMax = " + workAreaMax + " [°])");
		}

		void HandleCommandMUMoveWithoutProfileRotational(MuMotionAxes motionAxis)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ")");
		}

		/// <summary>
		/// The move runs on a background task, and the handler returns as soon as the task is
		/// queued. Progress and completion arrive as PositionRotational, VelocityRotational and
		/// ReadyPositioning events.
		/// </summary>
		void HandleCommandMUMoveAbsPositionRotational(MuMotionAxes motionAxis, double positionInDegrees, double speedInDegreesPerSec)
		{
			string message = Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ", position = " + positionInDegrees + " [°], speed = " + speedInDegreesPerSec + " [°/s])";
			this.LogReceive(message);

			Task.Factory.StartNew(
				() =>
				{
					Utils45.LogStartBackgroundTask(this, "SimulateRotation", "HandleCommandMUMoveAbsPositionRotational");
					try
					{
						this.SimulateRotation(motionAxis, positionInDegrees, speedInDegreesPerSec);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		/// <summary>
		/// The direction is traced, while SimulateRotation picks the turning sign from target
		/// versus current angle, exactly as for the plain absolute move.
		/// </summary>
		void HandleCommandMUMoveAbsPositionRotationalExtended(MuMotionAxes motionAxis, double positionInDegrees, double speedInDegreesPerSec, RotationalDirection rotationalDirection)
		{
			string message = Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ", position = " + positionInDegrees + " [°], speed = " + speedInDegreesPerSec + " [°/s], rotationalDirection = " + rotationalDirection + ")";
			this.LogReceive(message);

			Task.Factory.StartNew(
				() =>
				{
					Utils45.LogStartBackgroundTask(this, "SimulateRotation", "HandleCommandMUMoveAbsPositionRotationalExtended");
					try
					{
						this.SimulateRotation(motionAxis, positionInDegrees, speedInDegreesPerSec);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		/// <summary>
		/// The target is the angle at the moment the task runs plus the distance, with no wrap
		/// before the move: from 350° a distance of 20° targets 370°, which the final % in
		/// SimulateRotation turns into 10°.
		/// </summary>
		void HandleCommandMUMoveRelPositionRotational(MuMotionAxes motionAxis, double distanceInDegrees, double speedInDegreesPerSec)
		{
			string message = Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ", distance = " + distanceInDegrees + " [°], speed =" + speedInDegreesPerSec + " [°/s])";
			this.LogReceive(message);

			Task.Factory.StartNew(
				() =>
				{
					Utils45.LogStartBackgroundTask(this, "SimulateRotation", "HandleCommandMUMoveRelPositionRotational");
					try
					{
						double positionInDegrees = PositionInDegrees + distanceInDegrees;
						this.SimulateRotation(motionAxis, positionInDegrees, speedInDegreesPerSec);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		void HandleCommandMUSetHomingSensorType(SensorId sensorId, HomingSensorType homingSensorType)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ", " + homingSensorType + ")");
		}

		void HandleCommandMUClearError(MUerrorEnums errorEnum)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + errorEnum + ")");
		}

		/// <summary>
		/// Raises BootloaderModeRequested for any subscribers on the calling thread; nothing is
		/// sent to the driver from here.
		/// </summary>
		void HandleCommandMUStartBootloader()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());

			// set RMU to bootloader mode
			if (this.BootloaderModeRequested != null)
			{
				this.BootloaderModeRequested(this, EventArgs.Empty);
			}
		}

		void HandleCommandMUOpenCommunicationChannel(bool open)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + open + ")");
		}

		void HandleCommandMUAbortAllMotion()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
		}

		void HandleCommandMUClearWorkArea()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
		}

		/// <summary>
		/// Always answers 0 and, unlike most handlers, writes no receive trace line.
		/// </summary>
		void HandleCommandMURetrieveTouchdownsensorADC()
		{
			this.SendMUEventTouchdownSensorADC(0x0000);
		}

		void HandleCommandMUNullOvertravel()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
		}

		/// <summary>
		/// The requested force is capped at MaxForceLimitTDSensor: with the constructor's 100 N, a
		/// request of 150 N becomes 100 N and one of 30 N stays 30 N. The reply reports the value
		/// actually kept.
		/// </summary>
		void HandleCommandMUSetTouchdownOvertravelLimit(double landingForce)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + landingForce.ToString(CultureInfo.InvariantCulture) + " [N])");
			this.TouchdownLimit = System.Math.Min(landingForce, this.MaxForceLimitTDSensor);
			// The reply is tagged with the current sensor position cast to SensorId, not with a
			// sensor named in the command.
			this.SendMUEventCurrentTouchdownOvertravelLimit((SensorId)(byte)this.PositionCurrentSensor, this.TouchdownLimit);
		}

		/// <summary>
		/// Same capping and reply as the touchdown limit, applied to the tool-protect upper limit.
		/// </summary>
		void HandleCommandMUSetToolProtectUpperLimit(double forceLimit)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + forceLimit.ToString(CultureInfo.InvariantCulture) + " [N])");
			this.ToolProtectUpperLimit = System.Math.Min(forceLimit, this.MaxForceLimitTDSensor);
			this.SendMUEventCurrentToolProtectUpperLimit((SensorId)(byte)this.PositionCurrentSensor, this.ToolProtectUpperLimit);
		}

		/// <summary>
		/// The only check is f1 == 0.0, which draws a WrongCalibrationParams event; every other set
		/// is accepted silently. For example (0, 0, 0, 1) is rejected and (0, 0, 1, 0) passes.
		/// </summary>
		void HandleCommandMUSetOvertravelCalibrationParams(double f3, double f2, double f1, double f0)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + f3 + ", " + f2 + ", " + f1 + ", " + f0 + ")");

			if (f1 == 0.0)
			{
				this.SendMUEventWrongCalibrationParams(commandGroupMU.SetOvertravelCalibrationParams);
			}
		}

		void HandleCommandMUEnableTouchdownOvertravelLimit(bool enable)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + enable + ")");
			// Stored for display only; no event is sent back.
			this.TDDetectionEnabled = enable;
		}

		void HandleCommandMUEnableToolProtect(bool enable)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + enable + ")");
			this.TPDetectionEnabled = enable;
		}

		/// <summary>
		/// The trace shows the value times 1000 with one decimal: 0.75 is logged as 750.0 [mA].
		/// </summary>
		void HandleCommandMUSetI2tShearHeightClampMotorCurrentLimit(double maxI2tCurrent)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + (1000.0 * maxI2tCurrent).ToString("F1", CultureInfo.InvariantCulture) + " [mA])");
		}

		/// <summary>
		/// Runs the same ten-step progress sequence as PushEepromData; destinationAddress and n
		/// appear only in the trace.
		/// </summary>
		void HandleCommandMUPushSectionEepromData(MuChip chip, uint destinationAddress, uint n)
		{
			var functionName = Utils45.GetNameOfCallingFunction();
			this.LogReceive(functionName + "(" + chip + ", destinationAddress = " + destinationAddress + ", n = " + n + ")");

			Task.Factory.StartNew(
				() =>
				{
					try
					{
						Utils45.LogStartBackgroundTask(this, "SimulatePushingSensor", functionName);
						this.SimulatePushingSensor(chip);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		/// <summary>
		/// Replies with the flag last set by EnableFrontEndTestPin, or false if that command never
		/// arrived.
		/// </summary>
		void HandleCommandMUGetTestPin()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction());
			this.SendMUEventTestPinState(this.testPin);
		}

		void HandleCommandMUSetMaxVelocityInDegreesPerSecond(SensorId sensorId, double maxVelocityInDegreesPerSecond)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(sensorId = " + sensorId + ", maxVelocity = " + maxVelocityInDegreesPerSecond + " [°/s])");
		}

		/// <summary>
		/// Runs on the calling thread, so Parse returns only after the three-second wait. The state
		/// slot is the chip's distance from EepromSensor0: that chip itself resets slot 0, and the
		/// chip four above it clears the CRC_Error set by the constructor outside demo mode.
		/// </summary>
		void HandleCommandMURebuildCache(MuChip chip)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(chip = " + chip + ")");

			Thread.Sleep(TimeSpan.FromSeconds(3.0));

			MuEepromState eepromState = MuEepromState.NoError;
			this.eepromStates[(byte)(chip - (byte)MuChip.EepromSensor0)] = eepromState;

			this.SendMUEventRebuildCacheReady(chip, eepromState);
		}

		void HandleCommandMUSetLight(double brightness)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + brightness.ToString(CultureInfo.InvariantCulture) + ")");
		}

		void HandleCommandMUEnableLight(LightChannel lightChannel, bool enable)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + lightChannel + ", " + enable + ")");
		}

		void HandleSetTouchdownFunctionalityTestPinValue(bool set)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + "set" + ": " + set + ")");
		}

		/// <summary>
		/// Unlike tool clamping, this answers immediately, with no simulated delay.
		/// </summary>
		void HandleCommandMUClampHeadRotation(bool clamp)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + clamp + ")");
			this.headRotationClamp = clamp;
			this.SendMUEventHeadRotationClamped(clamp);
		}

		/// <summary>
		/// Only stored; the value is reported later inside ToolClamped events.
		/// </summary>
		void HandleCommandMUSetShearHeightClampCurrent(double shearHeightClampCurrent)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + shearHeightClampCurrent.ToString(CultureInfo.InvariantCulture) + ")");
			this.ShearHeightClampCurrent = shearHeightClampCurrent;
		}

		void HandleCommandMUSendHeadRotationHysteresisCompensation(ushort hysteresisCompensation)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + hysteresisCompensation.ToString(CultureInfo.InvariantCulture) + ")");
		}

		/// <summary>
		/// Simulates a calibration run on a background task: it reports 255 as current sensor,
		/// waits one second, settles on SENSOR5, then sends five random reference distances, a
		/// random hysteresis compensation and a successful completion, in that order.
		/// </summary>
		void HandleCommandMUHeadRotationStartCalibrationRun()
		{
			var functionName = Utils45.GetNameOfCallingFunction();
			this.LogReceive(functionName);

			Task.Factory.StartNew(
				() =>
				{
					Utils45.LogStartBackgroundTask(this, "Simulate MU calibration run", functionName);
					try
					{
						// Seeded with the current tick count truncated to int, so each run gives
						// different values.
						var random = new Random((int)DateTime.Now.Ticks);

						// What is the current sensor position and how far are the references positions away?
						var offset = 1800.0 + Math.Abs((random.NextDouble() * 100.0));
						var dis = new ushort[] { (ushort)(offset - 19.0),
												 (ushort)(offset + 19.0),
												 (ushort)(offset - 20.0),
												 (ushort)(offset + 21.0),
												 (ushort)(offset - 17.0) };

						// Simulate: "move between sensors" position took a while
						this.SendMUEventCurrentSensor((byte)255);
						// The 255 is only sent, never stored in PositionCurrentSensor, so digital
						// output queries during this second still see the previous position.
						Thread.Sleep(TimeSpan.FromSeconds(1.0));

						SensorId firstSensor = SensorId.SENSOR5;
						this.PositionCurrentSensor = (int)firstSensor;
						this.SendMUEventCurrentSensor((byte)firstSensor);
						this.SendMUEventHeadRotationReferencePositions(dis[0], dis[1], dis[2], dis[3], dis[4]);

						// Random value in [0, 10000), truncated to ushort.
						var hysCoA = (ushort)Math.Abs((random.NextDouble() * 10000));
						this.SendMUEventHeadRotationHysteresisCompensation(hysCoA);

						this.SendMUEventHeadRotationInitializationRunCompleted(true);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
				},
				CancellationToken.None,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskScheduler.Default
			);
		}

		void HandleCommandMUSendHeadRotationReferencePositions(ushort dis0, ushort dis1, ushort dis2, ushort dis3, ushort dis4)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + dis0.ToString(CultureInfo.InvariantCulture) + ", " + dis1.ToString(CultureInfo.InvariantCulture) + ", " + dis2.ToString(CultureInfo.InvariantCulture) + ", " + dis3.ToString(CultureInfo.InvariantCulture) + ", " + dis4.ToString(CultureInfo.InvariantCulture) + ")");
		}

		/// <summary>
		/// Sends a fixed value for each listed output; an output without a case gets no reply at
		/// all.
		/// </summary>
		void HandleCommandMUGetSensorOutput_Analog(SensorOutput_Ana sensorOutput_Ana)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + sensorOutput_Ana + ")");

			switch (sensorOutput_Ana)
			{
				case SensorOutput_Ana.TouchdownSensorVoltage0:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 1.0);
					break;

				case SensorOutput_Ana.TouchdownSensorVoltage1:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 1.1);
					break;

				case SensorOutput_Ana.TouchdownSensorVoltage2:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 1.2);
					break;

				case SensorOutput_Ana.TouchdownSensorVoltage3:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 1.3);
					break;

				case SensorOutput_Ana.TouchdownSensorVoltage4:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 1.4);
					break;

				case SensorOutput_Ana.TouchdownSensorVoltage5:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 1.5);
					break;

				case SensorOutput_Ana.ShearheightclampCurrent:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 1.327);
					break;

				case SensorOutput_Ana.Powersupply12V:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 11.98);
					break;

				case SensorOutput_Ana.Powersupply48V:
					this.SendMUEventSensorOutput_Analog(sensorOutput_Ana, 48.001);
					break;
			}
		}

		void HandleCommandMUGetSensorOutput_Digital(SensorOutput_Dig sensorOutput_Dig)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + sensorOutput_Dig + ")");

			// Head position flags follow the current sensor position, the clamp flags follow the
			// stored clamp states, and the homing flags follow the angle. An output without a case
			// gets no reply.
			switch (sensorOutput_Dig)
			{
				case SensorOutput_Dig.HeadPositionOpto0:
					// HeadPositionOpto0 is true at position 0, HeadPositionOpto1 at 1, and so on up
					// to HeadPositionOpto5 at 5.
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, this.PositionCurrentSensor == 0);
					break;

				case SensorOutput_Dig.HeadPositionOpto1:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, this.PositionCurrentSensor == 1);
					break;

				case SensorOutput_Dig.HeadPositionOpto2:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, this.PositionCurrentSensor == 2);
					break;

				case SensorOutput_Dig.HeadPositionOpto3:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, this.PositionCurrentSensor == 3);
					break;

				case SensorOutput_Dig.HeadPositionOpto4:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, this.PositionCurrentSensor == 4);
					break;

				case SensorOutput_Dig.HeadPositionOpto5:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, this.PositionCurrentSensor == 5);
					break;

				case SensorOutput_Dig.HeadRotationClampOpto:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, this.headRotationClamp);
					break;

				case SensorOutput_Dig.ShearheightClampOpto:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, this.ToolClamped);
					break;

				// All six homing flags share one test: the angle lies within 0.1° of 0. After
				// homing (0°) all are true; at 359.95° all are false, since the test does not wrap
				// around 360.
				case SensorOutput_Dig.PaxisHomingOpto0:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, Math.Abs(this.PositionInDegrees) < 0.1);
					break;

				case SensorOutput_Dig.PaxisHomingOpto1:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, Math.Abs(this.PositionInDegrees) < 0.1);
					break;

				case SensorOutput_Dig.PaxisHomingOpto2:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, Math.Abs(this.PositionInDegrees) < 0.1);
					break;

				case SensorOutput_Dig.PaxisHomingOpto3:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, Math.Abs(this.PositionInDegrees) < 0.1);
					break;

				case SensorOutput_Dig.PaxisHomingOpto4:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, Math.Abs(this.PositionInDegrees) < 0.1);
					break;

				case SensorOutput_Dig.PaxisHomingOpto5:
					this.SendMUEventSensorOutput_Digital(sensorOutput_Dig, Math.Abs(this.PositionInDegrees) < 0.1);
					break;
			}
		}

		/// <summary>
		/// Computes the same fourteen flags as the single-output handler and sends them in one
		/// frame, in the order passed here.
		/// </summary>
		void HandleCommandMUGetSensorOutput_AllDigital()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "()");

			bool headPositionOpto0 = this.PositionCurrentSensor == 0;
			bool headPositionOpto1 = this.PositionCurrentSensor == 1;
			bool headPositionOpto2 = this.PositionCurrentSensor == 2;
			bool headPositionOpto3 = this.PositionCurrentSensor == 3;
			bool headPositionOpto4 = this.PositionCurrentSensor == 4;
			bool headPositionOpto5 = this.PositionCurrentSensor == 5;
			bool headRotationClampOpto = this.headRotationClamp;
			bool shearheightClampOpto = this.ToolClamped;
			bool paxisHomingOpto0 = Math.Abs(this.PositionInDegrees) < 0.1;
			bool paxisHomingOpto1 = Math.Abs(this.PositionInDegrees) < 0.1;
			bool paxisHomingOpto2 = Math.Abs(this.PositionInDegrees) < 0.1;
			bool paxisHomingOpto3 = Math.Abs(this.PositionInDegrees) < 0.1;
			bool paxisHomingOpto4 = Math.Abs(this.PositionInDegrees) < 0.1;
			bool paxisHomingOpto5 = Math.Abs(this.PositionInDegrees) < 0.1;

			this.SendMUEventSensorOutput_AllDigital(headPositionOpto0, headPositionOpto1, headPositionOpto2, headPositionOpto3, headPositionOpto4, headPositionOpto5, headRotationClampOpto, shearheightClampOpto, paxisHomingOpto0, paxisHomingOpto1, paxisHomingOpto2, paxisHomingOpto3, paxisHomingOpto4, paxisHomingOpto5);
		}

		void HandleGetShearHeightClampEncoderCounter()
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "()");
			// Always reports 123.
			this.SendMUEventShearHeightClampEncoderCounter(123);
		}

		void HandleCommandMUEnableAxis(MuMotionAxes motionAxis, bool enable)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ", " + enable + ")");
		}

		void HandleCommandMUSetTypeHeadRotationPositionDetectFlag(HeadRotationPositionDetectFlag headRotationPositionDetectFlag)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + headRotationPositionDetectFlag + ")");
		}

		void HandleCommandMUSetTypeHeadRotationBearing(HeadRotationBearing headRotationBearing)
		{
			this.LogReceive(Utils45.GetNameOfCallingFunction() + "(" + headRotationBearing + ")");
		}

		/// <summary>
		/// Every event frame built below has the same head: byte 100, then the eventGroupMU value
		/// as one byte, then the event's own fields in parameter order.
		/// </summary>
		void SendMUEventCurrentSensor(byte sensorPosition)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + sensorPosition + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.CurrentSensor,
				sensorPosition
			};

			this.SendData(bytes);
		}

		void SendMUEventState(RMUState state)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + state + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.State,
				(byte)state
			};

			this.SendData(bytes);
		}

		void SendMUEventDeviceType(DeviceType deviceType)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + deviceType + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.DeviceType,
				(byte)deviceType
			};

			this.SendData(bytes);
		}

		void SendMUEventSensorState(SensorId sensorId, SensorState state)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ", " + state + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.SensorState,
				(byte)sensorId,
				(byte)state
			};

			this.SendData(bytes);
		}

		void SendMUEventSensorEepromState(SensorId sensorId, MuEepromState eepromState)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ", " + eepromState + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.SensorEepromState,
				(byte)sensorId,
				(byte)eepromState
			};

			this.SendData(bytes);
		}

		void SendMUEventMoveBetweenSensorsPosition(bool ok)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(Ok = " + ok + ")");

			// Booleans in these frames are written as a single byte, 1 for true and 0 for false.
			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.MoveBetweenSensorsPosition,
				(byte)(ok ? 0x01 : 0x00)
			};

			this.SendData(bytes);
		}

		void SendMUEventMoveBackToSensorPosition(bool ok)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(Ok = " + ok + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.MoveBackToSensorPosition,
				(byte)(ok ? 0x01 : 0x00)
			};

			this.SendData(bytes);
		}

		void SendMUEventEepromCleared(MuChip chip, SensorState sensorStatus)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + chip + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.EepromCleared,
				(byte)chip,
				(byte)sensorStatus
			};

			this.SendData(bytes);
		}

		/// <summary>
		/// Layout after the head: major, then minor, each through TesterBitConverter's ushort
		/// conversion.
		/// </summary>
		void SendMUEventProtocolVersionInfo(ushort major, ushort minor)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(major = " + major + ", minor = " + minor + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.ProtocolVersionInfo
			};
			bytes.AddRange(TesterBitConverter.GetBytes(major));
			bytes.AddRange(TesterBitConverter.GetBytes(minor));

			this.SendData(bytes);
		}

		void SendMUEventSoftwareVersionInfo(ushort major, ushort minor)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(major = " + major + ", minor = " + minor + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.SoftwareVersionInfo
			};
			bytes.AddRange(TesterBitConverter.GetBytes(major));
			bytes.AddRange(TesterBitConverter.GetBytes(minor));

			this.SendData(bytes);
		}

		/// <summary>
		/// Only the clamp flag is traced; the frame also carries the current as a double after the
		/// flag byte.
		/// </summary>
		void SendMUEventToolClamped(bool clamped, double shearHeightClampCurrent)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(clamped = " + clamped + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.ToolClamped,
				(byte)(clamped ? 0x01 : 0x00)
			};
			bytes.AddRange(TesterBitConverter.GetBytes(shearHeightClampCurrent));

			this.SendData(bytes);
		}


		/// <summary>
		/// Layout after the head: chip byte, then three uints in this method's parameter order, and
		/// the fill byte last.
		/// </summary>
		void SendMUEventEepromConfig(MuChip chip, uint size, uint totallyStored,
					     uint maxNrOfBytesToSendInOnePackage,
					     byte byteValueWhenNotInitialized)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(chip = " + chip +
					   ", size = " + size +
					   ", totallyStored = " + totallyStored +
					   ", maxNrOfBytesToSendInOnePackage = " + maxNrOfBytesToSendInOnePackage +
					   ", byteValueWhenNotInitialized = " + byteValueWhenNotInitialized + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.EepromConfig,
				(byte)chip
			};
			bytes.AddRange(TesterBitConverter.GetBytes(size));
			bytes.AddRange(TesterBitConverter.GetBytes(totallyStored));
			bytes.AddRange(TesterBitConverter.GetBytes(maxNrOfBytesToSendInOnePackage));
			bytes.Add(byteValueWhenNotInitialized);

			this.SendData(bytes);
		}

		/// <summary>
		/// Layout after the head: chip byte, then size, stored and totallyStored as uints; the
		/// trace line appears only at Verbose level of tsStorage.
		/// </summary>
		void SendMUEventEepromStored(MuChip chip, uint size, uint stored, uint totallyStored)
		{
			if (tsStorage.TraceVerbose)
			{
				this.LogSend(Utils45.GetNameOfCallingFunction() + "(chip = " + chip + ", size = " + size + ", stored = " + stored +  ", totallyStored = " + totallyStored +  ")");
			}

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.EepromStored,
				(byte)chip
			};
			bytes.AddRange(TesterBitConverter.GetBytes(size));
			bytes.AddRange(TesterBitConverter.GetBytes(stored));
			bytes.AddRange(TesterBitConverter.GetBytes(totallyStored));

			this.SendData(bytes);
		}

		/// <summary>
		/// Layout after the head: chip, destAddress, a length taken from data.Length, then the data
		/// bytes. A null array gives length 0 and no data; n is used only in the trace.
		/// </summary>
		void SendMUEventEepromData(MuChip chip, uint destAddress, byte[] data, uint n)
		{
			if (tsStorage.TraceVerbose)
			{
				this.LogSend(Utils45.GetNameOfCallingFunction() + "(chip = " + chip + ", destAddress = " + destAddress + ", data, n = " + n + ")");
			}

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.EepromData,
				(byte)chip
			};
			bytes.AddRange(TesterBitConverter.GetBytes(destAddress));
			if (data != null)
			{
				bytes.AddRange(TesterBitConverter.GetBytes(data.Length));
				bytes.AddRange(data);
			}
			else
			{
				// Length written with the same int conversion as data.Length, so the frame has the
				// same size whether or not data is present.
				bytes.AddRange(TesterBitConverter.GetBytes(0));
			}

			this.SendData(bytes);
		}

		void SendMUEventEepromPushed(MuChip chip, MuEepromState eepromState)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + chip + ", " + eepromState + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.EepromPushed,
				(byte)chip,
				(byte)eepromState
			};

			this.SendData(bytes);
		}

		/// <summary>
		/// Sent without a trace line, unlike the other senders.
		/// </summary>
		void SendMUEventEepromProgress(MuChip chip, byte progressValue, MuEepromState eepromState)
		{
			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.EepromProgress,
				(byte)chip,
				progressValue,
				(byte)eepromState
			};

			this.SendData(bytes);
		}

		/// <summary>
		/// Public, unlike most senders, so code outside the command path can raise this event;
		/// limit and force follow the sensor byte as two doubles.
		/// </summary>
		public void SendMUEventToolProtectOvertravelForceExceeded(SensorId sensorId, double limit, double force)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(sensorId = " + sensorId + ", limit = " + limit.ToString(CultureInfo.InvariantCulture) + " [N], force = " + force.ToString(CultureInfo.InvariantCulture) + " [N])");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.ToolProtectOvertravelForceExceeded,
				(byte)sensorId
			};
			bytes.AddRange(TesterBitConverter.GetBytes(limit));
			bytes.AddRange(TesterBitConverter.GetBytes(force));

			this.SendData(bytes);
		}

		public void SendMUEventToolProtectOvertravelRevoked(SensorId sensorId)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(sensorId = " + sensorId + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.ToolProtectOvertravelRevoked,
				(byte)sensorId
			};

			this.SendData(bytes);
		}

		void SendMUEventNullOvertravelRejectedBecauseOfToolProtect(SensorId sensorId)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(sensorId = " + sensorId + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.NullOvertravelRejectedBecauseOfToolProtect,
				(byte)sensorId
			};

			this.SendData(bytes);
		}

		public void SendMUEventTouchdownForceExceeded(SensorId sensorId, double limit, double force)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(sensorId = " + sensorId +", limit = " + limit.ToString(CultureInfo.InvariantCulture) + " [N], force = " + force.ToString(CultureInfo.InvariantCulture) + " [N])");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.TouchdownForceExceeded,
				(byte)sensorId
			};
			bytes.AddRange(TesterBitConverter.GetBytes(limit));
			bytes.AddRange(TesterBitConverter.GetBytes(force));

			this.SendData(bytes);
		}

		void SendMUEventTestTouchdownFunctionalityResult(bool Ok)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(Ok = " + Ok + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.TestTouchdownFunctionalityResult,
				(byte)(Ok ? 0x01 : 0x00)
			};

			this.SendData(bytes);
		}

		/// <summary>
		/// Sent without a trace line; the value follows the sensor and register bytes as a ushort.
		/// </summary>
		void SendMUEventSensorSpecialRegisterValue(SensorId sensorId, FrontEndRegister reg, ushort value)
		{
			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.SensorSpecialRegisterValue, (byte)sensorId,
				(byte)reg
			};
			bytes.AddRange(TesterBitConverter.GetBytes(value));
			this.SendData(bytes);
		}

		void SendMUEventAmbientSensorTemperature(SensorId sensorId, double temperatureInCelsius)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + sensorId + ", " + temperatureInCelsius.ToString(CultureInfo.InvariantCulture) + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.AmbientSensorTemperature,
				(byte)sensorId
			};
			bytes.AddRange(TesterBitConverter.GetBytes(temperatureInCelsius));
			this.SendData(bytes);
		}

		/// <summary>
		/// Only the method name is traced; the full type name follows the head in
		/// TesterBitConverter's string form.
		/// </summary>
		void SendMUEventType(string fullTypeName)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.Type
			};
			bytes.AddRange(TesterBitConverter.GetBytes(fullTypeName));

			this.SendData(bytes);
		}

		void SendMUEventBuildTime(string buildTime)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + buildTime + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.BuildTime
			};
			bytes.AddRange(TesterBitConverter.GetBytes(buildTime));

			this.SendData(bytes);
		}

		/// <summary>
		/// The error code is widened to uint before conversion, then the message follows in
		/// TesterBitConverter's string form. Public so callers outside the command path can report
		/// errors too.
		/// </summary>
		public void SendMUEventErrorOccurred(MUerrorEnums error, string msg)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(error = " + error + ", msg = '" + msg + "')");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.ErrorOccurred
			};
			bytes.AddRange(TesterBitConverter.GetBytes((uint)error));
			bytes.AddRange(TesterBitConverter.GetBytes(msg));

			this.SendData(bytes);
		}

		/// <summary>
		/// Carries the rejected command's group and command as two raw bytes after the head.
		/// </summary>
		void SendMUEventCommandNotImplemented(byte commandGroup, byte command)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(commandGroup = " + commandGroup + ", command = " + command + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.CommandNotImplemented,
				commandGroup,
				command
			};

			this.SendData(bytes);
		}

		void SendMUEventEventHomingResult(MuMotionAxes motionAxis, bool Ok)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(motionAxis = " + motionAxis + ", Ok = " + Ok + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.HomingResult,
				(byte)motionAxis,
				(byte)(Ok ? 0x01 : 0x00)
			};

			this.SendData(bytes);
		}

		void SendMUEventSensorSpecificErrorOccurred(SensorSpecificError sensorSpecificError)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(sensorSpecificError = " + sensorSpecificError + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.SensorSpecificErrorOccurred,
				(byte)sensorSpecificError
			};

			this.SendData(bytes);
		}

		void SendMUEventInitialized()
		{
			this.LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.Initialized
			};

			this.SendData(bytes);
		}

		void SendMUEventReadyPositioning(MuMotionAxes motionAxis)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.ReadyPositioning,
				(byte)motionAxis
			};

			this.SendData(bytes);
		}

		void SendMUEventTouchdownSensorADC(ushort value)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + value + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.TouchdownSensorADC
			};
			bytes.AddRange(TesterBitConverter.GetBytes(value));

			this.SendData(bytes);
		}

		void SendMUEventTouchdownSensorRange(double touchdownSensorForceMin, double touchdownSensorForceMax)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(min = " + touchdownSensorForceMin.ToString(CultureInfo.InvariantCulture) + " [N], max = " + touchdownSensorForceMax.ToString(CultureInfo.InvariantCulture) + " [N])");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.TouchdownSensorRange
			};
			bytes.AddRange(TesterBitConverter.GetBytes(touchdownSensorForceMin));
			bytes.AddRange(TesterBitConverter.GetBytes(touchdownSensorForceMax));

			this.SendData(bytes);
		}

		/// <summary>
		/// Axis byte followed by the angle as a double; SimulateRotation sends one of these per 100
		/// ms sample.
		/// </summary>
		void SendMUEventPositionRotational(MuMotionAxes motionAxis, double value)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ", " + value.ToString(CultureInfo.InvariantCulture) + " [°])");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.PositionRotational,
				(byte)motionAxis
			};
			bytes.AddRange(TesterBitConverter.GetBytes(value));

			this.SendData(bytes);
		}

		void SendMUEventUserData(uint userdata)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + userdata + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.UserData
			};
			bytes.AddRange(TesterBitConverter.GetBytes(userdata));

			this.SendData(bytes);
		}

		/// <summary>
		/// Axis byte followed by the signed speed as a double; negative values are what
		/// SimulateRotation uses for decreasing angles.
		/// </summary>
		void SendMUEventVelocityRotational(MuMotionAxes motionAxis, double value)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + motionAxis + ", " + value.ToString(CultureInfo.InvariantCulture) + " [°/s])");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.VelocityRotational,
				(byte)motionAxis
			};
			bytes.AddRange(TesterBitConverter.GetBytes(value));

			this.SendData(bytes);
		}

		void SendMUEventWrongCalibrationParams(commandGroupMU cmdGroup)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(cmdGroup = " + cmdGroup + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.WrongCalibrationParams,
				(byte)cmdGroup
			};

			this.SendData(bytes);
		}

		void SendMUEventTestPinState(bool enabled)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(enabled = " + enabled + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.TestPinState,
				(byte)(enabled ? 0x01 : 0x00)
			};

			this.SendData(bytes);
		}

		/// <summary>
		/// Sensor byte followed by the limit in newtons as a double; the tool-protect variant below
		/// has the same layout with its own event id.
		/// </summary>
		void SendMUEventCurrentTouchdownOvertravelLimit(SensorId sensorId, double force)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(sensorId = " + sensorId + ", force = " + force.ToString(CultureInfo.InvariantCulture) + " [N])");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.CurrentTouchdownOvertravelLimit,
				(byte)sensorId
			};
			bytes.AddRange(TesterBitConverter.GetBytes(force));

			this.SendData(bytes);
		}

		void SendMUEventCurrentToolProtectUpperLimit(SensorId sensorId, double force)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(sensorId = " + sensorId + ", force = " + force.ToString(CultureInfo.InvariantCulture) + " [N])");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.CurrentToolProtectUpperLimit,
				(byte)sensorId
			};
			bytes.AddRange(TesterBitConverter.GetBytes(force));

			this.SendData(bytes);
		}

		void SendMUEventRebuildCacheReady(MuChip chip, MuEepromState muEepromState)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + chip + ", " + muEepromState + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.RebuildCacheReady,
				(byte)chip,
				(byte)muEepromState
			};

			this.SendData(bytes);
		}

		void SendMUEventHeadRotationClamped(bool clamped)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(clamped = " + clamped + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.HeadRotationClamped,
				(byte)(clamped ? 0x01 : 0x00)
			};

			this.SendData(bytes);
		}

		void SendMUEventHeadRotationHysteresisCompensation(ushort hysteresisCompensation)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(hysteresisCompensation = " + hysteresisCompensation + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.HeadRotationHysteresisCompensation
			};
			bytes.AddRange(TesterBitConverter.GetBytes(hysteresisCompensation));

			this.SendData(bytes);
		}

		void SendMUEventHeadRotationInitializationRunCompleted(bool successful)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + "successful" + " = " + successful + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.HeadRotationInitializationRunCompleted,
				(byte)(successful ? 0x01 : 0x00)
			};

			this.SendData(bytes);
		}

		/// <summary>
		/// Five ushorts in order dis0 to dis4, the same order SendHeadRotationReferencePositions
		/// uses on input.
		/// </summary>
		void SendMUEventHeadRotationReferencePositions(ushort dis0, ushort dis1, ushort dis2, ushort dis3, ushort dis4)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + dis0 + ", " + dis1 + ", " + dis2 + ", " + dis3 + ", " + dis4 + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.HeadRotationReferencePositions
			};
			bytes.AddRange(TesterBitConverter.GetBytes(dis0));
			bytes.AddRange(TesterBitConverter.GetBytes(dis1));
			bytes.AddRange(TesterBitConverter.GetBytes(dis2));
			bytes.AddRange(TesterBitConverter.GetBytes(dis3));
			bytes.AddRange(TesterBitConverter.GetBytes(dis4));

			this.SendData(bytes);
		}

		void SendMUEventSensorOutput_Analog(SensorOutput_Ana sensorOutput_Ana, double value)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + sensorOutput_Ana + ", " + value.ToString(CultureInfo.InvariantCulture) + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.SensorOutput_Analog,
				(byte)sensorOutput_Ana
			};
			bytes.AddRange(TesterBitConverter.GetBytes(value));

			this.SendData(bytes);
		}

		void SendMUEventSensorOutput_Digital(SensorOutput_Dig sensorOutput_Dig, bool value)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + sensorOutput_Dig + ", " + value + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.SensorOutput_Digital,
				(byte)sensorOutput_Dig
			};
			bytes.AddRange(TesterBitConverter.GetBytes(value));

			this.SendData(bytes);
		}

		/// <summary>
		/// Fourteen flags in fixed order: six head positions, head-rotation clamp, shear-height
		/// clamp, six homing flags. The receiver depends on this order.
		/// </summary>
		void SendMUEventSensorOutput_AllDigital(bool headPositionOpto0, bool headPositionOpto1, bool headPositionOpto2, bool headPositionOpto3, bool headPositionOpto4, bool headPositionOpto5, bool headRotationClampOpto, bool shearheightClampOpto, bool paxisHomingOpto0, bool paxisHomingOpto1, bool paxisHomingOpto2, bool paxisHomingOpto3, bool paxisHomingOpto4, bool paxisHomingOpto5)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}", headPositionOpto0, headPositionOpto1, headPositionOpto2, headPositionOpto3, headPositionOpto4, headPositionOpto5, headRotationClampOpto, shearheightClampOpto, paxisHomingOpto0, paxisHomingOpto1, paxisHomingOpto2, paxisHomingOpto3, paxisHomingOpto4, paxisHomingOpto5) + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.SensorOutput_AllDigital
			};
			bytes.AddRange(TesterBitConverter.GetBytes(headPositionOpto0));
			bytes.AddRange(TesterBitConverter.GetBytes(headPositionOpto1));
			bytes.AddRange(TesterBitConverter.GetBytes(headPositionOpto2));
			bytes.AddRange(TesterBitConverter.GetBytes(headPositionOpto3));
			bytes.AddRange(TesterBitConverter.GetBytes(headPositionOpto4));
			bytes.AddRange(TesterBitConverter.GetBytes(headPositionOpto5));
			bytes.AddRange(TesterBitConverter.GetBytes(headRotationClampOpto));
			bytes.AddRange(TesterBitConverter.GetBytes(shearheightClampOpto));
			bytes.AddRange(TesterBitConverter.GetBytes(paxisHomingOpto0));
			bytes.AddRange(TesterBitConverter.GetBytes(paxisHomingOpto1));

			bytes.AddRange(TesterBitConverter.GetBytes(paxisHomingOpto2));
			bytes.AddRange(TesterBitConverter.GetBytes(paxisHomingOpto3));
			bytes.AddRange(TesterBitConverter.GetBytes(paxisHomingOpto4));
			bytes.AddRange(TesterBitConverter.GetBytes(paxisHomingOpto5));

			this.SendData(bytes);
		}

		void SendMUEventShearHeightClampEncoderCounter(ushort encoderCounter)
		{
			this.LogSend(Utils45.GetNameOfCallingFunction() + "(" + encoderCounter + ")");

			List<byte> bytes = new List<byte>
			{
				100,
				(byte)eventGroupMU.ShearHeightClampEncoderCounter
			};
			bytes.AddRange(TesterBitConverter.GetBytes(encoderCounter));

			this.SendData(bytes);
		}

		/// <summary>
		/// Reports ChangingSensor, waits one second, reports Idle, and only then updates and
		/// reports the new position; a listener therefore sees Idle before the CurrentSensor event.
		/// </summary>
		void SimulateChangeSensor(byte requestedSensorByPosition)
		{
			this.RMUState = RMUState.ChangingSensor;
			this.SendMUEventState(this.RMUState);

			Thread.Sleep(TimeSpan.FromSeconds(1.0));

			this.RMUState = RMUState.Idle;
			this.SendMUEventState(this.RMUState);

			this.PositionCurrentSensor = requestedSensorByPosition;
			this.SendMUEventCurrentSensor((byte)this.PositionCurrentSensor);
		}

		/// <summary>
		/// Maps a chip to its store: the unit-configuration chip to the unit store, any other chip
		/// to the sensor store at its distance from EepromSensor0 (EepromSensor0 maps to slot 0).
		/// </summary>
		private IStore GetEepromSimulator(MuChip chip)
		{
			if (chip == MuChip.EepromAssignedToMuConfiguration)
			{
				return storeMUConfiguration;
			}
			else
			{
				// The null-conditional returns null without indexing when the sensor stores were
				// never created, which sends every caller down its no-store branch.
				return this.storeConfigurationSensors?[(int)(byte)(chip - MuChip.EepromSensor0)];
			}
		}

		/// <summary>
		/// Waits half a second to mimic the clamp motion, then updates ToolClamped before sending
		/// the event, so a query answered after the event already sees the new state.
		/// </summary>
		private void SimulateToolClamping(bool clamp)
		{
			Thread.Sleep(TimeSpan.FromSeconds(0.5));

			this.ToolClamped = clamp;
			this.SendMUEventToolClamped(clamp, this.ShearHeightClampCurrent);
		}

		/////////////////////////////////////////////////////////////////
		// INotifyPropertyChanged
		/////////////////////////////////////////////////////////////////

		public DeviceType DeviceType
		{
			// Each property below raises PropertyChanged with its own name only when the value
			// actually changes, so repeated equal assignments stay silent.
			get { return this._deviceType; }
			set
			{
				if (this._deviceType != value)
				{
					this._deviceType = value;
					this.OnPropertyChanged("DeviceType");
				}
			}
		}

		public double MaxForceLimitTDSensor
		{
			get { return this._maxForceLimitTDSensor; }
			set
			{
				if (this._maxForceLimitTDSensor != value)
				{
					this._maxForceLimitTDSensor = value;
					this.OnPropertyChanged("MaxForceLimitTDSensor");
				}
			}
		}

		public bool ToolClamped
		{
			get { return this._toolClamped; }
			// The setter is private, as for most properties below, so only the command handlers
			// and background tasks in this class change it.
			private set
			{
				if (this._toolClamped != value)
				{
					this._toolClamped = value;
					this.OnPropertyChanged("ToolClamped");
				}
			}
		}

		public double ShearHeightClampCurrent
		{
			get { return this._shearHeightClampCurrent; }
			set
			{
				if (this._shearHeightClampCurrent != value)
				{
					this._shearHeightClampCurrent = value;
					this.OnPropertyChanged("ShearHeightClampCurrent");
				}
			}
		}

		public double TouchdownLimit
		{
			get { return this._touchdownLimit; }
			private set
			{
				if (this._touchdownLimit != value)
				{
					this._touchdownLimit = value;
					this.OnPropertyChanged("TouchdownLimit");
				}
			}
		}

		public double ToolProtectUpperLimit
		{
			get { return this._toolProtectUpperLimit; }
			private set
			{
				if (this._toolProtectUpperLimit != value)
				{
					this._toolProtectUpperLimit = value;
					this.OnPropertyChanged("ToolProtectUpperLimit");
				}
			}
		}

		public bool TDDetectionEnabled
		{
			get { return this._tdDetectionEnabled; }
			private set
			{
				if (this._tdDetectionEnabled != value)
				{
					this._tdDetectionEnabled = value;
					this.OnPropertyChanged("TDDetectionEnabled");
				}
			}
		}

		public bool TPDetectionEnabled
		{
			get { return this._tpDetectionEnabled; }
			private set
			{
				if (this._tpDetectionEnabled != value)
				{
					this._tpDetectionEnabled = value;
					this.OnPropertyChanged("TPDetectionEnabled");
				}
			}
		}

		public uint UserData
		{
			get { return this._userData; }
			private set
			{
				if (this._userData != value)
				{
					this._userData = value;
					this.OnPropertyChanged("UserData");
				}
			}
		}

		public int PositionCurrentSensor
		{
			get { return this._positionCurrentSensor; }
			// Set from a received byte, from SENSOR5 during the calibration run, or from XML; the
			// digital outputs compare it with 0..5.
			private set
			{
				if (this._positionCurrentSensor != value)
				{
					this._positionCurrentSensor = value;
					this.OnPropertyChanged("PositionCurrentSensor");
				}
			}
		}

		public RMUState RMUState
		{
			get { return this._rmustate; }
			private set
			{
				if (this._rmustate != value)
				{
					this._rmustate = value;
					this.OnPropertyChanged("RMUState");
				}
			}
		}

		public double PositionInDegrees
		{
			get { return this._positionInDegrees; }
			// During a move the value is unbounded; after a move the final % leaves it within
			// (-360, 360).
			private set
			{
				if (this._positionInDegrees != value)
				{
					this._positionInDegrees = value;
					this.OnPropertyChanged("PositionInDegrees");
				}
			}
		}

		public double SpeedInDegreesPerSec
		{
			get { return this._speedInDegreesPerSec; }
			private set
			{
				if (this._speedInDegreesPerSec != value)
				{
					this._speedInDegreesPerSec = value;
					this.OnPropertyChanged("SpeedInDegreesPerSec");
				}
			}
		}

		/////////////////////////////////////////////////////////////////
		// IDisposable 
		/////////////////////////////////////////////////////////////////

		//------------------------------------------------------------------------------
		// Dispose 
		//------------------------------------------------------------------------------
		protected virtual void Dispose(bool disposing)
		{
			// Runs its body once; a second call finds _disposed set and does nothing.
			if (!this._disposed)
			{
				if (disposing)
				{
					// Substitutes six empty slots when no sensor stores exist, so the fixed
					// indexes 0 to 5 below stay valid.
					IStore[] sensorStores = this.storeConfigurationSensors ?? new IStore[SimulatedRMU.maxNrOfSensors];
					// Each store is cast with as, so a store that does not implement IDisposable
					// contributes a null entry.
					Utils.SafeDispose(new IDisposable[]
					{
						  this.storeMUConfiguration as IDisposable
						, sensorStores[0] as IDisposable
						, sensorStores[1] as IDisposable
						, sensorStores[2] as IDisposable
						, sensorStores[3] as IDisposable
						, sensorStores[4] as IDisposable
						, sensorStores[5] as IDisposable
					});
				}

				this._disposed = true;
			}
		}

		public void Dispose()
		{
			// Suppresses finalization after the explicit dispose, the usual pairing with the
			// virtual Dispose(bool).
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//------------------------------------------------------------------------------
		// IXmlSerializable 
		//------------------------------------------------------------------------------
		public XmlSchema GetSchema()
		{
			// Returns null, so no schema is supplied for this type.
			return (null);
		}

		// Must be here, because the generic TS looks recursively for all public fields
		public void ReadXml(XmlReader reader)
		{
			// Collects Sensor elements here and only replaces Sensors when at least one was read,
			// so XML without sensors keeps the current array.
			List<SimulatedSensor> sensors = new List<SimulatedSensor>();

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Empty elements are skipped completely, so an empty PositionCurrentSensor
						// leaves the current value untouched.
						if (!reader.IsEmptyElement)
						{
							string elementName = reader.Name;
							switch (elementName)
							{
								// The wrapper element needs no action; its children are handled by
								// the Sensor case as the loop reaches them.
								case "Sensors":
									break;

								case "PositionCurrentSensor":
									// Parsed with the current culture, matching the
									// culture-dependent ToString in WriteXml.
									this.PositionCurrentSensor = int.Parse(reader.ReadString());
									break;

								case "MaxForceLimitTDSensor":
									// Parsed with the invariant culture to match the "R" format
									// written by WriteXml, so the value round-trips exactly.
									this.MaxForceLimitTDSensor = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
									break;

								case "Sensor":
									sensors.Add(LocalXmlUtils.Read<SimulatedSensor>(reader));
									break;

								default:
									// Unknown elements are logged as errors but do not stop
									// reading.
									XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType(), throwException: false, logError: true);
									break;
							}
						}

						break;


					// A Sensor end tag is consumed and reading continues; any other end tag, such
					// as the closing Sensors tag, finishes reading and returns after consuming
					// that tag.
					case XmlNodeType.EndElement:
						if (reader.Name == "Sensor")
						{
							reader.ReadEndElement();
						}
						else
						{
							if ((sensors != null) && (sensors.Count > 0))
							{
								this.Sensors = sensors.ToArray();
							}

							reader.ReadEndElement();
							return;
						}

						break;
				}
			}
		}

		/// <summary>
		/// Writes the current sensor position, the force limit and, when present, each sensor
		/// inside a Sensors wrapper; limits, clamp flags and angle are not written.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			// Uses the current culture, as int.Parse in ReadXml does, so a file written and read
			// under the same culture round-trips.
			writer.WriteElementString("PositionCurrentSensor", this.PositionCurrentSensor.ToString());
			writer.WriteElementString("MaxForceLimitTDSensor", this.MaxForceLimitTDSensor.ToString("R", CultureInfo.InvariantCulture));

			if (this.Sensors != null)
			{
				writer.WriteStartElement("Sensors");
				foreach (SimulatedSensor sensor in this.Sensors)
				{
					// Each sensor is written with its type information, so LocalXmlUtils.Read in
					// ReadXml can rebuild it.
					XmlUtils.XmlWriteWithTypeInfo(writer, "Sensor", sensor);
				}

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Prefix " &gt; Controller." marks frames this simulator sends; LogReceive uses " &lt;
		/// Controller." for commands it received.
		/// </summary>
		private void LogSend(string msg)
		{
			Trace.WriteLine(Utils.Timestamp + " > Controller." + msg);
		}

		private void LogReceive(string msg)
		{
			Trace.WriteLine(Utils.Timestamp + " < Controller." + msg);
		}
	}
}
