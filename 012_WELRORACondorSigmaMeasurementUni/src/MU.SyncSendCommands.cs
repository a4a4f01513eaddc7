/*
 * Builds and sends byte-command frames to the measurement unit for velocity, clamp current,
 * head-rotation hysteresis and reference positions, head clamping, touchdown and tool-protect
 * force limits, homing and absolute rotational moves. Every simple sender logs its call, assembles
 * a list that starts with the header byte 0x64 and a command byte, appends the encoded arguments
 * and hands it to SendData. The "Sync" variants wrap a sender in SendCommandSync, which waits on a
 * ready signal with a timeout. Around that wait they check the inputs before sending and inspect
 * the unit's reported results afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.MoveApi;
using WELRORA.SensorAssemblies;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, IXmlSerializable, IEquatable<MU>, IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider
    {
        private void SendCommandMUSetMaxVelocityInDegreesPerSecond(SensorId sensorId, double maxVelocityInDegreesPerSecond)
        {
            this.LogSend(string.Format("{0}({1}, {2} [°/s])", Utils45.GetNameOfCallingFunction(), sensorId, maxVelocityInDegreesPerSecond));
            // If the firmware version or build-time check fails, the method returns without
            // sending anything and without reporting here.
            if (!this.CheckSoftwareVersionAndBuildTime(5, 1, new DateTime(2013, 2, 11)))
            {
                return;
            }

            // The frame is the header, the command byte, the sensor id narrowed to one byte, and
            // then the encoded double.
            List<byte> data = new List<byte> { 0x64, 0x35, (byte)sensorId };
            data.AddRange(TesterBitConverter.GetBytes(maxVelocityInDegreesPerSecond));

            this.SendData(data);
        }

        internal void SendCommandMUSetShearHeightClampCurrent(double current)
        {
            // The log multiplies by 1000 and labels the value mA, so current is expected in
            // amperes and is sent unscaled.
            this.LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1} [mA])", Utils45.GetNameOfCallingFunction(), 1000.0 * current));

            // Check build time
            if (this.BuildTime < this.minimumBuildTimeClampCurrent)
            {
                // Unlike the version check above, an unsupported firmware is reported as an error
                // before returning, so the caller sees why nothing was sent.
                Utils.ReportError(new MeasurementUnitException("This command only works with Measurement Unit firmware that supports setting the shearheight clamp current (as opposed to shearheight clamp force)", ApplicationErrors.HigherVersionRequired));
                return;
            }

            List<byte> data = new List<byte> { 0x64, 0x8D };
            data.AddRange(TesterBitConverter.GetBytes(current));

            this.SendData(data);
        }

        private void SendCommandMUSendHeadRotationHysteresisCompensation(ushort hysteresisCompensation)
        {
            this.LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1})", Utils45.GetNameOfCallingFunction(), hysteresisCompensation));

            List<byte> data = new List<byte> { 0x64, 0x8E };
            // The ushort is encoded by TesterBitConverter, so its byte order is whatever that
            // converter uses for every other field.
            data.AddRange(TesterBitConverter.GetBytes(hysteresisCompensation));

            this.SendData(data);
        }


        private void SendCommandMUSendHeadRotationReferencePositions(ushort dis0, ushort dis1, ushort dis2, ushort dis3, ushort dis4)
        {
            this.LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1}, {2}, {3}, {4}, {5})", Utils45.GetNameOfCallingFunction(), dis0,dis1,dis2,dis3,dis4));

            List<byte> data = new List<byte> { 0x64, 0x90 };
            // The five values are appended in argument order (dis0 first), so the receiver depends
            // on this order.
            data.AddRange(TesterBitConverter.GetBytes(dis0));
            data.AddRange(TesterBitConverter.GetBytes(dis1));
            data.AddRange(TesterBitConverter.GetBytes(dis2));
            data.AddRange(TesterBitConverter.GetBytes(dis3));
            data.AddRange(TesterBitConverter.GetBytes(dis4));

            this.SendData(data);
        }

        internal void SendCommandMUClampHeadRotation(bool clamp)
        {
            this.LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), clamp));

            // The flag travels as a single byte: 1 to clamp, 0 to release.
            byte useClamp = clamp ? (byte)1 : (byte)0;

            List<byte> data = new List<byte> { 0x64, 0x8C, useClamp };


            this.SendData(data);
        }

        private void CheckTouchdownSensor(bool throwException)
        {
            // An empty or inverted range counts as invalid; for example, min 0.5 N with max 0.5 N
            // fails. The usual cause given is force on the sensor during initialisation.
            if (this.TouchdownSensorForceMax <= this.TouchdownSensorForceMin)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Tool touching testpiece? (The range of this sensor's touchdown sensor is reported as [{0:F2}, {1:F2}] [N]. Possibly a force was applied during initialisation. If so: remove force and change sensor. Else it should be recalibrated)", TouchdownSensorForceMin, TouchdownSensorForceMax));
                string msg = sb.ToString();
                // The flag chooses between stopping the caller with an exception and only
                // reporting the error, after which the caller carries on.
                if (throwException)
                {
                    throw new MeasurementUnitException(msg,ApplicationErrors.ToolTouchingTestPiece);
                }
                Utils.ReportError(new MeasurementUnitException(msg, ApplicationErrors.ToolTouchingTestPiece));
            }
        }

        private void SendCommandMUSetTouchdownDetectionLimitSync(double landingForce)
        {
            // The caller's name is taken before the lambda is built and is passed to
            // SendCommandSync for its logging.
            string callingFunction = Utils45.GetNameOfCallingFunction();

            // Check touchdown sensor
            this.CheckTouchdownSensor(true);

            // Check range
            if (landingForce > this.TouchdownSensorForceMax)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Requesting a landing force of {0:F4} [N] (= {1:F2} [gf]. ", landingForce, landingForce / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "However, the measurement unit reported that this touchdown sensor's max force is {0:F4} [N] (= {1:F2} [gf]).", this.TouchdownSensorForceMax, this.TouchdownSensorForceMax / SiUnitsBase.NewtonPerGramForce));
                Trace.WriteLine(sb.ToString());
            }

            // Send
            this.SendCommandSync(() => this.SendCommandMUSetTouchdownDetectionLimit(landingForce), callingFunction, this.waitReadyToolProtectUpperLimit, "waitReadyToolProtectUpperLimit", 1.0, tsMuCommunication.TraceVerbose, 2);

            // Check result
            if (this.TouchdownLimitIstWertDiffersTooMuchFromSollWert)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Touchdown limit, requested = {0:F4} [N] (= {1:F2} [gf]). ", this.touchdownLimitSollWert, this.touchdownLimitSollWert / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The measurement unit has clipped this to {0:F4} [N] (= {1:F2} [gf]).", this.TouchdownLimitIstWert, this.TouchdownLimitIstWert / SiUnitsBase.NewtonPerGramForce));
                Utils.HandleExpectedException(new ForceLimitClippedException(sb.ToString()));
            }
        }


        private void SendCommandMUSetToolProtectUpperLimitSync(double forceLimit)
        {
            string callingFunction = Utils45.GetNameOfCallingFunction();

            // Check touchdown sensor
            this.CheckTouchdownSensor(false);

            // Check range
            if (forceLimit > this.TouchdownSensorForceMax)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Requesting a force limit of (touchdown sensor) {0:F4} [N] (= {1:F2} [gf]. ", forceLimit, forceLimit / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "However, the measurement unit reported that this touchdown sensor's max force is {0:F4} [N] (= {1:F2} [gf]).", this.TouchdownSensorForceMax, this.TouchdownSensorForceMax / SiUnitsBase.NewtonPerGramForce));
                Trace.WriteLine(sb.ToString());
            }

            // Send
            this.SendCommandSync(() => this.SendCommandMUSetToolProtectUpperLimit(forceLimit), callingFunction, this.waitReadyToolProtectUpperLimit, "waitReadyToolProtectUpperLimit", 1.0, tsMuCommunication.TraceVerbose, 2);


            // Check result
            if (this.ToolProtectUpperLimitIstWertDiffersTooMuchFromSollWert)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Sensor {0}: ", HumanPositionIndexActiveSensor));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Tool protect upper limit (touchdown sensor), requested = {0:F4} [N] (= {1:F2} [gf]). ", this.toolProtectUpperLimitSollWert, this.toolProtectUpperLimitSollWert / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The measurement unit has clipped this to {0:F4} [N] (= {1:F2} [gf]). ", this.ToolProtectUpperLimitIstWert, this.ToolProtectUpperLimitIstWert / SiUnitsBase.NewtonPerGramForce));
                sb.Append(string.Format("Consider lowering the sensor's collision detect force."));
                // The sensor name is appended only when an active sensor assembly exists.
                if (this.ActiveSensorAssembly != null)
                {
                    sb.AppendLine(string.Format(" (sensor named '{0}')", this.ActiveSensorAssembly.Name));
                }
                Utils.HandleExpectedException(new ForceLimitClippedException(sb.ToString()));
            }
        }


        private void SendCommandMUStartHomingSync(MuMotionAxes motionAxis)
        {
            Utils.ReportProgress(string.Format("MU: Homing {0}-axis, please wait ...", motionAxis));
            // Clearing the last error first means the index-failure check after the wait only sees
            // an error recorded during this homing, not a stale one.
            this.LastError = MUerrorEnums.NoError;
            this.LastErrorMsg = null;
            string callingFunction = Utils45.GetNameOfCallingFunction();

           
            // The default timeout is 8 seconds. It rises to 60 seconds when the P axis uses an
            // external axis controller. Without a P axis it stays at 8.
            double timeout = 8; 
            if (this.AxisP != null)
            {
                if (this.AxisP.HasExternalAxisController)
                { 
                    timeout = 60;
                }
                
            }


            try
            {
                this.SendCommandSync(() => this.SendCommandMUStartHoming(motionAxis), callingFunction, waitReadyHoming, "waitReadyHoming", timeout, tsMuCommunication.TraceVerbose, 2);
            }
            catch (ApplicationTimeoutException ex)
            {
                throw new HomingFailedException(string.Format("Homing of the {0}-axis failed (timeout)", motionAxis), ex);
            }
            // A homing that finished in time can still have failed; the unit's index-finding error
            // turns into a HomingFailedException that includes its message.
            if (LastError == MUerrorEnums.MUPaxisFindingIndexFailure)
            {
                throw new HomingFailedException(string.Format("Homing of the {0}-axis failed because of its index could not be found. Maybe the index pin should be extended. ({1})", motionAxis, LastErrorMsg));
            }
        }

        internal void SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes motionAxis, double targetEncoderPositionInDegrees, double speedInDegreesPerSec)
        {
            // Without a P axis the move is silently skipped.
            if (this.AxisP == null)
            {
                return;
            }

            double initialEncoderPositionInDegrees = this.AxisP.EncoderPosition;
            double distanceInDegrees = targetEncoderPositionInDegrees - initialEncoderPositionInDegrees;
            // A distance that is a whole number of turns (within 0.001°) is only traced; the move
            // is still sent. For example, 10° to 370° gives 360 % 360 = 0, yet the timeout below
            // is still based on the full 360°.
            if (Utils.AlmostEquals(distanceInDegrees % 360, 0.0, 0.001))
            {
                Trace.WriteLine("No need to move p-axis");
            }

            // We might not use exactly the provided speed if it is too high or during slow speed mode
            if (Math.Abs(speedInDegreesPerSec) > Math.Abs(this.AxisP.MaxSpeed))
            {
                // The speed is clamped in magnitude but keeps its sign; for example, -50 °/s with
                // a max of 30 becomes -30 °/s.
                speedInDegreesPerSec = Math.Sign(speedInDegreesPerSec) * Math.Abs(this.AxisP.MaxSpeed);
                Trace.WriteLineIf(tsMuPositioningCommands.TraceVerbose, String.Format(System.Globalization.CultureInfo.InvariantCulture, "Limited rotational speed to {0:F1} [°/s]", speedInDegreesPerSec));
            }
            double updatedRotationalSpeedInDegreesPerSec = speedInDegreesPerSec;

            double rotationTimeMargin = this.AxisP.RotationTimeMargin;
            // In slow-speed mode the provider may lower the speed further and adds extra time
            // margin. Both values feed the timeout below.
            if (this.slowSpeedModeProvider != null)
            {
                if (this.slowSpeedModeProvider.SlowSpeedModeEnabled)
                {
                    updatedRotationalSpeedInDegreesPerSec = this.slowSpeedModeProvider.LimitRotationalVelocityIfSlowSpeedMode(speedInDegreesPerSec);
                    rotationTimeMargin += this.slowSpeedModeProvider.RotationTimeExtraMargin;
                }
            }


            // Timeout
            double timeoutInSeconds = rotationTimeMargin + Math.Abs(distanceInDegrees / updatedRotationalSpeedInDegreesPerSec);

            
            // The stopwatch spans the whole synchronous send, including the wait for the ready
            // signal, so it measures the time until the unit reports completion.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Send initial value
            string callingFunction = Utils45.GetNameOfCallingFunction();
            this.SendCommandSync(() => this.SendCommandMUMoveAbsPositionRotational(motionAxis,targetEncoderPositionInDegrees,updatedRotationalSpeedInDegreesPerSec), callingFunction, waitReadyMoveAbsPositionRotational, "waitReadyMoveAbsPositionRotational", timeoutInSeconds, tsMuCommunication.TraceVerbose, 2);


            stopwatch.Stop();
            // The remainder keeps the sign of the distance (for example -450 becomes -90). The
            // logged distance and the actual speed are therefore computed from the within-one-turn
            // part.
            distanceInDegrees %= 360;
            Trace.WriteLine(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Rotated from {0,6:F1} [°] to {1,6:F1} [°] (Encoder positions. Distance = {2,6:F1} [°])  at {3,3} [°/s] took {4,6:F2} [s], i.e. the actual speed was {5,8:F2} [°/s]", Utils.NormateBetween0InclusiveAnd360(initialEncoderPositionInDegrees), Utils.NormateBetween0InclusiveAnd360(targetEncoderPositionInDegrees), distanceInDegrees, updatedRotationalSpeedInDegreesPerSec, stopwatch.Elapsed.TotalSeconds, distanceInDegrees / stopwatch.Elapsed.TotalSeconds));
        }
    }
}
