/////////////////////////////////////////////////////////////////////////// 
/** @namespace Namespace for MU classes */
namespace WELRORA.CondorSigmaMeasurementUnits
{
	#region Using directives

	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using System.Text;

	using WELRORA.BaseClasses;
	using WELRORA.CondorSigma;
	using WELRORA.MeasurementUnitInterface;
	using WELRORA.SensorAssemblies;
	using WELRORA.SigmaInterfaces;
	using WELRORA.TesterInterface;
	using LightChannel = WELRORA.MeasurementUnitInterface.LightChannel;
	using WELRORA.UtilsManaged;
	using WELRORA.UtilsManaged45;
	using WELRORA.Wpf.MVVM;
	using WELRORA.Wpf.ControlLibrary;
	#endregion


	/**
	   @brief	Represents a MU (Measurement Unit) object.

		It has methods to send different commands to a MU (Measurement Unit). It also has methods to receive 
		different events sent from the MU. 
	 */
	public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl
	{
		/// <summary> Bytes of the commands sent to the MU.
		/// </summary>
		private static class MuCommandMessage
		{
			/// <summary>
			/// Every outgoing frame starts with this header byte, then one of the command bytes
			/// below, then the arguments of that command; each SendCommand method in this class
			/// builds its frame in that order before handing it to SendData.
			/// </summary>
			public const byte HEADER = 100;
			/// <summary>
			/// The command values are not contiguous, and some (133, 154, 157) are above 127; all
			/// of them still fit the single byte that follows the header.
			/// </summary>
			public const byte CMD_CLAMP_TOOL = 4;
			public const byte CMD_INITIALIZE = 2;
			public const byte CMD_SET_USER_DATA = 10;
			public const byte CMD_START_HOMING = 14;
			public const byte CMD_TEST_TOUCHDOWN_FUNCTIONALITY = 15;
			public const byte CMD_RETRIEVE_SENSOR_REGISTER_VALUE = 16;
			public const byte CMD_SET_SENSOR_REGISTER_VALUE = 18;
			public const byte CMD_HALL_TEST_PIN = 19;
			public const byte CMD_SET_WORKAREA = 30;
			public const byte CMD_MOVE_ABS = 32;
			public const byte CMD_MOVE_REL = 33;
			public const byte CMD_CLEAR_ERROR = 34;
			public const byte CMD_START_BOOTLOADER = 35;
			public const byte CMD_OPEN_COMMUNICATION_CHANNEL = 36;
			public const byte CMD_ABORT_ALL_MOTION = 37;
			public const byte CMD_CLEAR_WORKAREA = 38;
			public const byte CMD_GET_TOUCHDOWN_SENS_ADC = 39;
			public const byte CMD_NULL_TOUCHDOWN_SENSOR = 40;
			public const byte CMD_SET_TOUCHDOWN_LIMIT = 41;
			public const byte CMD_PROTECT_TOOL_UP_LIMIT = 42;
			public const byte CMD_SET_TOUCHDOWN_SENSOR_CALIBRATION_PARAMS = 43;
			public const byte CMD_SET_TOUCHDOWN_LIMIT_ENABLED = 44;
			public const byte CMD_PROTECT_TOOL_ENABLED = 47;
			public const byte CMD_GET_TESTPIN = 49;
			public const byte CMD_MOVE_ABS_EXTENDED = 50;
			public const byte CMD_SET_LIGHT = 55;
			public const byte CMD_ENABLE_LIGHT = 56;
			public const byte CMD_SET_TD_TEST_PIN = 57;
			public const byte CMD_SET_HOMING_SENSOR_TYPE = 133;
			public const byte CMD_ENABLE_AXIS = 154;
			public const byte CMD_SET_CLAMP_MAX_CURRENT = 157;
		}


		#region  private delegates

		/// <summary>
		/// Stores the reported analog value in _lastSensorOutputAnalog and then wakes any thread
		/// waiting on waitReadySensorOutputAnalog. The sensorOutput_Ana argument only goes into the
		/// log; every analog output lands in the same field.
		/// </summary>
		private void HandleMUEventSensorOutput_Analog(SensorOutput_Ana sensorOutput_Ana, double value)
		{
			// Logged only under verbose tracing. InvariantCulture keeps a dot as decimal separator
			// and F3 rounds to three decimals, so 1.23456 is logged as 1.235.
			if (tsMuCommunication.TraceVerbose)
				LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F3})", Utils45.GetNameOfCallingFunction(), sensorOutput_Ana, value));
			// Stored before the wait handle is set, so a woken waiter reads the new value and not
			// the previous one.
			this._lastSensorOutputAnalog = value;

			// The handle is null when no request is waiting; the value is then only stored.
			if (waitReadySensorOutputAnalog != null)
				waitReadySensorOutputAnalog.Set();
		}


		/// <summary>
		/// The if-chain uses &lt;= on enum values, so it depends on SensorOutput_Dig keeping that
		/// order. For a P-axis opto the index is its offset from PaxisHomingOpto0: PaxisHomingOpto2
		/// - PaxisHomingOpto0 = 2 selects SensorStateClasses[2]. A value past PaxisHomingOpto5
		/// stores nothing but still signals the waiter.
		/// </summary>
		private void HandleMUEventSensorOutput_Digital(SensorOutput_Dig sensorOutput_Dig, bool value)
		{
			// Skipped unless verbose tracing is on, as in the other event handlers here.
			if (tsMuCommunication.TraceVerbose)
				LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), sensorOutput_Dig, value));

			// The value is stored before the waiter is signalled, in the flag that the port names:
			// head position optos 0..5, the two clamp optos, then P-axis homing optos 0..5.
			if (sensorOutput_Dig <= SensorOutput_Dig.HeadPositionOpto5)
				this.SensorStateClasses[(int)sensorOutput_Dig].HeadPositionOpto = value;
			else if (sensorOutput_Dig == SensorOutput_Dig.HeadRotationClampOpto)
				HeadRotationClampOpto = value;
			else if (sensorOutput_Dig == SensorOutput_Dig.ShearheightClampOpto)
				ShearHeightClampOpto = value;
			else if (sensorOutput_Dig <= SensorOutput_Dig.PaxisHomingOpto5)
				this.SensorStateClasses[sensorOutput_Dig - SensorOutput_Dig.PaxisHomingOpto0].P_AxisHomingOpto = value;

			// Signalled after the flag is written; null means nobody is waiting.
			if (waitReadySensorOutputDigital != null)
				waitReadySensorOutputDigital.Set();
		}


		/// <summary>
		/// Takes all 14 digital outputs in one report, in the same order as the single-output
		/// handler. value0..value5 are the head position optos of positions 0..5, value6 and value7
		/// the head rotation and shear height clamp optos, and value8..value13 the P-axis homing
		/// optos of positions 0..5.
		/// </summary>
		private void HandleMUEventSensorOutput_AllDigital(bool value0, bool value1, bool value2, bool value3, bool value4, bool value5, bool value6, bool value7, bool value8, bool value9, bool value10, bool value11, bool value12, bool value13)
		{
			if (tsMuCommunication.TraceVerbose)
			LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}", value0, value1, value2, value3, value4, value5, value6, value7, value8, value9, value10, value11, value12, value13)));

			// idx walks 0..5, so SensorStateClasses needs at least six entries.
			int idx = 0;
			this.SensorStateClasses[ idx++ ].HeadPositionOpto = value0;
			this.SensorStateClasses[ idx++ ].HeadPositionOpto = value1;
			this.SensorStateClasses[ idx++ ].HeadPositionOpto = value2;
			this.SensorStateClasses[ idx++ ].HeadPositionOpto = value3;
			this.SensorStateClasses[ idx++ ].HeadPositionOpto = value4;
			this.SensorStateClasses[ idx++ ].HeadPositionOpto = value5;
			HeadRotationClampOpto = value6;
			ShearHeightClampOpto  = value7;

			// Reset to 0 because the P-axis homing optos go to the same six entries, only into a
			// different field.
			idx = 0;
			this.SensorStateClasses[ idx++ ].P_AxisHomingOpto = value8;
			this.SensorStateClasses[ idx++ ].P_AxisHomingOpto = value9;
			this.SensorStateClasses[ idx++ ].P_AxisHomingOpto = value10;
			this.SensorStateClasses[ idx++ ].P_AxisHomingOpto = value11;
			this.SensorStateClasses[ idx++ ].P_AxisHomingOpto = value12;
			this.SensorStateClasses[ idx++ ].P_AxisHomingOpto = value13;

			// One signal after all 14 values are written, so a waiter never wakes between the head
			// and the P-axis updates.
			if (waitReadySensorOutputDigital != null)
				waitReadySensorOutputDigital.Set();
		}


		/// <summary>
		/// Stores the 16-bit shear height clamp encoder count (0..65535) in ClampEncoderCounter and
		/// then wakes any waiter on waitReadyGetShearHeightClampEncoderCounter.
		/// </summary>
		private void HandleMUEventShearHeightClampEncoderCounter(UInt16 encoderCounter)
		{
			if (tsMuCommunication.TraceVerbose)
				LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), encoderCounter));

			this.ClampEncoderCounter = encoderCounter;

			if (waitReadyGetShearHeightClampEncoderCounter != null)
				waitReadyGetShearHeightClampEncoderCounter.Set();
		}


		#endregion
	
	

		#region Send command functions




		#region MU Initialization
		/// <summary>
		/// Intialize for sigma firmware version 4.0 (unreleased) / 5.0
		/// </summary>
		internal void SendCommandMUInitialize()
		{
			// Logged on every call, unlike the register and ADC requests below.
			LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> list = new List<byte>();

			// The whole initialize frame is these two bytes: 100, 2.
			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_INITIALIZE);

			// SendData receives the complete frame as one list; every command method here sends
			// once, at the end, after all checks.
			this.SendData(list);
		}
		#endregion


		#region MU Proper Functions

		
		/// <summary> Retrieve the special register value for a certain sensor at a certain position.
		/// </summary>
		///
		/// <param name="sensorId"> The position of the sensor that will be read from.
		/// </param>
		/// 
		/// <param name="reg"> The special register that will be read from.
		/// </param>
		private void SendCommandMURetrieveSensorSpecialRegisterValue(SensorId sensorId, FrontEndRegister reg)
		{
			// The request is logged when verbose tracing is on or when
			// RegisterTooOftenReadOrWrittenToLog returns false for reg.
			if (tsMuCommunication.TraceVerbose || !RegisterTooOftenReadOrWrittenToLog(reg))
				LogSend(string.Format("{0}({1}, reg = {2})", Utils45.GetNameOfCallingFunction(), sensorId, reg));

			// The null-conditional covers both an empty assembly slot and an assembly without a
			// sensor. Either way NoSensorOnThisPosition is thrown and no frame is sent.
			if (this.SensorAssemblies[(int)sensorId]?.Sensor == null)
			{
				throw new NoSensorOnThisPosition(string.Format("No sensor in position {0} of [0..5]", (int)sensorId));
			}

			List<byte> list = new List<byte>();

			// Frame layout: header, command 16, position byte, register byte. Position 2 and
			// register 5 give 100, 16, 2, 5.
			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_RETRIEVE_SENSOR_REGISTER_VALUE);
			// Both enums are cast to a byte, so values above 255 would be cut to their low byte.
			list.Add((byte)sensorId);
			list.Add((byte)reg);

			this.SendData(list);
		}


		/// <summary> Set the value of a special register of the sensor at a certain position.
		/// </summary>
		///
		/// <param name="sensorId"> The position of the sensor whose register is written.
		/// </param>
		/// 
		/// <param name="reg"> The special register that will be written.
		/// </param>
		/// 
		/// <param name="value"> The value to write.
		/// </param>

		private void SendCommandMUSetSensorSpecialRegisterValue(SensorId sensorId, FrontEndRegister reg, UInt16 value)
		{
			// Same logging rule as the register read. Unlike the read, no sensor presence check is
			// made before writing.
			if (tsMuCommunication.TraceVerbose || !RegisterTooOftenReadOrWrittenToLog(reg))
				LogSend(string.Format("{0}({1}, reg = {2}, value = {3:X4} (= {3}))", Utils45.GetNameOfCallingFunction(), sensorId, reg, value));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_SENSOR_REGISTER_VALUE);
			list.Add((byte)sensorId);
			list.Add((byte)reg);
			// The 16-bit value follows the position and register bytes, in the byte order
			// TesterBitConverter.GetBytes produces.
			list.AddRange(TesterBitConverter.GetBytes(value));
			this.SendData(list);
		}


		/// <summary> Enable/Disable the front end sensor test pin for all sensors.
		/// </summary>

		private void SendCommandMUEnableFrontEndTestPin(bool enable)
		{
			LogSend(string.Format("{0}(enable = {1})", Utils45.GetNameOfCallingFunction(), enable));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_HALL_TEST_PIN);
			// On/off arguments go out as one byte, 1 for true and 0 for false; every boolean
			// command in this class uses this encoding.
			list.Add(enable ? (byte)1 : (byte)0);
			this.SendData(list);
		}


		/// <summary>
		/// Starts homing of one axis; the axis enum is the only argument and is sent as a single
		/// byte.
		/// </summary>
		private void SendCommandMUStartHoming(MuMotionAxes motionAxis)
		{
			LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_START_HOMING);
			list.Add((byte)motionAxis);
			this.SendData(list);
		}


		/// <summary>
		/// Sets the work area of an axis; the log labels the limits in degrees. Min then max are
		/// sent as two doubles, passed through unchanged.
		/// </summary>
		private void SendCommandMUSetWorkArea(MuMotionAxes motionAxis, double workAreaMin, double workAreaMax)
		{
			// No culture is given here, so decimal separators in this log line follow the
			// machine's current culture.
			LogSend(string.Format("{0}(motionAxis = {1}, workAreaMin = {2} [°], workAreaMax = {3} [°])", 
								Utils45.GetNameOfCallingFunction(), 
								motionAxis,
								workAreaMin, 
								workAreaMax));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_WORKAREA);
			list.Add((byte)motionAxis);
			list.AddRange(TesterBitConverter.GetBytes(workAreaMin));
			list.AddRange(TesterBitConverter.GetBytes(workAreaMax));
			this.SendData(list);
		}


		/// <summary>
		/// Sends an absolute move with a speed. It refuses to run while MustBeHomed is set and
		/// limits the speed to AxisP.MaxSpeed before building the frame.
		/// </summary>
		private void SendCommandMUMoveAbsPositionRotational(MuMotionAxes motionAxis, double positionInDegrees, double speedInDegreesPerSec)
		{
			LogSend(string.Format(CultureInfo.InvariantCulture,
						      "{0}({1}, {2,6:F1} [°], {3,7:F1} [°/s])",
						      new object[] {
							      Utils45.GetNameOfCallingFunction(),
							      motionAxis,
							      positionInDegrees,
							      speedInDegreesPerSec
						      }));

			// Checked before anything is sent, so nothing goes out when it throws. MustBeHomed is
			// a single member, not looked up per motionAxis.
			if (this.MustBeHomed)
				throw new MustBeHomedException("The P-axis should be homed before rotating to an absolute position");

			// Limits the magnitude but keeps the sign. With AxisP.MaxSpeed = 90 and a request of
			// -120 °/s, the result is -1 * 90 = -90. Math.Abs on MaxSpeed makes a negative setting
			// still act as a positive limit, and a speed of 0 passes unchanged.
			if (Math.Abs(speedInDegreesPerSec) > Math.Abs(this.AxisP.MaxSpeed))
			{
				speedInDegreesPerSec = Math.Sign(speedInDegreesPerSec) * Math.Abs(this.AxisP.MaxSpeed);
				Trace.WriteLineIf(tsMuPositioningCommands.TraceVerbose, string.Format(CultureInfo.InvariantCulture, "Limited rotational speed to {0:F1} [°/s]", speedInDegreesPerSec));
			}

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_MOVE_ABS);
			list.Add((byte)motionAxis);
			list.AddRange(TesterBitConverter.GetBytes(positionInDegrees));
			list.AddRange(TesterBitConverter.GetBytes(speedInDegreesPerSec));
			this.SendData(list);
		}


		/// <summary>
		/// Like the plain absolute move, but adds a rotational direction byte. Firmware older than
		/// minimumVersionMoveAbsPositionExtended gets the plain CMD_MOVE_ABS frame instead, and the
		/// direction is dropped.
		/// </summary>
		private void SendCommandMUMoveAbsPositionRotationalExtended(MuMotionAxes motionAxis, double positionInDegrees, double speedInDegreesPerSec, RotationalDirection rotationalDirection)
		{
			LogSend(string.Format(CultureInfo.InvariantCulture,
						      "{0}({1}, {2,7:F2} [°], {3,7:F1} [°/s], {4})",
						      new object[] {
							      Utils45.GetNameOfCallingFunction(),
							      motionAxis,
							      positionInDegrees,
							      speedInDegreesPerSec,
							      rotationalDirection
						      }));

			// The fallback returns at once, so the homing check and speed limit below run only on
			// newer firmware. The plain method applies the same homing check and speed limit
			// itself.
			if (this.VersionFirmware < this.minimumVersionMoveAbsPositionExtended)
			{
				Trace.WriteLine(string.Format("This command requires version {0}, falling back to obsoleted method", this.minimumVersionMoveAbsPositionExtended));
				this.SendCommandMUMoveAbsPositionRotational(motionAxis, positionInDegrees, speedInDegreesPerSec);
				return;
			}

			if (this.MustBeHomed)
				throw new MustBeHomedException("The P-axis should be homed before rotating to an absolute position");

			if (Math.Abs(speedInDegreesPerSec) > Math.Abs(this.AxisP.MaxSpeed))
			{
				speedInDegreesPerSec = Math.Sign(speedInDegreesPerSec) * Math.Abs(this.AxisP.MaxSpeed);
				Trace.WriteLineIf(tsMuPositioningCommands.TraceVerbose, string.Format(CultureInfo.InvariantCulture, "Limited rotational speed to {0:F1} [°/s]", speedInDegreesPerSec));
			}

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_MOVE_ABS_EXTENDED);
			list.Add((byte)motionAxis);
			list.AddRange(TesterBitConverter.GetBytes(positionInDegrees));
			list.AddRange(TesterBitConverter.GetBytes(speedInDegreesPerSec));
			// The direction is the last byte, after position and speed. Apart from the command
			// byte, this is the only difference from the CMD_MOVE_ABS frame.
			list.Add((byte)rotationalDirection);
			this.SendData(list);
		}


		/// <summary>
		/// Enables or disables one axis. On firmware older than minimumVersionEnableAxis it only
		/// writes a trace line and returns, so callers get no exception and nothing is sent.
		/// </summary>
		internal void SendCommandMUEnableAxis(MuMotionAxes motionAxis, bool enable)
		{
			LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2})",
						    Utils45.GetNameOfCallingFunction(),
						    motionAxis,
						    enable));

			if (this.VersionFirmware < this.minimumVersionEnableAxis)
			{
				Trace.WriteLine(string.Format("Ignored (requires version {0}", this.minimumVersionEnableAxis));
				return;
			}

			var list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_ENABLE_AXIS);
			list.Add((byte)motionAxis);
			list.Add(enable ? (byte)1 : (byte)0);
			this.SendData(list);
		}


		/// <summary>
		/// A relative move has no homing check and no speed limit here; position and speed are sent
		/// exactly as given.
		/// </summary>
		private void SendCommandMUMoveRelPositionRotational(MuMotionAxes motionAxis, double positionInDegrees, double speedInDegreesPerSec)
		{
			LogSend(string.Format(CultureInfo.InvariantCulture,
						      "{0}({1}, {2,6:F1} [°], {3,5:F1} [°/s])",
						      new object[] {
							      Utils45.GetNameOfCallingFunction(),
							      motionAxis,
							      positionInDegrees,
							      speedInDegreesPerSec
						      }));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_MOVE_REL);
			list.Add((byte)motionAxis);
			list.AddRange(TesterBitConverter.GetBytes(positionInDegrees));
			list.AddRange(TesterBitConverter.GetBytes(speedInDegreesPerSec));
			this.SendData(list);
		}


		/// <summary>
		/// Sends the homing sensor type for the sensor at sensorId, with position and type as one
		/// byte each.
		/// </summary>
		private void SetHomingSensorType(SensorId sensorId, HomingSensorType homingSensorType)
		{
			LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), sensorId, homingSensorType));

			var list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_HOMING_SENSOR_TYPE);
			list.Add((byte)sensorId);
			list.Add((byte)homingSensorType);
			this.SendData(list);
		}


		/// <summary>
		/// Clears an error in the MU
		/// </summary>
		/// <param name="errorEnum">Will be mapped to an enumerator in the firmware</param>
		internal void SendCommandMUClearError(MUerrorEnums errorEnum)
		{
			LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), errorEnum));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_CLEAR_ERROR);
			// The error enum is widened to uint before conversion, so the frame carries the full
			// value rather than a single byte.
			list.AddRange(TesterBitConverter.GetBytes((uint)errorEnum));
			this.SendData(list);
		}


		/// <summary>
		/// Starts the bootloader of the MU
		/// </summary>
		private void SendCommandMUStartBootloader()
		{
			// No arguments; the frame is just 100, 35.
			LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_START_BOOTLOADER);
			this.SendData(list);
		}


		/// <summary>
		/// Opens (1) or closes (0) the communication channel on the MU side.
		/// </summary>
		private void SendCommandMUOpenCommunicationChannel(bool open)
		{
			LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), open));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_OPEN_COMMUNICATION_CHANNEL);
			list.Add(open ? (byte)1 : (byte)0);
			this.SendData(list);
		}


		/// <summary>
		/// Carries no axis byte, unlike the per-axis motion commands.
		/// </summary>
		internal void SendCommandMUAbortAllMotion()
		{
			LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_ABORT_ALL_MOTION);
			this.SendData(list);
		}


		/// <summary>
		/// Sends CMD_CLEAR_WORKAREA for a single axis, which is the only argument.
		/// </summary>
		private void SendCommandMUClearWorkArea(MuMotionAxes motionAxis)
		{
			LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_CLEAR_WORKAREA);
			list.Add((byte)motionAxis);
			this.SendData(list);
		}


		/// <summary> Command in order to be able to check if the touchdown sensor function is work properly.
		/// </summary>
		private void SendCommandMURetrieveTouchdownSensorADC()
		{
			// Logged only under verbose tracing, unlike most commands in this class.
			if (tsMuCommunication.TraceVerbose)
				LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_GET_TOUCHDOWN_SENS_ADC);
			this.SendData(list);
		}


		/// <summary>
		/// The user data goes out as an unsigned 32-bit value through TesterBitConverter.
		/// </summary>
		internal void SendCommandMUSetUserData(UInt32 userdata)
		{
			LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), userdata));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_USER_DATA);
			list.AddRange(TesterBitConverter.GetBytes(userdata));
			this.SendData(list);
		}


		/// <summary>
		/// No arguments; only the header and the command byte are sent.
		/// </summary>
		internal void SendCommandMUTestTouchdownFunctionality()
		{
			LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_TEST_TOUCHDOWN_FUNCTIONALITY);
			this.SendData(list);
		}


		/// <summary>
		/// true clamps the tool and false releases it, sent as 1 or 0.
		/// </summary>
		private void SendCommandMUClampTool(bool clamp)
		{
			LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), clamp));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_CLAMP_TOOL);
			list.Add(clamp ? (byte)1 : (byte)0);
			this.SendData(list);
		}


		/// <summary> Null the touchdown sensor. Mush be done before each measurement in order to get quick and correct
		///           measurements.
		/// </summary>
		internal void SendCommandMUNullTouchdownSensor()
		{
			// A two-byte frame with no argument.
			LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_NULL_TOUCHDOWN_SENSOR);
			this.SendData(list);
		}


		/// <summary> Set the landing force for detecting the touchdown.
		/// </summary>
		internal void SendCommandMUSetTouchdownDetectionLimit(double landingForce)
		{
			// The log shows the force in newtons and in gram-force by dividing by
			// SiUnitsBase.NewtonPerGramForce. At about 0.00981 N per gf, 0.0981 N is logged as
			// 10.00 gf.
			LogSend(string.Format(CultureInfo.InvariantCulture,
						      "{0}(landingForce = {1:F4} [N] (= {2:F2} [gf]))",
						      Utils45.GetNameOfCallingFunction(),
						      landingForce,
						      landingForce / SiUnitsBase.NewtonPerGramForce));

			// touchdownLimitSollWert is set before sending, so it holds the last requested limit
			// whether or not the unit applies it.
			this.touchdownLimitSollWert = landingForce;

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_TOUCHDOWN_LIMIT);
			list.AddRange(TesterBitConverter.GetBytes(landingForce));
			this.SendData(list);
		}


		/// <summary> Set the force limit for detecting tool protect.
		/// </summary>
		internal void SendCommandMUSetToolProtectUpperLimit(double forceLimit)
		{
			LogSend(string.Format(CultureInfo.InvariantCulture,
						      "{0}({1:F4} [N] (= {2:F2} [gf]))",
						      Utils45.GetNameOfCallingFunction(),
						      forceLimit,
						      forceLimit / SiUnitsBase.NewtonPerGramForce));

			// As with the touchdown limit, toolProtectUpperLimitSollWert keeps the last requested
			// value and is written before the frame goes out.
			this.toolProtectUpperLimitSollWert = forceLimit;

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_PROTECT_TOOL_UP_LIMIT);
			list.AddRange(TesterBitConverter.GetBytes(forceLimit));
			this.SendData(list);
		}


		/// <summary>
		/// Sends four doubles in the order f3, f2, f1, f0. The log prints them through
		/// Utils.PolynomeToString in the same order.
		/// </summary>
		private void SendCommandMUSetTouchdownSensorCalibrationParams(double f3, double f2, double f1, double f0)
		{
			LogSend(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), Utils.PolynomeToString(new double[] { f3, f2, f1, f0 })));

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_TOUCHDOWN_SENSOR_CALIBRATION_PARAMS);
			list.AddRange(TesterBitConverter.GetBytes(f3));
			list.AddRange(TesterBitConverter.GetBytes(f2));
			list.AddRange(TesterBitConverter.GetBytes(f1));
			list.AddRange(TesterBitConverter.GetBytes(f0));
			this.SendData(list);
		}


		/// <summary> Enable or disable the touchdown detection.
		/// </summary>
		internal void SendCommandMUEnableTouchdownDetection(bool enable)
		{
			LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enable));

			// TDDetectionEnabled records the request and is written before sending; no reply is
			// awaited here.
			this.TDDetectionEnabled = enable;

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_TOUCHDOWN_LIMIT_ENABLED);
			list.Add(enable ? (byte)1 : (byte)0);
			this.SendData(list);
		}


		/// <summary>
		/// Enable or disable the tool protect detection.
		/// </summary>
		internal void SendCommandMUEnableToolProtect(bool enable)
		{
			LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enable));

			// TPDetectionEnabled records the request in the same way, before the frame is sent.
			this.TPDetectionEnabled = enable;

			var list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_PROTECT_TOOL_ENABLED);
			list.Add(enable ? (byte)1 : (byte)0);
			this.SendData(list);
		}


		/// <summary>
		/// Clips the I2t current to maxMaxI2tClampCurrent and then checks the firmware version.
		/// Only the upper bound is enforced, so a negative value passes unchanged. With a limit of
		/// 2.000 A, a request of 3.500 A is sent as 2.000 A.
		/// </summary>
		internal void SendCommandMUSetI2tShearHeightClampMotorCurrentLimit(double maxI2tCurrent)
		{
			LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1:F3} [A])",
						    Utils45.GetNameOfCallingFunction(),
						    maxI2tCurrent));

			// The clip runs before the version check, so its trace line can appear even when no
			// frame is sent.
			if (maxI2tCurrent > maxMaxI2tClampCurrent)
			{
				Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
							      "  ..clipping maxI2tCurrent from {0:F3} [A] to {1:F3} [A]",
							      maxI2tCurrent, 
							      maxMaxI2tClampCurrent));
				maxI2tCurrent = maxMaxI2tClampCurrent;
			}

			// false is passed as the second argument; when the check returns false the method
			// leaves without sending anything.
			if (!this.CheckSoftwareVersion(this.minimumVersionSetTouchdownAvgShearHeightClampCurrent, false, Utils45.GetNameOfCallingFunction()))
				return;

			var list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_CLAMP_MAX_CURRENT);
			list.AddRange(TesterBitConverter.GetBytes(maxI2tCurrent));
			this.SendData(list);
		}


		/// <summary>
		/// Gets the front touch pin state of the sensors. This is done with the Front end sensor test pin.
		/// </summary>
		private void SendCommandMUGetTestPin()
		{
			// The method is void; it only sends the request, and the pin state is not returned
			// here.
			LogSend(Utils45.GetNameOfCallingFunction());

			List<byte> list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_GET_TESTPIN);
			this.SendData(list);
		}


		/// <summary>
		/// Set light intensity (0.0..1.0).
		/// </summary>
		internal void SendCommandMUSetLight(Double brightness)
		{
			LogSend(String.Format(CultureInfo.InvariantCulture, "{0}({1:F2})", Utils45.GetNameOfCallingFunction(), brightness));

			// Calls CheckSoftwareVersionAndBuildTime with 5, 1 and minimumBuildTimeLightChannels;
			// when it returns false nothing is sent.
			if (!this.CheckSoftwareVersionAndBuildTime(5, 1, this.minimumBuildTimeLightChannels))
				return;

			// Clamped to 0.0..1.0 after the version check, so 1.4 becomes 1.0 and -0.2 becomes 0.
			// NaN fails both comparisons and is sent unchanged.
			if (brightness > 1.0)
				brightness = 1.0;
			if (brightness < 0)
				brightness = 0;

			var list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_LIGHT);
			list.AddRange(TesterBitConverter.GetBytes(brightness));
			this.SendData(list);
		}


		/// <summary>
		/// Records the state for Light_0 or Light_1 and then sends it; any other channel is sent
		/// without being recorded. The flags are written even when the version check in
		/// SendCommandMUEnableLight stops the frame.
		/// </summary>
		internal void EnableLight(LightChannel lightChannel, bool enable)
		{
			switch (lightChannel)
			{
				case LightChannel.Light_0:
					this.LightChannel0Enabled = enable;
					break;
				case LightChannel.Light_1:
					this.LightChannel1Enabled = enable;
					break;
				default:
					break;
			}

			this.SendCommandMUEnableLight(lightChannel, enable);
		}


		private void SendCommandMUEnableLight(LightChannel lightChannel, bool enable)
		{
			LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), lightChannel, enable));

			if (!this.CheckSoftwareVersionAndBuildTime(5, 1, this.minimumBuildTimeLightChannels))
				return;

			var list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_ENABLE_LIGHT);
			// The channel enum is sent as one byte, followed by the on/off byte.
			list.Add((byte)lightChannel);
			list.Add(enable ? (byte)1 : (byte)0);
			this.SendData(list);
		}


		internal void SendCommandMUSetTouchdownFunctionalityTestPinValue(bool set)
		{
			LogSend(string.Format("{0}({1}: {2})", Utils45.GetNameOfCallingFunction(), nameof(set), set));

			// The return value is not used. The frame below is built and sent whatever
			// CheckSoftwareVersion returns, and true is passed as its second argument.
			this.CheckSoftwareVersion(this.minimumVersionSetTouchdownTestPin, true, Utils45.GetNameOfCallingFunction());

			var list = new List<byte>();

			list.Add(MuCommandMessage.HEADER);
			list.Add(MuCommandMessage.CMD_SET_TD_TEST_PIN);
			list.Add(set? (byte)1 : (byte)0);
			this.SendData(list);
		}

		/// <summary>
		/// Sends a new max velocity for the sensor position last reported to upper layers and
		/// returns that sensor's MaxSpeed from before the call. It returns -1 when that sensor does
		/// not implement IHasPAxis.
		/// </summary>
		public double SendCommandMUSetCurrentMaxVelocityInDegreesPerSecond(double maxVelocityInDegreesPerSecond)
		{
			// The pattern match is also false for a null sensor, so an empty position returns -1
			// as well.
			if (!(this.SensorAssemblies[this._lastSensorPositionIndexReportedToUpperLayers].Sensor is IHasPAxis sensor))
				return -1;

			// Read before the set command, so the returned value is the one in effect before this
			// call.
			var lastMaxSpeed = sensor.MaxSpeed;

			// The same stored index picks the sensor above and, cast to SensorId, the target of
			// the command.
			this.SendCommandMUSetMaxVelocityInDegreesPerSecond((SensorId)this._lastSensorPositionIndexReportedToUpperLayers, maxVelocityInDegreesPerSecond);
			return lastMaxSpeed;
		}
		#endregion
		#endregion
	}
}
