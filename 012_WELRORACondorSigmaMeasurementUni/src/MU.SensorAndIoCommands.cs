/*
 * Builds short byte commands for the measurement unit and passes each buffer to SendData. Every
 * command starts with the byte 100, then a command code, then an optional sensor id, property byte
 * or encoded value. Several senders check the firmware version or build time first and, when the
 * check fails, write a trace line or nothing at all and return without sending or raising an
 * error. The Sync methods hand one of these senders to SendCommandSync, together with a wait
 * object, its name and a delay. Results come back through shared fields such as
 * _lastFrontEndRegisterValuesReceived, LastError and the touchdown force range.
 */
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

        /// <summary>
        /// Sends the two-byte command with no payload and without any version or referencing check.
        /// </summary>
        private void SendCommandMUHeadRotationStartCalibrationRun()
        {
            LogSend(Utils45.GetNameOfCallingFunction());
            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(143);
            SendData(buffer);
        }

        #endregion

        #region Tool Protect Upper Limit

        #endregion

        #region Res/Rst
        /// <summary>
        /// When the unit has head rotation and a real sensor is requested, two checks can throw
        /// HeadRotationNotReferencedException before anything is sent. The first fails if rotation
        /// is not referenced. The second fails if the hysteresis compensation is zero while the
        /// version and build check passes.
        /// </summary>
        private void SendCommandMUSelectSensorByPosition(SensorId sensorId)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), sensorId));
            // SensorId.UnKnown skips both rotation checks, so it can be sent even when the head is
            // not referenced.
            if (sensorId != SensorId.UnKnown && HasHeadRotation)
            {
                if (!referenced)
                {
                    throw new HeadRotationNotReferencedException("Measurement Unit rotation has not yet been referenced");
                }
                // A zero HysteresisCompensation is rejected only when
                // CheckSoftwareVersionAndBuildTime(5, 1, minimumBuildHysterisCompensation) returns
                // true. When that check returns false, a zero value is accepted and the command is
                // sent.
                if (this.HysteresisCompensation == 0 && this.CheckSoftwareVersionAndBuildTime(5, 1, this.minimumBuildHysterisCompensation))
                {
                    throw new HeadRotationNotReferencedException("Please re start a calibration run (for the measurement unit rotation)");
                }
            }

            var buffer = new List<byte>();
            buffer.Add(100);
            buffer.Add(128); // 128 = 0x80 <=> NFCO_SENSOR_CMD_GROUP_INIT, NFCC_INISENSOR_SELECTION_POSITION
            // The sensor id travels as a single byte, so the cast keeps only the low eight bits of
            // the enum value.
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

        /// <summary>
        /// Payload layout: prefix 100, code 131, sensor byte, property byte, then the bytes
        /// TesterBitConverter.GetBytes produces for value. The log line uses InvariantCulture, so
        /// value always prints with a period as decimal separator.
        /// </summary>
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

        /// <summary>
        /// If VersionFirmware is below minimumVersionMoveBetweenSensors, only a trace line is
        /// written and the method returns. The caller gets no exception and no command is sent.
        /// </summary>
        private void SendCommandMUMoveBetweenSensorsPosition()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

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

        /// <summary>
        /// Uses the same minimumVersionMoveBetweenSensors gate as
        /// SendCommandMUMoveBetweenSensorsPosition and behaves the same way when the firmware is
        /// too old.
        /// </summary>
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
        #endregion
      
        #region IO

        private void SendCommandMUGetSensorOutput_Analog(SensorOutput_Ana sensorOutput_Ana)
        {
            // Unlike the sensor commands above, these IO queries are logged only when TraceVerbose
            // is enabled on tsMuCommunication.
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

        /// <summary>
        /// The request for the clamp encoder counter depends on the build check.
        /// </summary>
        private void SendCommandMUGetShearHeightClampEncoderCounter()
        {
            // When CheckSoftwareVersionAndBuildTime(5, 1, ...) returns false, nothing is sent,
            // nothing is logged and no error is raised.
            if (CheckSoftwareVersionAndBuildTime(5, 1, minimumBuildTimeGetShearHeightClampEncoderCounter))
            {
                if (CondorSigma.BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose) LogSend(string.Format("{0}()", Utils45.GetNameOfCallingFunction()));
                List<byte> buffer = new List<byte>();
                buffer.Add(100);
                buffer.Add(149); // 149 = 0x95 
                SendData(buffer);
            }
        }

        /// <summary>
        /// Same three-byte layout as the select-by-position command, with code 151, but without the
        /// rotation referencing or hysteresis checks.
        /// </summary>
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

            // Both head rotation setters share the MinimumVersionRotationBearing gate. On older
            // firmware each writes a trace line and returns without sending.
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
        /// Reads one front-end register synchronously. It sends the request through
        /// SendCommandSync, then returns the slot for reg from the shared array.
        /// </summary>
        private ushort SendCommandMURetrieveSensorSpecialRegisterValueSync(SensorId sensorId, FrontEndRegister reg)
        {
            var fn = Utils45.GetNameOfCallingFunction();
            var command = string.Format("{0}({1}, {2})", fn, sensorId, reg);
            // The array is created lazily on first use, with one slot per FrontEndRegister member.
            // It is indexed by (int)reg on return.
            if (_lastFrontEndRegisterValuesReceived == null)
            {
                int length = Enum.GetValues(typeof(MeasurementUnitInterface.FrontEndRegister)).Length;
                _lastFrontEndRegisterValuesReceived = new ushort[length];
            }
            // Holding syncObjectFECommunication keeps other threads that take the same lock from
            // issuing a front-end request between this send and its wait.
            lock (syncObjectFECommunication)
            {
                SendCommandSync(() =>
                {
                    SendCommandMURetrieveSensorSpecialRegisterValue(sensorId, reg);
                }, command, waitReadyReceivedFrontEndRegisterValue, "waitReadyReceivedFrontEndRegisterValue", 2.5, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
            }
            // The array is not cleared before the request. The returned value is whatever the slot
            // for reg holds once SendCommandSync has returned.
            return _lastFrontEndRegisterValuesReceived[(int)reg];
        }

        private void SendCommandMUInitializeSync()
        {
            // The initializing flag stays true only while the synchronous initialize runs. The
            // finally block resets it even when SendCommandSync throws.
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

        private void SendCommandMUSendTouchdownSensorRangeSync()
        {
            string fn = Utils45.GetNameOfCallingFunction();
            // When CheckSoftwareVersion(5, 1) is false, no request is sent. The touchdown force
            // range is set to the full double range, from double.MinValue to double.MaxValue, so
            // it sets no limit.
            if (!this.CheckSoftwareVersion(5, 1))
            {
                this.TouchdownSensorForceMin = double.MinValue;
                this.TouchdownSensorForceMax = double.MaxValue;
                Trace.WriteLine("Assume TouchdownSensorForceMin = double.MinValue, TouchdownSensorForceMax = double.MaxValue");
                return;
            }
            SendCommandSync(() =>
            {
                // The range is requested as a one-time event of the TouchdownSensorRange group
                // rather than through a dedicated command byte.
                this.SendCommandMUSendEventOnce(eventGroupMU.TouchdownSensorRange /*SENSOR_OPERATION_BASE_TOUCHDOWN_SENSOR_RANGE_EVENTS = 0x28*/);
            },
            fn, this.waitReadyGetTouchdownSensorRange, "waitReadyGetTouchdownSensorRange", defaultDelayInMilliSeconds: 1, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
            // The received range is checked with throwException: false, so an out-of-range result
            // does not throw from this method.
            CheckTouchdownSensor(throwException: false);
        }

        private void SendCommandMUSendBuildTimeEventSync()
        {
            string fn = Utils45.GetNameOfCallingFunction();
            // The build time arrives as a one-time event. Completion is tied to
            // waitReadyBuildTimeEventReceived.
            SendCommandSync(() =>
            {
                this.SendCommandMUSendEventOnce(eventGroupMU.BuildTime);
            },
            fn, this.waitReadyBuildTimeEventReceived, "waitReadyBuildTimeEventReceived", defaultDelayInMilliSeconds: 2, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose);
        }

        private void SendCommandMUClampToolSync(bool clamp)
        {
            string fn = Utils45.GetNameOfCallingFunction();
            var command = string.Format("{0}({1})", fn, clamp);
            // LastError and LastErrorMsg are cleared first, so the checks below see only errors
            // reported after this clamp request was sent.
            this.LastError = 0;
            this.LastErrorMsg = null;
            SendCommandSync(() =>
            {
                SendCommandMUClampTool(clamp);
            },
            command, waitReadyToolClamped, "waitReadyToolClamped", defaultDelayInMilliSeconds: 3, traceVerbose: BaseMUWithTypeInfo.tsMuCommunication.TraceVerbose, throwOnError: false);

            // A current protection error becomes MaxClampCurrentExceededException, and the
            // LastErrorMsg text is included in the message.
            if (LastError == MUerrorEnums.MUShearheightClampCurrentProtection)
            {
                throw new MaxClampCurrentExceededException($"Clamping the shear height failed because the clamp motor exceeded its maximum current ({LastErrorMsg})");
            }
            if (LastError == MUerrorEnums.MUShearheightClampIndexFailure)
            {
                throw new ClampIndexFailureException($"Clamping the shear height failed because of a clamp index failure ({LastErrorMsg})");
            }
        }

        #endregion
    }
}
