using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using WELRORA.CondorSigma;
using System.Text;
using WELRORA.BaseClasses;
using WELRORA.SensorAssemblies;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, IEquatable<MU>, IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IXmlSerializable, IAngleProvider
    {
        #region IMeasurementUnit members

        #region Touchdown Limit

        private void SendCommandMUSetMaxVelocityInDegreesPerSecond(SensorId sensorId, double maxVelocityInDegreesPerSecond)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({sensorId}, {maxVelocityInDegreesPerSecond} [°/s])");

            // On firmware that fails the version and build time check, the command is silently
            // skipped after logging.
            if (!CheckSoftwareVersionAndBuildTime(5, 1, new DateTime(2013, 2, 11)))
            {
                return;
            }

            var buffer = new List<byte>();
            // Every command in this file starts with the group byte 100, followed by a command
            // byte and then the payload.
            buffer.Add(100);
            buffer.Add(53);
            buffer.Add((byte)sensorId);
            buffer.AddRange(TesterBitConverter.GetBytes(maxVelocityInDegreesPerSecond));
            SendData(buffer);
        }

        internal void SendCommandMUSetShearHeightClampCurrent(double current)
        {
            // The current is logged multiplied by 1000 so it reads in mA. Example: 0.25 is logged
            // as 250 [mA].
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1} [mA])", Utils45.GetNameOfCallingFunction(), current * 1000.0));

            // Older builds cannot set a clamp current. In that case the error is reported and
            // nothing is sent.
            if (BuildTime < minimumBuildTimeClampCurrent)
            {
                Utils.ReportError(new MeasurementUnitException("This command only works with Measurement Unit firmware that supports setting the shearheight clamp current (as opposed to shearheight clamp force)", ApplicationErrors.HigherVersionRequired));
                return;
            }

            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(141);
            buffer.AddRange(TesterBitConverter.GetBytes(current));
            SendData(buffer);
        }

        private void SendCommandMUSendHeadRotationHysteresisCompensation(ushort hysteresisCompensation)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1})", Utils45.GetNameOfCallingFunction(), hysteresisCompensation));
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(142);
            buffer.AddRange(TesterBitConverter.GetBytes(hysteresisCompensation));
            SendData(buffer);
        }

        private void SendCommandMUHeadRotationStartCalibrationRun()
        {
            LogSend(Utils45.GetNameOfCallingFunction());
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(143);
            SendData(buffer);
        }

        private void SendCommandMUSendHeadRotationReferencePositions(ushort dis0, ushort dis1, ushort dis2, ushort dis3, ushort dis4)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2}, {3}, {4}, {5})", Utils45.GetNameOfCallingFunction(), dis0, dis1, dis2, dis3, dis4));
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(144);
            buffer.AddRange(TesterBitConverter.GetBytes(dis0));
            buffer.AddRange(TesterBitConverter.GetBytes(dis1));
            buffer.AddRange(TesterBitConverter.GetBytes(dis2));
            buffer.AddRange(TesterBitConverter.GetBytes(dis3));
            buffer.AddRange(TesterBitConverter.GetBytes(dis4));
            SendData(buffer);
        }

        /// <summary>
        /// A range with max &lt;= min is taken to mean the sensor was loaded during initialisation.
        /// throwException selects between aborting the caller and only reporting the error.
        /// </summary>
        private void CheckTouchdownSensor(bool throwException)
        {
            if (this.TouchdownSensorForceMax <= this.TouchdownSensorForceMin)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "Tool touching testpiece? (The range of this sensor's touchdown sensor is reported as [{0:F2}, {1:F2}] [N]. Possibly a force was applied during initialisation. If so: remove force and change sensor. Else it should be recalibrated)", this.TouchdownSensorForceMin, this.TouchdownSensorForceMax));
                if (throwException)
                {
                    throw new MeasurementUnitException(sb.ToString(), ApplicationErrors.ToolTouchingTestPiece);
                }
                Utils.ReportError(new MeasurementUnitException(sb.ToString(), ApplicationErrors.ToolTouchingTestPiece));
            }
        }

        /// <summary>
        /// An invalid touchdown range (max &lt;= min) throws here, before anything is sent. A
        /// request above the reported maximum is only traced, because the unit clips it. The
        /// clipping is detected after the wait and reported as an expected exception.
        /// </summary>
        private void SendCommandMUSetTouchdownDetectionLimitSync(double landingForce)
        {
            string fn = Utils45.GetNameOfCallingFunction();
            CheckTouchdownSensor(throwException: true);
            if (landingForce > this.TouchdownSensorForceMax)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "Requesting a landing force of {0:F4} [N] (= {1:F2} [gf]. ", landingForce, landingForce / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "However, the measurement unit reported that this touchdown sensor's max force is {0:F4} [N] (= {1:F2} [gf]).", this.TouchdownSensorForceMax, this.TouchdownSensorForceMax / SiUnitsBase.NewtonPerGramForce));
                Trace.WriteLine(sb.ToString());
            }
            SendCommandSync(() =>
            {
                SendCommandMUSetTouchdownDetectionLimit(landingForce);
            },
            fn, waitReadyToolProtectUpperLimit, "waitReadyToolProtectUpperLimit", defaultDelayInMilliSeconds: 1, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);

            if (this.TouchdownLimitIstWertDiffersTooMuchFromSollWert)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "Touchdown limit, requested = {0:F4} [N] (= {1:F2} [gf]). ", touchdownLimitSollWert, touchdownLimitSollWert / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "The measurement unit has clipped this to {0:F4} [N] (= {1:F2} [gf]).", this.TouchdownLimitIstWert, this.TouchdownLimitIstWert / SiUnitsBase.NewtonPerGramForce));
                Utils.HandleExpectedException(new ForceLimitClippedException(sb.ToString()));
            }
        }
        #endregion

        #region Tool Protect Upper Limit

        /// <summary>
        /// Same sequence as the touchdown limit, but an invalid touchdown range is only reported,
        /// not thrown, so the limit is still sent.
        /// </summary>
        private void SendCommandMUSetToolProtectUpperLimitSync(double forceLimit)
        {
            string fn = Utils45.GetNameOfCallingFunction();
            CheckTouchdownSensor(throwException: false);
            if (forceLimit > this.TouchdownSensorForceMax)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "Requesting a force limit of (touchdown sensor) {0:F4} [N] (= {1:F2} [gf]. ", forceLimit, forceLimit / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "However, the measurement unit reported that this touchdown sensor's max force is {0:F4} [N] (= {1:F2} [gf]).", this.TouchdownSensorForceMax, this.TouchdownSensorForceMax / SiUnitsBase.NewtonPerGramForce));
                Trace.WriteLine(sb.ToString());
            }
            SendCommandSync(() =>
            {
                SendCommandMUSetToolProtectUpperLimit(forceLimit);
            },
            fn, waitReadyToolProtectUpperLimit, "waitReadyToolProtectUpperLimit", defaultDelayInMilliSeconds: 1, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);

            if (this.ToolProtectUpperLimitIstWertDiffersTooMuchFromSollWert)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "Tool protect upper limit (touchdown sensor), requested = {0:F4} [N] (= {1:F2} [gf]). ", toolProtectUpperLimitSollWert, toolProtectUpperLimitSollWert / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format(CultureInfo.InvariantCulture, "The measurement unit has clipped this to {0:F4} [N] (= {1:F2} [gf]). ", this.ToolProtectUpperLimitIstWert, this.ToolProtectUpperLimitIstWert / SiUnitsBase.NewtonPerGramForce));
                sb.Append("Consider lowering the sensor's collision detect force.");
                if (ActiveSensorAssembly != null)
                {
                    sb.AppendLine($" (sensor named '{ActiveSensorAssembly.Name}')");
                }
                Utils.HandleExpectedException(new ForceLimitClippedException(sb.ToString()));
            }
        }
        #endregion

        #region Res/Rst
        private void SendCommandMUSelectSensorByPosition(SensorId sensorId)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), sensorId));
            // Selecting a real sensor on a rotating head needs a referenced rotation. On firmware
            // new enough for hysteresis compensation it also needs a nonzero compensation value.
            // NoSensor skips both checks.
            if (sensorId != SensorId.NoSensor && HasHeadRotation)
            {
                if (!referenced)
                {
                    throw new HeadRotationNotReferencedException("Measurement Unit rotation has not yet been referenced");
                }
                if (this.HysteresisCompensation == 0 && this.CheckSoftwareVersionAndBuildTime(5, 1, this.minimumBuildHysterisCompensation))
                {
                    throw new HeadRotationNotReferencedException("Please re start a calibration run (for the measurement unit rotation)");
                }
            }

            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(128); // 128 = 0x80 <=> NFCO_SENSOR_CMD_GROUP_INIT, NFCC_INISENSOR_SELECTION_POSITION
            buffer.Add((byte)sensorId);
            SendData(buffer);
        }

        private void SendCommandMURetrieveState()
        {
            LogSend(Utils45.GetNameOfCallingFunction());
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(129); // 129 = 0x81 <=> NFCO_MU_RETRIEVE_MODE_STATUS
            SendData(buffer);
        }

        private void SendCommandMURetrieveSensorState(SensorId sensorId)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), sensorId));
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(130); // 130 = 0x82 <=> NFCO_SENSOR_CMD_GROUP_INIT, NFCC_INISENSOR_RETRIEVE_MODE_STATUS
            buffer.Add((byte)sensorId);
            SendData(buffer);
        }

        private void SendCommandMUSetSensorProperty(SensorId sensorId, SensorProperty sensorProperty, double value)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, '{2}', value = {3})", Utils45.GetNameOfCallingFunction(), sensorId, sensorProperty, value));
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(131); // 131 = 0x83 <=> NFCO_SENSOR_CMD_GROUP_INIT, NFCC_INISENSOR_SET_PROPERTY
            buffer.Add((byte)sensorId);
            buffer.Add((byte)sensorProperty);
            buffer.AddRange(TesterBitConverter.GetBytes(value));
            SendData(buffer);
        }

        private void SendCommandMURetrieveSensorEepromState(SensorId sensorId)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), sensorId));
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(132); // 132 = 0x84 <=> NFCO_SENSOR_CMD_GROUP_INIT, NFCC_INISENSOR_RETRIEVE_EEPROM_MODE_STATUS
            buffer.Add((byte)sensorId);
            SendData(buffer);
        }

        private void SendCommandMUMoveBetweenSensorsPosition()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            // Firmware below the minimum version skips the command with only a trace, so callers
            // get no error.
            if (VersionFirmware < minimumVersionMoveBetweenSensors)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Supported from version {0}", minimumVersionMoveBetweenSensors));
                return;
            }

            List<byte> buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(134);
            SendData(buffer);
        }

        private void SendCommandMUMoveBackToSensorPosition()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            if (VersionFirmware < minimumVersionMoveBetweenSensors)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Supported from version {0}", minimumVersionMoveBetweenSensors));
                return;
            }

            List<byte> buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(135);
            SendData(buffer);
        }
        #endregion

        #region Clamp Head Rotation
        internal void SendCommandMUClampHeadRotation(bool clamp)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), clamp));
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(140); // 140 = 0x8C
            // The unit receives 1 to clamp and 0 to release.
            buffer.Add((byte) (clamp ? 1 : 0));
            SendData(buffer);
        }
        #endregion
      
        #region IO

        private void SendCommandMUGetSensorOutput_Analog(SensorOutput_Ana sensorOutput_Ana)
        {
            // These polling commands are logged only at verbose trace level, because they are sent
            // repeatedly.
            if (CondorSigma.BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose) LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), sensorOutput_Ana));
            List<byte> buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(146); // 146 = 0x92
            buffer.Add((byte)sensorOutput_Ana);
            SendData(buffer);
        }
        private void SendCommandMUGetSensorOutput_AllDigital()
        {
            if (CondorSigma.BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose) LogSend(string.Format("{0}()", Utils45.GetNameOfCallingFunction()));
            List<byte> buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(148); // 148 = 0x94
            SendData(buffer);
        }

        private void SendCommandMUGetShearHeightClampEncoderCounter()
        {
            // On firmware without this command nothing is sent and nothing is logged. A caller
            // waiting for the counter gets no reply.
            if (CheckSoftwareVersionAndBuildTime(5, 1, minimumBuildTimeGetShearHeightClampEncoderCounter))
            {
                if (CondorSigma.BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose) LogSend(string.Format("{0}()", Utils45.GetNameOfCallingFunction()));
                List<byte> buffer = new List<byte>();
                buffer.Add(100);
                buffer.Add(149); // 149 = 0x95 
                SendData(buffer);
            }
        }

        private void SendCommandMUManualSelectSensor(SensorId sensorId)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), sensorId));
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(151);
            buffer.Add((byte) sensorId);
            SendData(buffer);
        }

        private void SendCommandMUSetTypeHeadRotationPositionDetectFlag(HeadRotationPositionDetectFlag headRotationPositionDetectFlag)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), headRotationPositionDetectFlag));

            // The bearing commands are skipped with a trace on firmware older than
            // MinimumVersionRotationBearing.
            if (VersionFirmware < MinimumVersionRotationBearing)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Supported from version {0}", MinimumVersionRotationBearing));
                return;
            }

            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(155);
            buffer.Add((byte)headRotationPositionDetectFlag);
            SendData(buffer);
        }

        private void SendCommandMUSetTypeHeadRotationBearing(HeadRotationBearing headRotationBearing)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), headRotationBearing));

            if (VersionFirmware < MinimumVersionRotationBearing)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Supported from version {0}", MinimumVersionRotationBearing));
                return;
            }

            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(156);
            buffer.Add((byte)headRotationBearing);
            SendData(buffer);
        }
        #endregion

        /// <summary>
        /// Reads one front-end register and waits for its reply. The reply is stored in
        /// _lastFrontEndRegisterValuesReceived, indexed by the register's enum value. The array is
        /// sized to the enum's member count, which assumes the FrontEndRegister values run from 0
        /// without gaps.
        /// </summary>
        private ushort SendCommandMURetrieveSensorSpecialRegisterValueSync(SensorId sensorId, FrontEndRegister reg)
        {
            var fn = Utils45.GetNameOfCallingFunction();
            var command = string.Format("{0}({1}, {2})", fn, sensorId, reg);
            if (_lastFrontEndRegisterValuesReceived == null)
            {
                int length = Enum.GetValues(typeof(MeasurementUnitInterface.FrontEndRegister)).Length;
                _lastFrontEndRegisterValuesReceived = new ushort[length];
            }
            // The lock keeps concurrent callers from overwriting the shared reply slot between
            // sending the request and reading the value. The read on the return line happens after
            // the lock is released.
            lock (syncObjectFECommunication)
            {
                SendCommandSync(() =>
                {
                    SendCommandMURetrieveSensorSpecialRegisterValue(sensorId, reg);
                }, command, waitReadyReceivedFrontEndRegisterValue, "waitReadyReceivedFrontEndRegisterValue", 2.5, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
            }
            return _lastFrontEndRegisterValuesReceived[(int)reg];
        }

        private void SendCommandMUInitializeSync()
        {
            // The flag is reset in finally, so a timeout or exception during initialisation cannot
            // leave it set.
            this.initializing = true;
            try
            {
                string fn = Utils45.GetNameOfCallingFunction();
                SendCommandSync(() =>
                {
                    SendCommandMUInitialize();
                },
                fn, waitReadyInitialize, "waitReadyInitialize", defaultDelayInMilliSeconds: 10, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
            }
            finally
            {
                this.initializing = false;
            }
        }

        /// <summary>
        /// Firmware older than 5.1 cannot report the range. The range is then set to the full
        /// double span, so the limit checks above never trigger and CheckTouchdownSensor passes.
        /// </summary>
        private void SendCommandMUSendTouchdownSensorRangeSync()
        {
            string fn = Utils45.GetNameOfCallingFunction();
            if (!this.CheckSoftwareVersion(5, 1))
            {
                this.TouchdownSensorForceMin = double.MinValue;
                this.TouchdownSensorForceMax = double.MaxValue;
                Trace.WriteLine("Assume TouchdownSensorForceMin = double.MinValue, TouchdownSensorForceMax = double.MaxValue");
                return;
            }
            SendCommandSync(() =>
            {
                this.SendCommandMUSendEventOnce(eventGroupMU.SENSOR_OPERATION_BASE_TOUCHDOWN_SENSOR_RANGE_EVENTS /*SENSOR_OPERATION_BASE_TOUCHDOWN_SENSOR_RANGE_EVENTS = 0x28*/);
            },
            fn, this.waitReadyGetTouchdownSensorRange, "waitReadyGetTouchdownSensorRange", defaultDelayInMilliSeconds: 1, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
            // Validates the range that has just been received. This only reports, and does not
            // throw.
            CheckTouchdownSensor(throwException: false);
        }

        private void SendCommandMUSendBuildTimeEventSync()
        {
            string fn = Utils45.GetNameOfCallingFunction();
            SendCommandSync(() =>
            {
                this.SendCommandMUSendEventOnce(eventGroupMU.RECEIVED_BUILD_TIME);
            },
            fn, this.waitReadyBuildTimeEventReceived, "waitReadyBuildTimeEventReceived", defaultDelayInMilliSeconds: 2, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
        }

        /// <summary>
        /// Clears LastError before the wait, so only errors reported during this clamp are mapped
        /// to exceptions. throwOnError is false so that the two known clamp errors below become
        /// specific exceptions. Other errors are not thrown here.
        /// </summary>
        private void SendCommandMUClampToolSync(bool clamp)
        {
            string fn = Utils45.GetNameOfCallingFunction();
            var command = string.Format("{0}({1})", fn, clamp);
            this.LastError = 0;
            this.LastErrorMsg = null;
            SendCommandSync(() =>
            {
                SendCommandMUClampTool(clamp);
            },
            command, waitReadyToolClamped, "waitReadyToolClamped", defaultDelayInMilliSeconds: 3, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose, throwOnError: false);

            if (LastError == MUerrorEnums.MOTION_AXIS_C_MAXIMUM_CURRENT_OR_CURRENT_LIMIT_EXCEEDED)
            {
                throw new MaxClampCurrentExceededException($"Clamping the shear height failed because the clamp motor exceeded its maximum current ({LastErrorMsg})");
            }
            if (LastError == MUerrorEnums.MOTION_AXIS_C_INDEX_FAILURE)
            {
                throw new ClampIndexFailureException($"Clamping the shear height failed because of a clamp index failure ({LastErrorMsg})");
            }
        }

        /// <summary>
        /// Homing times out after 8 s, or after 60 s with an external axis controller. A timeout is
        /// rethrown as HomingFailedException, and so is a missing axis index reported by the unit.
        /// </summary>
        private void SendCommandMUStartHomingSync(MuMotionAxes motionAxis)
        {
            Utils.ReportProgress($"MU: Homing {motionAxis}-axis, please wait ...");
            LastError = MUerrorEnums.NoError;
            LastErrorMsg = null;

            var fn = Utils45.GetNameOfCallingFunction();

            var timeOutInSec = 8.0;

            if (AxisP != null && AxisP.HasExternalAxisController)
            {
                timeOutInSec = 60.0;
            }
            try
            {
                SendCommandSync(() =>
                {
                    SendCommandMUStartHoming(motionAxis);
                },
                fn, waitReadyHoming, "waitReadyHoming", timeOutInSec, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
            }
            catch (ApplicationTimeoutException e)
            {
                throw new HomingFailedException($"Homing of the {motionAxis}-axis failed (timeout)", e);
            }
            if (LastError == MUerrorEnums.MU_INI_ERR_AXIS_INDEX_NOT_FOUND)
            {
                throw new HomingFailedException($"Homing of the {motionAxis}-axis failed because of its index could not be found. Maybe the index pin should be extended. ({LastErrorMsg})");
            }
        }

        /// <summary>
        /// Moves a rotational axis to an absolute encoder position and waits for completion.
        /// Returns at once when AxisP is null. The wait time is the axis margin plus the travel
        /// time. Example: a margin of 2 s, a move of 90° at 30 °/s and slow speed mode off gives 2
        /// + 3 = 5 s.
        /// </summary>
        internal void SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes motionAxis, double targetEncoderPositionInDegrees, double speedInDegreesPerSec)
        {
            if (AxisP == null) return;

            double oldEncoderPosition = AxisP.EncoderPosition;
            double distance = targetEncoderPositionInDegrees - oldEncoderPosition;
            // A distance that is a whole multiple of 360° (within 0.001) is only traced. The move
            // command is still sent afterwards.
            if (Utils.AlmostEquals(distance % 360.0, 0.0, precision: 0.001))
            {
                Trace.WriteLine("No need to move p-axis");
            }

            // Clamps the speed magnitude to the axis maximum and keeps the requested sign.
            // Example: -500 °/s with MaxSpeed 200 becomes -200 °/s.
            if (Math.Abs(speedInDegreesPerSec) > Math.Abs(AxisP.MaxSpeed))
            {
                speedInDegreesPerSec = Math.Sign(speedInDegreesPerSec) * Math.Abs(AxisP.MaxSpeed);
                Trace.WriteLineIf(BaseMUWithTypeInfo.tsMuPositioningCommands.TraceVerbose, string.Format(CultureInfo.InvariantCulture, "Limited rotational speed to {0:F1} [°/s]", speedInDegreesPerSec));
            }

            // Slow speed mode provider
            double updatedRotationalSpeedInDegreesPerSec = speedInDegreesPerSec;
            double timeout = AxisP.RotationTimeMargin;
            // Slow speed mode may lower the speed, so the timeout gets an extra margin to match
            // the longer rotation.
            if (slowSpeedModeProvider != null && slowSpeedModeProvider.SlowSpeedModeEnabled)
            {
                updatedRotationalSpeedInDegreesPerSec = slowSpeedModeProvider.LimitRotationalVelocityIfSlowSpeedMode(speedInDegreesPerSec);
                timeout += slowSpeedModeProvider.RotationTimeExtraMargin;
            }

            // A speed of zero makes the division give infinity (or NaN for zero distance), so that
            // speed gives an unbounded or invalid timeout.
            double estimatedRotationTimeInSeconds = timeout + Math.Abs(distance / updatedRotationalSpeedInDegreesPerSec);

            var sw = new Stopwatch();
            sw.Start();
            var fn = Utils45.GetNameOfCallingFunction();
            this.SendCommandSync(() =>
            {
                SendCommandMUMoveAbsPositionRotational(motionAxis, targetEncoderPositionInDegrees, updatedRotationalSpeedInDegreesPerSec);
            },
            fn, waitReadyMoveAbsPositionRotational, "waitReadyMoveAbsPositionRotational", estimatedRotationTimeInSeconds, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
            sw.Stop();

            // C# % keeps the sign of the dividend, so -450° becomes -90° here, not 270°. The speed
            // logged below is therefore signed.
            distance = distance % 360.0;
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Rotated from {0,6:F1} [°] to {1,6:F1} [°] (Encoder positions. Distance = {2,6:F1} [°])  at {3,3} [°/s] took {4,6:F2} [s], i.e. the actual speed was {5,8:F2} [°/s]", Utils.NormateBetween0InclusiveAnd360(oldEncoderPosition), Utils.NormateBetween0InclusiveAnd360(targetEncoderPositionInDegrees), distance, updatedRotationalSpeedInDegreesPerSec, sw.Elapsed.TotalSeconds, distance / sw.Elapsed.TotalSeconds));
        }

        #endregion
    }
}
