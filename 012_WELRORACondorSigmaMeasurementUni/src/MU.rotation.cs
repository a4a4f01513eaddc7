/*
 * Drives the measurement unit's rotation, sensor-selection, EEPROM and sensor-readout commands as
 * blocking calls. Most methods hand an asynchronous command to SendCommandSync together with the
 * event that marks its reply and a timeout in seconds, then read back a field or flag once the
 * wait ends. The rotation methods first clamp the requested speed to AxisP.MaxSpeed and apply any
 * slow-speed limit, then size the timeout from distance over speed.
 * SendCommandMUSelectSensorByPositionSync waits by itself on three handles. It treats a sensor
 * position that is still unknown after the wait as a failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;

using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
	#region Methods with callback
	partial class MU
    {
		#region Rotation

        /// <summary>
        /// 
        /// </summary>
        /// <param name="motionAxis"></param>
        /// <param name="targetEncoderPositionInDegrees"></param>
        /// <param name="speedInDegreesPerSec"></param>
        /// <param name="rotationalDirection"></param>
        internal void SendCommandMUMoveAbsPositionRotationalExtendedSync( MuMotionAxes motionAxis, double targetEncoderPositionInDegrees, double speedInDegreesPerSec, RotationalDirection rotationalDirection )
        {
			// With no rotational axis the method returns silently: nothing is sent and no error is
			// reported.
			if (AxisP == null)
			{
				return;
			}

            // No rotation is needed
            double startEncoderPositionInDegrees = AxisP.EncoderPosition;
            // Raw difference of encoder positions, not wrapped, so a target of 450 from 0 gives
            // 450 and sizes the timeout for the full 450 degrees.
            double deltaAngle1 = targetEncoderPositionInDegrees - startEncoderPositionInDegrees;
            // A difference that is a whole number of turns, within 0.001, only produces a trace
            // line; execution continues and the move command is still sent.
            if (Utils.AlmostEquals( deltaAngle1 % 360, 0, 0.001 ))
            {
                Trace.WriteLine( "No need to move p-axis" );
            }

            // Zero speed is reported as an error and returns before any command is sent.
            if (speedInDegreesPerSec == 0)
            {
                Utils.ReportError( new MeasurementUnitException( "Cannot rotate with a speed of 0", ApplicationErrors.CannotRotateWithZeroSpeed ) );
                return;
            }

            // Keeps the sign of the request but caps its magnitude. For example, -50 with MaxSpeed
            // 30 becomes -30.
            if (Math.Abs( speedInDegreesPerSec ) > Math.Abs( AxisP.MaxSpeed ))
            {
                speedInDegreesPerSec = Math.Sign( speedInDegreesPerSec ) * Math.Abs( AxisP.MaxSpeed );
                Trace.WriteLineIf( tsMuPositioningCommands.TraceVerbose, String.Format( CultureInfo.InvariantCulture,
                    "Limited rotational speed to {0:F1} [°/s]", speedInDegreesPerSec ) );
            }

            // Holds the speed that is actually sent and logged; it differs from the clamped
            // request only when slow-speed mode is on.
            double updatedRotationalSpeedInDegreesPerSec = speedInDegreesPerSec;
            // Base time allowance added on top of the ideal travel time, so the wait does not time
            // out on ordinary acceleration and settling.
            double safetyMargin = AxisP.RotationTimeMargin;

            // Slow-speed mode both lowers the velocity and widens the margin, because the slower
            // move takes longer.
            if (slowSpeedModeProvider != null && slowSpeedModeProvider.SlowSpeedModeEnabled)
            {
                updatedRotationalSpeedInDegreesPerSec = slowSpeedModeProvider.LimitRotationalVelocityIfSlowSpeedMode( speedInDegreesPerSec );
                safetyMargin += slowSpeedModeProvider.RotationTimeExtraMargin;
            }
            // Timeout equals margin plus travel time. For example, a margin of 2 s with 90 degrees
            // at 30 degrees per second gives 2 + 3 = 5 s.
            double timeoutInSeconds = safetyMargin + Math.Abs( deltaAngle1 / updatedRotationalSpeedInDegreesPerSec );

            // Measures the whole blocking call, so the speed logged afterwards includes command
            // and reply overhead, not just motion.
            Stopwatch rotationStopwatch = new Stopwatch();
            rotationStopwatch.Start();

            // Resolves the caller's name for the trace and timeout messages produced by
            // SendCommandSync.
            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMUMoveAbsPositionRotationalExtendedSync" );
            // Blocks until waitReadyMoveAbsPositionRotational is signalled or timeoutInSeconds
            // passes, sending the absolute move with the possibly reduced speed.
            SendCommandSync(
                () =>
                {
					SendCommandMUMoveAbsPositionRotationalExtended(motionAxis, targetEncoderPositionInDegrees, updatedRotationalSpeedInDegreesPerSec, rotationalDirection);
                },
                callingFunction,
                waitReadyMoveAbsPositionRotational, "waitReadyMoveAbsPositionRotational",
                timeoutInSeconds,
                tsMuCommunication.TraceVerbose,
                2 );

            rotationStopwatch.Stop();

            // C# remainder keeps the sign of the dividend, so -370 becomes -10. The logged
            // distance and actual speed are therefore within one turn and may be negative.
            deltaAngle1 = deltaAngle1 % 360;

            // Start and target are shown normalised to the range from 0 up to 360, while the
            // distance is the wrapped raw difference.
            Trace.WriteLine( String.Format( CultureInfo.InvariantCulture,
                "Rotated from {0,6:F1} [°] to {1,6:F1} [°] (Encoder positions. Distance = {2,6:F1} [°])  at {3,3} [°/s] took {4,6:F2} [s], i.e. the actual speed was {5,8:F2} [°/s]",
                startEncoderPositionInDegrees.NormateBetween0InclusiveAnd360(), targetEncoderPositionInDegrees.NormateBetween0InclusiveAnd360(), deltaAngle1,
                updatedRotationalSpeedInDegreesPerSec,
                rotationStopwatch.Elapsed.TotalSeconds, deltaAngle1 / rotationStopwatch.Elapsed.TotalSeconds ) );
        }

        /// <summary>
        /// Applies the same speed clamping and slow-speed limit as the absolute move. When async is
        /// true it fires the relative move and returns at once, without waiting, timing or logging.
        /// </summary>
        internal void SendCommandMUMoveRelPositionRotationalSyncAsync( MuMotionAxes motionAxis, double distanceInDegrees, double speedInDegreesPerSec, bool async )
        {
			if (AxisP == null)
			{
				return;
			}

            // Caps the magnitude at AxisP.MaxSpeed and keeps the sign. For example, 45 with
            // MaxSpeed 30 becomes 30.
            if (Math.Abs( speedInDegreesPerSec ) > Math.Abs( AxisP.MaxSpeed ))
            {
                speedInDegreesPerSec = Math.Sign( speedInDegreesPerSec ) * Math.Abs( AxisP.MaxSpeed );
                Trace.WriteLineIf( tsMuPositioningCommands.TraceVerbose, String.Format( CultureInfo.InvariantCulture,
                    "Limited rotational speed to {0:F1} [°/s]", speedInDegreesPerSec ) );
            }

            double updatedRotationalSpeedInDegreesPerSec = speedInDegreesPerSec;

            if (slowSpeedModeProvider != null && slowSpeedModeProvider.SlowSpeedModeEnabled)
            {
                // Only the velocity is limited here; no extra time margin is added, unlike the
                // absolute move.
                updatedRotationalSpeedInDegreesPerSec = slowSpeedModeProvider.LimitRotationalVelocityIfSlowSpeedMode( speedInDegreesPerSec );
            }

            if (async)
            {
                // Asynchronous path: the caller is responsible for any later wait on completion.
                SendCommandMUMoveRelPositionRotational( motionAxis, distanceInDegrees, updatedRotationalSpeedInDegreesPerSec );
                return;
            }

            // Fixed 1 s margin plus travel time. For example, 180 degrees at 60 degrees per second
            // gives 1 + 3 = 4 s.
            double timeoutInSeconds = 1 + Math.Abs( distanceInDegrees / updatedRotationalSpeedInDegreesPerSec );

            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMUMoveRelPositionRotationalSyncAsync" );
            Stopwatch rotationStopwatch = new Stopwatch();
            rotationStopwatch.Start();
            // Completion is awaited on the same ready event as the absolute rotational move.
            SendCommandSync(
                () =>
                {
					SendCommandMUMoveRelPositionRotational(motionAxis, distanceInDegrees, updatedRotationalSpeedInDegreesPerSec);
                },
                callingFunction,
                waitReadyMoveAbsPositionRotational, "waitReadyMoveAbsPositionRotational",
                timeoutInSeconds,
                tsMuCommunication.TraceVerbose,
                2 );

            rotationStopwatch.Stop();

            // The actual speed is distance over total elapsed time, including command round trip.
            Trace.WriteLine( String.Format( CultureInfo.InvariantCulture,
                "Rotating {0,6:F1} [°] at {1,3} [°/s] took {2,6:F2} [s], i.e. the actual speed is {3,7:F1} [°/s]",
                distanceInDegrees, updatedRotationalSpeedInDegreesPerSec, rotationStopwatch.Elapsed.TotalSeconds, distanceInDegrees / rotationStopwatch.Elapsed.TotalSeconds ) );
        }

        /// <summary>
        /// Blocking convenience wrapper; it always takes the waiting path of
        /// SendCommandMUMoveRelPositionRotationalSyncAsync.
        /// </summary>
        internal void SendCommandMUMoveRelPositionRotationalSync( MuMotionAxes motionAxis, double distanceInDegrees, double speedInDegreesPerSec )
        {
            SendCommandMUMoveRelPositionRotationalSyncAsync( motionAxis, distanceInDegrees, speedInDegreesPerSec, false );
        }


        /// <summary>
        /// Waits on its own handle set instead of SendCommandSync, so that an aborted motion also
        /// ends the wait. The resulting position is then validated.
        /// </summary>
        void SendCommandMUSelectSensorByPositionSync( SensorId sensorId )
        {
            const int timeoutInSeconds = 75;

            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMUSelectSensorByPositionSync" );
            if (tsMuCommunication.TraceVerbose) Utils.LogFunctionCall( this, callingFunction );

            List<EventWaitHandle> waitHandles =
                new List<EventWaitHandle>()
                {
                    waitReadyReceivedPositionIndexActiveSensor,
                    eventMotionAborted
                };

            // Clears stale signals from earlier commands so the wait cannot return before this
            // command's reply. eventDisposing is added afterwards and is therefore never reset
            // here.
            foreach (EventWaitHandle eventWaitHandle in waitHandles)
            {
                eventWaitHandle.Reset();
            }
            // Appended last, so WaitAny returns index 2 for disposal: 0 means position received, 1
            // means motion aborted.
            waitHandles.Add( eventDisposing );

            // Marks the position unknown before sending, so the check after the wait detects that
            // no valid position was assigned.
            sensorPosition = SensorId.UnKnown;
            this.SendCommandMUSelectSensorByPosition( sensorId );
            WaitHandle[] waitHandlesArray = waitHandles.ToArray();
            // Returns the lowest signalled index, or WaitHandle.WaitTimeout after 75 s.
            int result = WaitHandle.WaitAny( waitHandlesArray, TimeSpan.FromSeconds( timeoutInSeconds ) );
            switch (result)
            {
				case 0:
                    this.ProcessSensorPosition();
                    break;

                // An aborted motion still processes the position; the final unknown-position check
                // decides whether this counts as failure.
                case 1:
                    this.ProcessSensorPosition();
					break;

                case 2:
					throw new DisposingException( String.Format( "Disposed when executing SendCommandSync({0})", callingFunction ) );

				// ReSharper disable UnreachableSwitchCase
                default:
					// Any other result that is not a timeout falls through to the sensorPosition
					// check.
					if (result == WaitHandle.WaitTimeout)
					{
						throw new ApplicationTimeoutException( String.Format( CultureInfo.InvariantCulture, "Timeout in {0}, after {1:F1} [s]",
							callingFunction, timeoutInSeconds ) );
					}
					break;
				// ReSharper restore UnreachableSwitchCase
            }

            // Reached after either reply or abort. A position still unknown here raises
            // HeadRotationException, with the sensor shown as its end-user index.
            if (sensorPosition == SensorId.UnKnown)
            {
                throw new HeadRotationException( String.Format( "Rotation to sensor no {0} failed", SensorIdToEndUserIndex( sensorId ) ) );
            }
        }

        void SendCommandMUManualSelectSensorSync( SensorId sensorId )
        {
            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMUManualSelectSensorSync" );

            // Clears the ready event before sending so an earlier signal is not taken as this
            // command's reply.
            waitReadyReceivedPositionIndexActiveSensor.Reset();

            // Allows only 1 s for the reply.
            SendCommandSync(
                () =>
                {
                    this.SendCommandMUManualSelectSensor( sensorId );
                }, callingFunction,
                waitReadyReceivedPositionIndexActiveSensor, "waitReadyReceivedPositionIndexActiveSensor",
                1,
                tsMuCommunication.TraceVerbose, 2 );
        }

        SensorState SendCommandMURetrieveSensorStateSync( SensorId sensorId )
        {
            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMURetrieveSensorStateSync" );

            SendCommandSync(
                () =>
                {
                    this.SendCommandMURetrieveSensorState( sensorId );
                }, callingFunction,
                waitReadyReceivedSensorState, "waitReadyReceivedSensorState",
                2.5,
                tsMuCommunication.TraceVerbose, 2 );

            // Returns the entry indexed by the sensor's enum value, as it stands once the wait
            // ends.
            return SensorStateClasses[(int)sensorId].SensorState;
        }

        MuEepromState SendCommandMURetrieveSensorEepromStateSync( SensorId sensorId )
        {
            // Set to Unknown first, so if no reply updates the entry, Unknown is returned instead
            // of an earlier state.
            SensorStateClasses[(int)sensorId].MuEepromState = MuEepromState.Unknown;

            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMURetrieveSensorEepromStateSync" );

            SendCommandSync(
                () =>
                {
                    this.SendCommandMURetrieveSensorEepromState( sensorId );
                }, callingFunction,
                waitReadyReceivedEepromState, "waitReadyReceivedEepromState",
                1.5,
                tsMuCommunication.TraceVerbose, 2 );

            return SensorStateClasses[(int)sensorId].MuEepromState;
        }

        internal void SendCommandMUMoveBetweenSensorsPositionSync()
        {
            // Skips the command when the flag already shows the head between two sensors.
            if (InBetween2Sensors)
            {
                Trace.WriteLine( "Already in between 2 sensors" );
                return;
            }

            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMUMoveBetweenSensorsPositionSync" );

            SendCommandSync(
                () =>
                {
                    this.SendCommandMUMoveBetweenSensorsPosition();
                }, callingFunction,
                waitReadyGeneric, "waitReadyGeneric",
                timeoutTimeRotationBetweenToSensors,
                tsMuCommunication.TraceVerbose, 2 );

            // The flag is rechecked after the wait; a move that completes without setting it
            // raises MeasurementUnitException.
            if (InBetween2Sensors == false)
            {
                throw new MeasurementUnitException( "Move between 2 sensors failed", ApplicationErrors.MoveBetween2SensorsFailed );
            }
        }

        /// <summary>
        /// Unlike the move away, this has no precondition or result check; it only waits for
        /// waitReadyGeneric with the same timeout.
        /// </summary>
        internal void SendCommandMUMoveBackToSensorPositionSync()
        {
            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMUMoveBackToSensorPositionSync" );

            SendCommandSync(
                () =>
                {
                    this.SendCommandMUMoveBackToSensorPosition();
                }, callingFunction,
                waitReadyGeneric, "waitReadyGeneric",
                timeoutTimeRotationBetweenToSensors,
                tsMuCommunication.TraceVerbose, 2 );
        }
		#endregion

		#region Manual Operation
		public override void SendCommandMUPushEepromDataSync(MuChip muChip)
		{
			string callingFunction = string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("SendCommandMUPushEepromDataSync"), muChip);
            // Allows up to 60 s and always traces the call, regardless of the trace switch.
            SendCommandSync(() => { base.SendCommandMUPushEepromData(muChip); }, callingFunction, waitReadyPushEepromData, "waitReadyPushEepromData", 60, true, 2);

            SensorStateClass sc = SensorStateClassFromMuChip(muChip);
            // Without a state entry for the chip, no EEPROM state can be checked and the push is
            // taken as done.
            if (sc == null)
            {
                return;
            }
            // Any state other than the enum default is treated as failure and raised with Error
            // severity.
            if (sc.MuEepromState != default(MuEepromState))
            {
                BaseMuException ex = new BaseMuException(String.Format("EepromState {0} reported while pushing '{1}'", sc.MuEepromState, GetUserFriendlyName(muChip)), BaseMuApplicationErrors.ReadWriteEerpomFailed);
                ex.ErrorSeverity = ErrorSeverity.Error;
                throw ex;
            }
        }

        /// <summary>
        /// Same flow as the full push. destinationAddress and n go to the base command and also
        /// appear in the trace name.
        /// </summary>
        public override void SendCommandMUPushSectionEepromDataSync(MuChip muChip, UInt32 destinationAddress, UInt32 n)
		{
            string callingFunction = String.Format( "{0}({1}, {2}, {3})", Utils45.GetNameOfCallingFunction( "SendCommandMUPushSectionEepromDataSync" ), muChip, destinationAddress, n );
            SendCommandSync(() => { base.SendCommandMUPushSectionEepromData(muChip, destinationAddress, n); }, callingFunction, waitReadyPushEepromData, "waitReadyPushEepromData", 60, true, 2);

            SensorStateClass sc = SensorStateClassFromMuChip(muChip);
            if (sc == null)
            {
                return;
            }
            if (sc.MuEepromState != default(MuEepromState))
            {
                BaseMuException ex = new BaseMuException(String.Format("Eeprom state {0} reported while pushing section of '{1}'",sc.MuEepromState, GetUserFriendlyName(muChip)), BaseMuApplicationErrors.ReadWriteEerpomFailed);
                ex.ErrorSeverity = ErrorSeverity.Error;
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the chip cache, then fails on any non-default EEPROM state. Progress is
        /// reported only when no failure is raised.
        /// </summary>
        internal void SendCommandMURebuildCacheSync(MuChip muChip)
		{
			string callingFunction = string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("SendCommandMURebuildCacheSync"), muChip);
			SendCommandSync(() => { base.SendCommandMURebuildCache(muChip); }, callingFunction, waitReadyRebuildCache, "waitReadyRebuildCache", 60, true, 2);

		    SensorStateClass sc = SensorStateClassFromMuChip(muChip);
		    
            // A missing state entry skips the check, so progress is still reported.
            if (sc != null && sc.MuEepromState != default(MuEepromState))
            {
                BaseMuException ex = new BaseMuException(String.Format("Eeprom state {0} reported while rebuilding '{1}'",
                    sc.MuEepromState, GetUserFriendlyName(muChip)), BaseMuApplicationErrors.EepromMaintenanceFailed);
                ex.ErrorSeverity = ErrorSeverity.Error;
                throw ex;
            }
			Utils.ReportProgress(String.Format("The cache for '{0}' has been rebuild", GetUserFriendlyName(muChip)));
		}
        #endregion

        #region Sensor and touchdown sensor access
        internal void SendCommandMUHeadRotationStartCalibrationRunSync()
        {
            // tooBusy stays set for the whole calibration run, and the finally block clears it
            // even when the wait throws.
            tooBusy = true;
            try
            {
                string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMUHeadRotationStartCalibrationRunSync" );
                // Touchdown detection is switched off before the calibration run starts; nothing
                // here turns it back on.
                SendCommandMUEnableTouchdownDetection( false );
                // Allows up to 210 s for the calibration run to finish.
                SendCommandSync( () => { SendCommandMUHeadRotationStartCalibrationRun(); }, callingFunction, waitReadyCalibrationRun, "waitReadyCalibrationRun", 210, tsMuCommunication.TraceVerbose, 2 );
            }
            finally
            {
                tooBusy = false;
            }
        }


        UInt16 SendCommandMURetrieveTouchdownSensorADCSync()
        {
            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMURetrieveTouchdownSensorADCSync" );

            SendCommandSync(
                () =>
                {
                    this.SendCommandMURetrieveTouchdownSensorADC();
                }, callingFunction,
                waitReadyTouchdownSensorADC, "waitReadyTouchdownSensorADC",
                1,
                tsMuCommunication.TraceVerbose, 2 );

            // Returns the stored ADC count as it stands when the wait ends.
            return _lastSensorOutputADCount;
        }

        double SendCommandMUGetSensorOutput_AnalogSync( SensorOutput_Ana sensorOutput_Ana )
        {
            string callingFunction = Utils45.GetNameOfCallingFunction("SendCommandMUGetSensorOutput_AnalogSync");

            SendCommandSync(
                () =>
                {
                    this.SendCommandMUGetSensorOutput_Analog(sensorOutput_Ana);
                }, callingFunction,
                waitReadySensorOutputAnalog, "waitReadySensorOutputAnalog",
                1.5,
                tsMuCommunication.TraceVerbose, 2);

            // Returns the stored analog value for the requested output once the reply event has
            // fired.
            return _lastSensorOutputAnalog;
        }

        /// <summary>
        /// Returns nothing; the digital outputs are only available in whatever state the reply
        /// updates.
        /// </summary>
        void SendCommandMUGetSensorOutput_AllDigitalSync()
        {
            string callingFunction = Utils45.GetNameOfCallingFunction("SendCommandMUGetSensorOutput_AllDigitalSync");

            SendCommandSync(
                () =>
                {
                    this.SendCommandMUGetSensorOutput_AllDigital();
                }, callingFunction,
                waitReadySensorOutputDigital, "waitReadySensorOutputDigital",
                1, 
                tsMuCommunication.TraceVerbose, 2);
        }

        /// <summary>
        /// Waits 1 s for the test-pin reply; the result is not returned.
        /// </summary>
        void SendCommandMUGetTestPinSync()
        {
            string callingFunction = Utils45.GetNameOfCallingFunction("SendCommandMUGetTestPinSync");

            SendCommandSync(
                () =>
                {
                    this.SendCommandMUGetTestPin();
                }, callingFunction,
                waitReadyGetTestPin, "waitReadyGetTestPin",
                1,
                tsMuCommunication.TraceVerbose, 2);
        }

        int SendCommandMUGetShearHeightClampEncoderCounterSync()
        {
            string callingFunction = Utils45.GetNameOfCallingFunction( "SendCommandMUGetShearHeightClampEncoderCounterSync" );

            SendCommandSync(
                () =>
                {
                    this.SendCommandMUGetShearHeightClampEncoderCounter();
                }, callingFunction,
                waitReadyGetShearHeightClampEncoderCounter, "waitReadyGetShearHeightClampEncoderCounter",
                1,
                tsMuCommunication.TraceVerbose, 2 );

            // Returns ClampEncoderCounter as it stands once the wait ends.
            return ClampEncoderCounter;
		}
		#endregion

    }
	#endregion


}
