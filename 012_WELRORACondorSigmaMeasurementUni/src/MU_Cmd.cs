#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using ErrorEventArgs = WELRORA.CondorSigma.ErrorEventArgs;

#endregion

namespace WELRORA.CondorSigmaMeasurementUnits
{
    //------------------------------------------------------------------
	/// <summary>
	/// Control-class for all MU-Commands
	/// </summary>
	///
	/// <remarks>
	/// For further information, refer to 
    ///     MW000419_Kommando_Tabelle_MU_Varianten_VG655
	///     1.9
    ///     2018-01-08
    ///     Firmware Version 4.0 for Rev.Komp. 2 and External Axis
    /// </remarks>
	public sealed partial class MU
	{
        #region Events

        private void HandleMUEventSensorOutput_Analog(SensorOutput_Ana sensorOutput_Ana, double value)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F3})", Utils45.GetNameOfCallingFunction(), sensorOutput_Ana, value));
            }
            // The value is stored before the wait handle is set, so the waiting reader never wakes
            // to a stale value.
            _lastSensorOutputAnalog = value;
            waitReadySensorOutputAnalog?.Set();
        }

        private void HandleMUEventSensorOutput_Digital(SensorOutput_Dig sensorOutput_Dig, bool value)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), sensorOutput_Dig, value));
            }
            // Only the arrival of the reply is signalled here. The single digital value is logged
            // but not stored.
            waitReadySensorOutputDigital?.Set();
        }

        /// <summary>
        /// Argument order follows the firmware report. The first six values are the head-position
        /// optos for sensor slots 0..5, then the rotation-clamp opto, then the shear-height-clamp
        /// opto, then the six P-axis homing optos for slots 0..5. SensorStateClasses must therefore
        /// hold at least six entries.
        /// </summary>
        private void HandleMUEventSensorOutput_AllDigital(bool value0, bool value1, bool value2, bool value3, bool value4, bool value5,
            bool value6, bool value7, bool value8, bool value9, bool value10, bool value11, bool value12, bool value13)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}",
                    value0, value1, value2, value3, value4, value5, value6, value7, value8, value9, value10, value11, value12, value13)));
            }
            var i = 0;
            this.SensorStateClasses[i++].HeadPositionOpto = value0;
            this.SensorStateClasses[i++].HeadPositionOpto = value1;
            this.SensorStateClasses[i++].HeadPositionOpto = value2;
            this.SensorStateClasses[i++].HeadPositionOpto = value3;
            this.SensorStateClasses[i++].HeadPositionOpto = value4;
            this.SensorStateClasses[i++].HeadPositionOpto = value5;

            this.HeadRotationClampOpto = value6;
            this.ShearHeightClampOpto = value7;

            // The index is reset so the homing optos map onto the same six slots as the
            // head-position optos.
            i = 0;
            this.SensorStateClasses[i++].P_AxisHomingOpto = value8;
            this.SensorStateClasses[i++].P_AxisHomingOpto = value9;
            this.SensorStateClasses[i++].P_AxisHomingOpto = value10;
            this.SensorStateClasses[i++].P_AxisHomingOpto = value11;
            this.SensorStateClasses[i++].P_AxisHomingOpto = value12;
            this.SensorStateClasses[i++].P_AxisHomingOpto = value13;
            // The waiter is signalled only after all fourteen values are stored, so a thread woken
            // by it sees a complete snapshot.
            waitReadySensorOutputDigital?.Set();
        }

        private void HandleMUEventShearHeightClampEncoderCounter(ushort encoderCounter)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), encoderCounter));
            }
            this.ClampEncoderCounter = encoderCounter;
            waitReadyGetShearHeightClampEncoderCounter?.Set();
        }

        /// <summary>
        /// This report is always logged, unlike the sensor reports, which are logged only in
        /// verbose tracing.
        /// </summary>
        private void HandleMUEventHeadRotationReferencePositions(ushort dis0, ushort dis1, ushort dis2, ushort dis3, ushort dis4)
        {
            LogReceive(string.Format("{0}({1}, {2}, {3}, {4}, {5})", Utils45.GetNameOfCallingFunction(), dis0, dis1, dis2, dis3, dis4));

            // ReferenceSegments is changed on the UI thread through QueueInvoke, because it is
            // probably bound to WPF views. The five distances are captured by the lambda, so the
            // event thread does not wait for the update.
            WpfControlExtensions.QueueInvoke(
                () =>
                {
                    try
                    {
                        // The collection is cleared first so it always holds exactly the five
                        // segments from the latest report, in order dis0..dis4.
                        this.ReferenceSegments.Clear();
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis0));
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis1));
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis2));
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis3));
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis4));
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
            );
        }

        #endregion

        #region Command 0x02/2: Initialize MU

        internal void SendCommandMUInitialize()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            var msg = new List<byte> { 0x64, 0x02 };
            SendData(msg);
        }
        #endregion

        #region Command 0x10/16: Retrieve sensor special register value

        private void SendCommandMURetrieveSensorSpecialRegisterValue(SensorId sensorId, FrontEndRegister reg)
        {
            // Registers that are read or written very often are logged only when verbose tracing
            // is on, which keeps the log readable.
            if (tsMuCommunication.TraceVerbose || !RegisterTooOftenReadOrWrittenToLog(reg))
            {
                LogSend(string.Format("{0}({1}, reg = {2})", Utils45.GetNameOfCallingFunction(), sensorId, reg));
            }

            // Reading a register of an empty sensor slot is refused before anything is sent, so
            // the firmware never gets a request for a position without a sensor. The set command
            // below does not make this check.
            if (SensorAssemblies[(int)sensorId]?.Sensor == null)
            {
                throw new NoSensorOnThisPosition(string.Format("No sensor in position {0} of [0..5]", (int)sensorId));
            }

            var msg = new List<byte>
            {
                0x64,
                0x10,
                (byte)sensorId,
                (byte)reg,
            };
            SendData(msg);
        }

        #endregion

        #region Command 0x12/18: Set sensor special register value

        private void SendCommandMUSetSensorSpecialRegisterValue(SensorId sensorId, FrontEndRegister reg, ushort value)
        {
            if (tsMuCommunication.TraceVerbose || !RegisterTooOftenReadOrWrittenToLog(reg))
            {
                LogSend(string.Format("{0}({1}, reg = {2}, value = {3:X4} (= {3}))", Utils45.GetNameOfCallingFunction(), sensorId, reg, value));
            }
            var msg = new List<byte>
            {
                0x64,
                0x12,
                (byte)sensorId,
                (byte)reg,
            };
            // The 16-bit value follows the sensor id and register bytes, using the tester's own
            // byte order from TesterBitConverter.
            msg.AddRange(TesterBitConverter.GetBytes(value));
            SendData(msg);
        }
        #endregion

        #region Command 0x13/19: Enable Test-Pin

        private void SendCommandMUEnableFrontEndTestPin(bool enable)
        {
            LogSend(string.Format("{0}(enable = {1})", Utils45.GetNameOfCallingFunction(), enable));

            var msg = new List<byte>
            {
                0x64,
                0x13,
                (byte)(enable ? 1 : 0)
            };
            SendData(msg);
        }
        #endregion

        #region Command 0x0E/14: Start Homing

        private void SendCommandMUStartHoming(MuMotionAxes motionAxis)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));

            var msg = new List<byte>
            {
                0x64,
                0x0E,
                (byte)motionAxis
            };
            SendData(msg);
        }
        #endregion

        #region Command 0x1E/30: Set Work Area

        private void SendCommandMUSetWorkArea(MuMotionAxes motionAxis, double workAreaMin, double workAreaMax)
        {
            LogSend(string.Format("{0}(motionAxis = {1}, workAreaMin = {2} [°], workAreaMax = {3} [°])", Utils45.GetNameOfCallingFunction(), motionAxis, workAreaMin, workAreaMax));

            var msg = new List<byte>
            {
                0x64,
                0x1E,
                (byte)motionAxis
            };
            msg.AddRange(TesterBitConverter.GetBytes(workAreaMin));
            msg.AddRange(TesterBitConverter.GetBytes(workAreaMax));
            SendData(msg);
        }
        #endregion

        #region Command 0x20/32: Move P-Axis absolute

        /// <param name="positionInDegrees"> [°], 0..360</param>
        /// <param name="speedInDegreesPerSec"> [°/s], -maxSpeed..0..maxSpeed</param>
        private void SendCommandMUMoveAbsPositionRotational(MuMotionAxes motionAxis, double positionInDegrees, double speedInDegreesPerSec)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2,6:F1} [°], {3,7:F1} [°/s])", 
                Utils45.GetNameOfCallingFunction(), motionAxis, positionInDegrees, speedInDegreesPerSec));
            // An absolute target only means something once the axis is referenced, so the command
            // is refused with an exception and nothing is sent.
            if (this.MustBeHomed)
            {
                throw new MustBeHomedException("The P-axis should be homed before rotating to an absolute position");
            }

            // Math.Abs is taken of MaxSpeed as well, so the limit still holds if MaxSpeed is ever
            // stored as a negative number.
            if (Math.Abs(speedInDegreesPerSec) > Math.Abs(AxisP.MaxSpeed))
            {
                // The sign of the requested speed is kept and only its size is clamped. Example:
                // with AxisP.MaxSpeed = 90, a request of -120 °/s becomes -90 °/s. A speed of 0
                // stays 0, because Math.Sign(0) is 0.
                speedInDegreesPerSec = Math.Sign(speedInDegreesPerSec) * Math.Abs(AxisP.MaxSpeed);
                Trace.WriteLineIf(tsMuPositioningCommands.TraceVerbose, 
                    string.Format(CultureInfo.InvariantCulture, "Limited rotational speed to {0:F1} [°/s]", speedInDegreesPerSec));
            }

            var msg = new List<byte>
            {
                0x64,
                0x20,
                (byte)motionAxis
            };
            msg.AddRange(TesterBitConverter.GetBytes(positionInDegrees));
            msg.AddRange(TesterBitConverter.GetBytes(speedInDegreesPerSec));
            this.SendData(msg);
        }

        /// <summary>
        /// Extended absolute move: same position and speed as the plain absolute move plus a
        /// direction byte, sent as opcode 0x32 under the same 0x64 prefix. On firmware older than
        /// minimumVersionMoveAbsPositionExtended it falls back to the plain move, and the direction
        /// is then dropped.
        /// </summary>
        private void SendCommandMUMoveAbsPositionRotationalExtended(MuMotionAxes motionAxis, double positionInDegrees, double speedInDegreesPerSec, RotationalDirection rotationalDirection)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2,7:F2} [°], {3,7:F1} [°/s], {4})",
                Utils45.GetNameOfCallingFunction(), motionAxis, positionInDegrees, speedInDegreesPerSec, rotationalDirection));

            // The version check comes before the homing check so that the fallback path does its
            // own homing check and speed limit, and neither is run twice.
            if (this.VersionFirmware < this.minimumVersionMoveAbsPositionExtended)
            {
                Trace.WriteLine(string.Format("This command requires version {0}, falling back to obsoleted method", this.minimumVersionMoveAbsPositionExtended));
                this.SendCommandMUMoveAbsPositionRotational(motionAxis, positionInDegrees, speedInDegreesPerSec);
                return;
            }

            if (this.MustBeHomed)
            {
                throw new MustBeHomedException("The P-axis should be homed before rotating to an absolute position");
            }

            if (Math.Abs(speedInDegreesPerSec) > Math.Abs(AxisP.MaxSpeed))
            {
                speedInDegreesPerSec = Math.Sign(speedInDegreesPerSec) * Math.Abs(AxisP.MaxSpeed);
                Trace.WriteLineIf(tsMuPositioningCommands.TraceVerbose,
                    string.Format(CultureInfo.InvariantCulture, "Limited rotational speed to {0:F1} [°/s]", speedInDegreesPerSec));
            }

            var msg = new List<byte>
            {
                0x64,
                0x32,
                (byte)motionAxis
            };
            msg.AddRange(TesterBitConverter.GetBytes(positionInDegrees));
            msg.AddRange(TesterBitConverter.GetBytes(speedInDegreesPerSec));
            msg.Add((byte)rotationalDirection);
            this.SendData(msg);
        }

        #endregion

        #region Command 0x9A/154: Enable axis

        internal void SendCommandMUEnableAxis(MuMotionAxes motionAxis, bool enable)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, enable));

            // On older firmware the command is silently skipped and the caller gets no error.
            // Callers must not count on the axis state changing.
            if (this.VersionFirmware < this.minimumVersionEnableAxis)
            {
                Trace.WriteLine(
                    string.Format("Ignored (requires version {0}",
                        this.minimumVersionEnableAxis));
                return;
            }

            var msg = new List<byte>
            {
                0x64,
                0x9A,
                (byte)motionAxis,
                (byte)(enable ? 1 : 0),
            };
            this.SendData(msg);
        }

        #endregion

        #region Command 0x21/33: Move P-Axis relative

        /// <param name="positionInDegrees"> [°], -360..0..360</param>
        /// <param name="speedInDegreesPerSec"> [°/s], -maxSpeed..0..maxSpeed</param>
        private void SendCommandMUMoveRelPositionRotational(MuMotionAxes motionAxis, double positionInDegrees, double speedInDegreesPerSec)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2,6:F1} [°], {3,5:F1} [°/s])", Utils45.GetNameOfCallingFunction(), motionAxis, positionInDegrees, speedInDegreesPerSec));

            var msg = new List<byte>
            {
                0x64,
                0x21,
                (byte)motionAxis
            };
            msg.AddRange(TesterBitConverter.GetBytes(positionInDegrees));
            msg.AddRange(TesterBitConverter.GetBytes(speedInDegreesPerSec));
            SendData(msg);
        }
        #endregion

        #region Command 0x85/133: Set Homing Sensor Type

        /// <remarks>
        /// There is no specific status-event to this command.
        /// </remarks>
        private void SetHomingSensorType(SensorId sensorId, HomingSensorType homingSensorType)
        {
            LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), sensorId, homingSensorType));

            var msg = new List<byte>
            {
                0x64,
                0x85,
                (byte)sensorId,
                (byte)homingSensorType
            };
            SendData(msg);
        }
        #endregion

        #region Command 0x22/34: Clear Error State

        internal void SendCommandMUClearError(MUerrorEnums errorEnum)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), errorEnum));

            var msg = new List<byte> { 0x64, 0x22 };
            // The error enum is sent as a 32-bit unsigned value, so its underlying values must fit
            // in a uint.
            msg.AddRange(TesterBitConverter.GetBytes((uint)errorEnum));
            SendData(msg);
        }
        #endregion

        #region Command 0x23/35: Start Bootloader

        private void SendCommandMUStartBootloader()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            var msg = new List<byte> { 0x64, 0x23 };
            SendData(msg);
        }
        #endregion

        #region Command 0x24/36: Open Communication Channel

        private void SendCommandMUOpenCommunicationChannel(bool open)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), open));

            var msg = new List<byte>
            {
                0x64,
                0x24,
                (byte)(open ? 1 : 0),
            };
            SendData(msg);
        }
        #endregion

        #region Command 0x25/37: Abort all motion

        internal void SendCommandMUAbortAllMotion()
        {
            LogSend(Utils45.GetNameOfCallingFunction());
            var msg = new List<byte> { 0x64, 0x25 };
            SendData(msg);
        }
        #endregion

        #region Command 0x26/38: Clear work area

        private void SendCommandMUClearWorkArea(MuMotionAxes motionAxis)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));

            var msg = new List<byte>
            {
                0x64,
                0x26,
                (byte)motionAxis
            };
            SendData(msg);
        }

        #endregion

        #region Command 0x27/39: Retrieve Touchdown Sensor ADC
        private void SendCommandMURetrieveTouchdownSensorADC()
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            var msg = new List<byte> { 0x64, 0x27 };
            SendData(msg);
        }
        #endregion

        #region Command 0x0A/10: Set MU Userdata
        internal void SendCommandMUSetUserData(uint userdata)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), userdata));

            var msg = new List<byte> { 0x64, 0x0A };
            msg.AddRange(TesterBitConverter.GetBytes(userdata));
            SendData(msg);
        }
        #endregion

        #region Command 0x0F/15 : Touchdown System Check
        internal void SendCommandMUTestTouchdownFunctionality()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            var msg = new List<byte> { 0x64, 0x0F };
            SendData(msg);
        }
        #endregion
        #region Command 0x04/04: Clamp Tool Command

        /// <param name="clamp">
        /// true: tool is clamped
        /// false: tool is unclamped</param>
        private void SendCommandMUClampTool(bool clamp)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), clamp));

            var msg = new List<byte>
            {
                0x64,
                0x04,
                (byte)(clamp ? 1 : 0),
            };
            SendData(msg);
        }
        #endregion

        #region Command 0x28/40: Nullify Touchdown Sensor

        internal void SendCommandMUNullTouchdownSensor()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            var msg = new List<byte> { 0x64, 0x28 };
            SendData(msg);
        }
        #endregion

        #region Command 0x29/41: Set touchdown detection limit
        /// <summary>
        /// This function is used to establish the nominal limit force.
        /// When the tip touches the wafer with this limit force, the MU stops and move back to 
        ///      next to the wafer with speedFine only.
        /// </summary>
        /// <param name="landingForce"> Touchdown Limit Force in Newton </param>
        internal void SendCommandMUSetTouchdownDetectionLimit(double landingForce)
        {
            // Example: 0.0981 N is shown as about 10 gf, since NewtonPerGramForce is about
            // 0.00981.
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}(landingForce = {1:F4} [N] (= {2:F2} [gf]))", 
                    Utils45.GetNameOfCallingFunction(), 
                    landingForce, landingForce/ SiUnitsBase.NewtonPerGramForce));
            // The requested limit is remembered before sending, so the stored target reflects the
            // request even if sending throws.
            this.touchdownLimitSollWert = landingForce;

            var msg = new List<byte> { 0x64, 0x29 };
            msg.AddRange(TesterBitConverter.GetBytes(landingForce));
            SendData(msg);
        }
        #endregion

        #region Command 0x2A/42: Set ToolProtect Upper Limit

        /// <summary>
        /// This function is used to establish the upper protect limit force.
        /// </summary>
        /// <param name="forceLimit"> Mechanical protect Upper Limit Force in Newton </param>
        internal void SendCommandMUSetToolProtectUpperLimit(double forceLimit)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1:F4} [N] (= {2:F2} [gf]))", Utils45.GetNameOfCallingFunction(), forceLimit, forceLimit / SiUnitsBase.NewtonPerGramForce));
            this.toolProtectUpperLimitSollWert = forceLimit;

            var msg = new List<byte> { 0x64, 0x2A };
            msg.AddRange(TesterBitConverter.GetBytes(forceLimit));
            SendData(msg);
        }
        #endregion

        #region Command 0x2B/43: Send TD Cal Info
        /// <summary>
        /// The calibration polynomial is sent highest order first: f3, f2, f1, f0.
        /// </summary>
        private void SendCommandMUSetTouchdownSensorCalibrationParams(double f3, double f2, double f1, double f0)
        {
            LogSend(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), Utils.PolynomeToString(f3, f2, f1, f0)));

            var msg = new List<byte> { 0x64, 0x2B };
            msg.AddRange(TesterBitConverter.GetBytes(f3));
            msg.AddRange(TesterBitConverter.GetBytes(f2));
            msg.AddRange(TesterBitConverter.GetBytes(f1));
            msg.AddRange(TesterBitConverter.GetBytes(f0));
            SendData(msg);
        }
        #endregion

        #region Command 0x2C/44: Enable TD detection

        internal void SendCommandMUEnableTouchdownDetection(bool enable)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enable));

            // The local flag is set before sending, so the GUI state changes even if the firmware
            // ignores the command.
            TDDetectionEnabled = enable;

            var msg = new List<byte>
            {
                0x64,
                0x2C,
                (byte)(enable ? 1 : 0)
            };
            SendData(msg);
        }

        /// <summary>
        /// Tool-protect enable uses opcode 0x2F and shares the region with touchdown enable.
        /// </summary>
        internal void SendCommandMUEnableToolProtect(bool enable)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enable));

            TPDetectionEnabled = enable;

            var msg = new List<byte>
            {
                0x64,
                0x2F,
                (byte)(enable ? 1 : 0)
            };
            SendData(msg);
        }
        #endregion
        #region Command 0x9D: Set the I2t maximum average current of the shear axis motor
        /// <summary>
        /// This function is used to set the I2t maximum average current of the shear axis motor.
        /// This I2t maximum average current only used on TD (touchdown) sever clamp sequence.
        /// </summary>
        /// <param name="maxI2tCurrent"> The target I2t current.Unit: A</param>
        internal void SendCommandMUSetI2tShearHeightClampMotorCurrentLimit(double maxI2tCurrent)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1:F3} [A])", Utils45.GetNameOfCallingFunction(), maxI2tCurrent));

            // The current is clamped to maxMaxI2tClampCurrent before the version check, so the
            // logged clipping can appear even when nothing is sent.
            if (maxI2tCurrent > maxMaxI2tClampCurrent)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "  ..clipping maxI2tCurrent from {0:F3} [A] to {1:F3} [A]",
                    maxI2tCurrent, maxMaxI2tClampCurrent));
                maxI2tCurrent = maxMaxI2tClampCurrent;
            }

            // On firmware that is too old the command is skipped, with the version check given
            // false.
            if (!this.CheckSoftwareVersion(minimumVersionSetTouchdownAvgShearHeightClampCurrent, false))
            {
                return;
            }

            var msg = new List<byte> { 0x64, 0x9D };
            msg.AddRange(TesterBitConverter.GetBytes(maxI2tCurrent));
            SendData(msg);
        }

        #endregion

        #region Command 0x31/49: Get test pin-status
        private void SendCommandMUGetTestPin()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            var msg = new List<byte> { 0x64, 0x31 };
            SendData(msg);
        }
        #endregion

        #region Command 0x37/55: Set brightness

        internal void SendCommandMUSetLight(double brightness)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1:F2})", Utils45.GetNameOfCallingFunction(), brightness));

            // Light commands need firmware 5.1 and a minimum build time. On older firmware they
            // return without sending.
            if (!CheckSoftwareVersionAndBuildTime(5, 1, minimumBuildTimeLightChannels))
            {
                return;
            }

            // Brightness is clamped to the range 0..1. Example: 1.3 becomes 1.0 and -0.2 becomes
            // 0.0.
            if (brightness > 1.0) brightness = 1.0;
            if (brightness < 0.0) brightness = 0.0;
            var msg = new List<byte> { 0x64, 0x37 };
            msg.AddRange(TesterBitConverter.GetBytes(brightness));
            this.SendData(msg);
        }

        #endregion

        #region Command 0x38/56: Enable light channel

        /// <summary>
        /// This is a central function that directly affects the GUI but also sends the command to the MU.
        /// </summary>
        internal void EnableLight(LightChannel lightChannel, bool enable)
        {
            // Only the This and Other channels update a local flag. Any other value is still
            // passed on to the firmware.
            switch (lightChannel)
            {
                case LightChannel.This:
                    this.LightChannel0Enabled = enable;
                    break;

                case LightChannel.Other:
                    this.LightChannel1Enabled = enable;
                    break;
            }

            // Light sending is version-gated, so on old firmware the GUI flag can show a channel
            // as enabled that the head never switched on.
            SendCommandMUEnableLight(lightChannel, enable);
        }

        private void SendCommandMUEnableLight(LightChannel lightChannel, bool enable)
        {
            LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), lightChannel, enable));

            if (!CheckSoftwareVersionAndBuildTime(5, 1, minimumBuildTimeLightChannels))
            {
                return;
            }

            var msg = new List<byte>
            {
                0x64,
                0x38,
                (byte)lightChannel,
                (byte)(enable ? 1 : 0),
            };
            SendData(msg);
        }

        #endregion

        #region Command 0x39/57: Set touchdown functionality test pin value

        internal void SendCommandMUSetTouchdownFunctionalityTestPinValue(bool set)
        {
            LogSend(string.Format("{0}({1}: {2})", Utils45.GetNameOfCallingFunction(), "set", set));

            // The result of the version check is ignored, so the command is sent whatever it
            // returns. The true argument decides how CheckSoftwareVersion reacts to an old
            // version.
            CheckSoftwareVersion(minimumVersionSetTouchdownTestPin, true);

            var msg = new List<byte>
            {
                0x64,
                0x39,
                (byte)(set ? 1 : 0),
            };
            SendData(msg);
        }

        #endregion
    }
}
