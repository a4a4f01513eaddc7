/*
 * Positions the Z axis onto a test surface and runs a rotational move with concentricity
 * correction, tracking each motion through event handles and latch flags. FindSurface picks one of
 * two search strategies: the touchdown sensor of the measurement unit, or the force sensor. The
 * force sensor search uses either a non-destructive PID force mode or a force limit. Both searches
 * set waitingForTouchdown before their relative Z move. That flag lets the move's wait loop treat
 * a touchdown or motion-abort event as a found surface instead of an error, and sets
 * SurfaceDetectedLatch, which HasTouchdownOccurred reads afterwards. The rotational move holds
 * syncObjectMachineMoving while it runs, clears waitingForTouchdown when it ends, and returns a
 * possibly recalibrated speed correction factor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard
    {
        /// <summary>
        /// Entry point for surface detection; the touchdown-sensor path is taken only when a
        /// measurement unit exists and reports a TD sensor, otherwise the force sensor path runs.
        /// </summary>
        public void FindSurface(TouchdownParameters touchdownParameters,
            CancellationToken cancellationToken)
        {
            // An abort already in progress or a zero landing force stops the search before any
            // axis moves.
            if (AbortInProgress)
                throw new AbortedException("Aborted while finding surface", SharedClassesApplicationErrors.Aborted);
            if (touchdownParameters.LandingForce == 0)
                throw new CoreCondorSigmaException(Resources.A_landing_force_of_0_is_unrealistic,
                    ApplicationErrors.UnrealisticLandingForce);

            // When the unit has no active sensor assembly, the shear parameter check is skipped
            // but the touchdown-sensor search still runs.
            if ((MeasurementUnit != null) && MeasurementUnit.HasTDSensor)
            {
                ISensorAssembly sensorModule = MeasurementUnit.ActiveSensorAssembly;
                if (sensorModule != null)
                {
                    // Validates the touchdown parameters against the active sensor's maximum
                    // value, passing its name for the error text.
                    touchdownParameters.AssertShearTouchdownParameters(sensorModule.MaxValue, sensorModule.Name);
                }
                FindSurfaceWithTouchdownSensor(touchdownParameters, cancellationToken);
            }
            else
            {
                FindSurfaceWithForceSensor(touchdownParameters, cancellationToken);
            }
        }

        /// <summary>
        /// Passes through to the measurement unit and throws a NullReferenceException naming the
        /// caller when no unit is present.
        /// </summary>
        public double GetClampDistanceCorrection()
        {
            if (MeasurementUnit == null)
            {
                throw new NullReferenceException(String.Format("{0}: should not be called without a MeasurementUnit present.", Utils45.GetNameOfCallingFunction()));
            }
            return MeasurementUnit.GetClampDistanceCorrection();
        }

        /// <summary>
        /// Same guard as GetClampDistanceCorrection, but returns the unit's current clamp distance.
        /// </summary>
        public double GetCurrentClampDistance()
        {
            if (MeasurementUnit == null)
            {
                throw new NullReferenceException(string.Format("{0}: should not be called without a MeasurementUnit present.", Utils45.GetNameOfCallingFunction()));
            }
            return MeasurementUnit.GetCurrentClampDistance();
        }

        /// <summary>
        /// Finds the surface using the force sensor; the Z move ends either when the force
        /// criterion stops the axis or when the full MaxDistanceFindSurface has been travelled.
        /// </summary>
        private void FindSurfaceWithForceSensor(TouchdownParameters touchdownParameters, 
            CancellationToken cancellationToken)
        {
            int step = 0;
            // Starts from the value reported back when the force limit was revoked and uses its
            // magnitude as the cap on landing speed.
            double forceLimitWorstCase = forceLimitUnlimitedAsReportedBackByEventForceLimitExceededRevoked;
            double landingSpeed = touchdownParameters.LandingSpeed;
            // Only the magnitude is capped and the sign (the direction) is kept: a speed of -0.002
            // with a cap of 0.001 becomes -1 * 0.001 = -0.001.
            if (Math.Abs(landingSpeed) > Math.Abs(forceLimitWorstCase))
            {
                landingSpeed = Math.Sign(landingSpeed) * forceLimitWorstCase;
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "limited landing speed to the sensor module's max landing speed ({0} [µm/s])",
                    1e+06 * landingSpeed));
            }

            MotionAxes zAxis = MotionAxes.Z;

            Trace.WriteLine("Find surface with force sensor " + String.Format("step {0}, Retrieving current position", ++step));
            
            // The start position is read with a fresh update so the travelled distance can be
            // measured afterwards and reported on failure.
            double currentZposition = LinearAxisGetPosition(zAxis, updateNowAndWait: true);

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}-pos: {1:F1} [µm]", 
                zAxis, 1e+06 * currentZposition));

            // Cancellation and abort are checked once more before the tool can touch anything.
            cancellationToken.ThrowIfCancellationRequested();
            if (AbortInProgress)
                throw new AbortedException(String.Format("Aborted while in {0}",
                    Utils45.GetNameOfCallingFunction()), SharedClassesApplicationErrors.Aborted);

            Trace.WriteLine("Find surface with force sensor " + String.Format("step {0}, Check for tool touching testpiece", ++step));
            // A force already above the landing force before moving means the tool rests on the
            // test piece, so the search cannot tell where the surface is.
            if (CurrentForce > touchdownParameters.LandingForce)
                throw new ToolTouchingTestPieceException("Force sensor reports touchdown before start");
            
            Utils.ReportProgress("Find surface with force sensor " + String.Format(CultureInfo.InvariantCulture, "step {0}, Moving towards surface", ++step));

            // When set, the touchdown latch check after the move is skipped, because the move
            // itself showed that the axis was stopped or limited.
            bool noSurfaceDetectedButThatIsOK = false;
            if (EnableNonDestructivePID)
            {
                Trace.WriteLine("Starting find surface by using non destructive test settings and PID " + touchdownParameters.ToString());
                double minDistance = touchdownParameters.MaxDistanceFindSurface;                
                // The force set value takes the opposite sign of the search distance: a
                // non-negative distance gives -LandingForce, and a negative distance gives
                // +LandingForce.
                double setValueForce = (minDistance >= 0 ? -touchdownParameters.LandingForce : touchdownParameters.LandingForce);

                ISensorAssembly measureInForceMode = CurrentlyActiveSensorAssembly;

                // The finally block turns non-destructive mode off even when the move throws, so
                // the PID setting does not carry over to later moves.
                try
                {
                    EnableNonDestructive(measureInForceMode.MaxValue, setValueForce, 0, isPullTest: false);
                    LinearAxisMoveRelative(MotionAxes.Z, minDistance, landingSpeed);
                    // If the axis ended short of the full search distance, the PID stopped it on
                    // the surface. For example, a start of 0, a limit of -100 µm and an end at -40
                    // µm give 40 < 100, so the flag is set.
                    if (Math.Abs(LinearAxisGetPosition(zAxis, updateNowAndWait: true) - currentZposition)
                        < Math.Abs(touchdownParameters.MaxDistanceFindSurface))
                    {
                        noSurfaceDetectedButThatIsOK = true;
                    }
                }
                finally
                {
                    DisableNonDestructive();
                }
            }
            else
            {
                // Force limit strategy: the move is cut off by the force limit, and the tool
                // protection limits are restored afterwards.
                Trace.WriteLine("Starting find surface by force limit settings" + touchdownParameters.ToString());
                Trace.WriteLine("Find surface with force sensor " + String.Format("step {0}, Setting the touchdown force limit (in z-direction)", ++step));
                SetForceLimit(touchdownParameters.LandingForce);
                // Reset before the move, so the wait in the finally block returns only on a signal
                // that arrives after this point, not on an earlier one.
                waitReadyRevokeForceLimit.Reset();
                try
                {
                    // Lets the move's wait loop accept a touchdown as the expected result instead
                    // of raising it as an error.
                    waitingForTouchdown = true;
                    LinearAxisMoveRelative(zAxis, touchdownParameters.MaxDistanceFindSurface, landingSpeed);
                }
                catch (ToolProtectionLimitExceededException e)
                {
                    Trace.WriteLine(e.Message);
                    noSurfaceDetectedButThatIsOK = true;
                }
                finally
                {
                    // Always restores the normal tool protection limits, then waits at most 1 s
                    // for confirmation that the force limit was revoked; a timeout, a cancellation
                    // or disposal throws from inside the finally block.
                    SetToolProtectionLimits(true, true, "Surface detection with force sensor has finished");
                    WaitForWaitHandle(waitReadyRevokeForceLimit, "waitReadyRevokeForceLimit", 1, cancellationToken);
                }
            }

            // In the remaining cases the move ran without a recognised stop, so the latched
            // touchdown flags decide whether the surface was found.
            if (!noSurfaceDetectedButThatIsOK)
            {
                // Message arguments are converted to µm (×1e6); argument 5 expresses the landing
                // force in gram-force, and argument 6 is the end position read afresh.
                if (!HasTouchdownOccurred())
                    throw new NoSurfaceDetectedException(String.Format(CultureInfo.InvariantCulture,
                        Resources.F7_Could_not_detect_surface_when_moving,
                        1e+06 * touchdownParameters.MaxDistanceFindSurface, //0
                        1e+06 * currentZposition, //1
                        1e+06 * landingSpeed, //2
                        zAxis, //3
                        touchdownParameters.LandingForce, //4
                        touchdownParameters.LandingForce/SiUnitsBase.NewtonPerGramForce, //5
                        1e+06*LinearAxisGetPosition(zAxis, updateNowAndWait: true) //6 
                        ));
            }

            Trace.WriteLine("Find surface with force sensor " + String.Format("step {0}, finished", ++step));
        }

        /// <summary>
        /// Waits for one handle but also wakes on cancellation or disposal; timeoutTime is in
        /// seconds and a timeout throws ApplicationTimeoutException.
        /// </summary>
        private void WaitForWaitHandle(WaitHandle waitHandle, string nameofWaitHandle, double timeoutTime, 
            CancellationToken cancellationToken)
        {
            // The list order fixes the index meanings tested below: 0 is the awaited handle, 1 is
            // the cancellation token, and 2 is eventDisposing.
            List<WaitHandle> waitHandles = new List<WaitHandle>()
            {
                waitHandle,
                cancellationToken.WaitHandle,
                eventDisposing
            };

            int indexOfTriggeredEvent = WaitHandle.WaitAny(waitHandles.ToArray(), TimeSpan.FromSeconds(timeoutTime));

            if (indexOfTriggeredEvent == (int)WaitHandle.WaitTimeout)
            {
                // timeout
                throw new UtilsManaged.ApplicationTimeoutException(String.Format(CultureInfo.InvariantCulture,
                    "Timeout while waiting for {0}, after {1:F1} [s]", nameofWaitHandle, timeoutTime));
            }
            
            // Index 0 is the normal completion, so the method simply returns.
            if (indexOfTriggeredEvent == 0)
            {
                // do nothing
            }
            else if (indexOfTriggeredEvent == waitHandles.Count - 2)
            {
                // cancelled
                throw new DisposingException("Cancelled while waiting for " + nameofWaitHandle );
            }
            else if (indexOfTriggeredEvent == waitHandles.Count - 1)
            {
                // disposing
                throw new DisposingException("Disposed while waiting for " + nameofWaitHandle);
            }
            else
            {
                throw new ErrorWhileExecutingException($"Error while waiting for {nameofWaitHandle}", 
                    ApplicationErrors.ExpectingAnAnswer);
            }
        }

        /// <summary>
        /// The board's own latch is checked first, then the measurement unit's latch; without a
        /// unit only the board latch counts.
        /// </summary>
        public bool HasTouchdownOccurred()
        {
            if (SurfaceDetectedLatch)
            {
                return true;
            }
            if (MeasurementUnit == null)
            {
                return false;
            }
            return MeasurementUnit.SurfaceDetectedLatch;
        }

        /// <summary>
        /// Builds touchdown parameters from plain values and calls the touchdown-sensor search
        /// directly, so the abort, zero-force and shear-parameter checks of FindSurface are not
        /// applied.
        /// </summary>
        public void MoveToSurfaceWithTDDetection(double landingForce, double landingSpeed, double maxDistance, CancellationToken cancellationToken)
        {
            TouchdownParameters touchdownParameters = new TouchdownParameters { LandingForce = landingForce, LandingSpeed = landingSpeed, MaxDistanceFindSurface = maxDistance };
            FindSurfaceWithTouchdownSensor(touchdownParameters, cancellationToken);
        }

        /// <summary>
        /// Finds the surface with the measurement unit's touchdown sensor, then applies the Z axis
        /// hysteresis moves.
        /// </summary>
        private void FindSurfaceWithTouchdownSensor(TouchdownParameters touchdownParameters, 
            CancellationToken cancellationToken)
        {
            // Records whether detection is currently enabled, so the finally block turns it off
            // only when this method turned it on and did not turn it off again itself.
            bool touchdownDetectionSet = false;
            int step = 0;
            try
            {
                // Default speed cap, used when no measurement unit or active sensor assembly
                // supplies MaxLandingSpeed.
                double forceLimitWorstCase = forceLimitUnlimitedAsReportedBackByEventForceLimitExceededRevoked;
                if (MeasurementUnit != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (AbortInProgress)
                        throw new AbortedException(String.Format("Aborted while in {0}",
                            Utils45.GetNameOfCallingFunction()), SharedClassesApplicationErrors.Aborted);
                    
                    Utils.ReportProgress("Find surface with touchdown sensor " + String.Format("step {0}, unclamping the tool", ++step));
                    // The tool is unclamped before the search; the hysteresis moves further down
                    // still run with the clamp off.
                    MeasurementUnit?.ClampTool(false);
                    
                    if (AbortInProgress)
                        throw new AbortedException(String.Format("Aborted while in {0}",
                            Utils45.GetNameOfCallingFunction()), SharedClassesApplicationErrors.Aborted);

                    Trace.WriteLine("Find surface with touchdown sensor " + String.Format("step {0}, Setting the touchdown force limit (in z-direction)", ++step));
                    // The event is reset before the limit is armed, so a later WaitOne(0) reports
                    // only a touchdown from this search.
                    touchdownEvent.Reset();
                    MeasurementUnit.SetTouchdownForceLimit(touchdownParameters.LandingForce);

                    Trace.WriteLine("Find surface with touchdown sensor " + String.Format("step {0}, Enable touchdown detection", ++step));
                    MeasurementUnit.EnableTouchdownDetection(true);
                    touchdownDetectionSet = true;

                    // Clears the unit's latch so that HasTouchdownOccurred after the move reflects
                    // only this search.
                    MeasurementUnit.SurfaceDetectedLatch = false;
                    ISensorAssembly sensorModule = MeasurementUnit.ActiveSensorAssembly;
                    if (sensorModule != null)
                    {
                        forceLimitWorstCase = sensorModule.MaxLandingSpeed;
                    }
                }

                double landingSpeed = touchdownParameters.LandingSpeed;
                // Magnitude capped with the sign kept, as in the force sensor path, but here the
                // cap is the sensor module's MaxLandingSpeed when one is present.
                if (Math.Abs(landingSpeed) > Math.Abs(forceLimitWorstCase))
                {
                    landingSpeed = Math.Sign(landingSpeed) * forceLimitWorstCase;
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                        "limited landing speed to the sensor module's max landing speed ({0} [µm/s])",
                        1e+06 * landingSpeed));
                }

                MotionAxes zAxis = MotionAxes.Z;

                Trace.WriteLine("Find surface with touchdown sensor " + String.Format("step {0}, Retrieving current position", ++step));
                double currentZposition = LinearAxisGetPosition(zAxis, updateNowAndWait: true);

                cancellationToken.ThrowIfCancellationRequested();
                if (AbortInProgress)
                    throw new AbortedException(String.Format("Aborted while in {0}",
                        Utils45.GetNameOfCallingFunction()), SharedClassesApplicationErrors.Aborted);

                Utils.ReportProgress("Find surface with touchdown sensor " + String.Format(CultureInfo.InvariantCulture, "step {0}, Moving towards surface from {1:F1} [µm]",++step,1e+06*currentZposition));

                // An event already set before the move means the sensor triggered while at rest,
                // so the tool is on the test piece.
                if ((touchdownEvent != null) && touchdownEvent.WaitOne(0))
                {
                    throw new ToolTouchingTestPieceException(Resources.Touchdown_sensor_reports_touchdown_before_start);
                }
                // Set just before the move so that the move's wait loop latches the touchdown
                // instead of throwing.
                waitingForTouchdown = true;
                LinearAxisMoveRelative(zAxis, touchdownParameters.MaxDistanceFindSurface, landingSpeed);

                // If the full distance was travelled without a latched touchdown, the search
                // fails; the arguments are the same as in the force sensor error.
                if (!HasTouchdownOccurred())
                    throw new NoSurfaceDetectedException(String.Format(CultureInfo.InvariantCulture,
                        Resources.F7_Could_not_detect_surface_when_moving,
                        1e+06 * touchdownParameters.MaxDistanceFindSurface, //0
                        1e+06 * currentZposition, //1
                        1e+06 * landingSpeed, //2
                        zAxis, //3
                        touchdownParameters.LandingForce, //4
                        touchdownParameters.LandingForce/SiUnitsBase.NewtonPerGramForce, //5
                        1e+06*LinearAxisGetPosition(zAxis, updateNowAndWait: true) //6 
                        ));

                cancellationToken.ThrowIfCancellationRequested();
                if (AbortInProgress)
                    throw new AbortedException(String.Format("Aborted while in {0}",
                        Utils45.GetNameOfCallingFunction()), SharedClassesApplicationErrors.Aborted);

                Trace.WriteLine("Find surface with touchdown sensor " + String.Format("step {0}, disable touchdown detection", ++step));
                // Detection is turned off once the surface is found, so the hysteresis moves that
                // follow can run without triggering it.
                MeasurementUnit.EnableTouchdownDetection(false);
                touchdownDetectionSet = false;
                
                if (AbortInProgress)
                    throw new AbortedException(String.Format("Aborted while in {0}",
                        Utils45.GetNameOfCallingFunction()), SharedClassesApplicationErrors.Aborted);

                // LinearAxes is indexed relative to X, so Z - X selects the Z axis entry.
                var axisZ = LinearAxes[(int)(MotionAxes.Z - MotionAxes.X)];
                // Each compensation move runs only for a non-zero setting: first HysteresisDown as
                // given, then HysteresisUp in the opposite direction, both at SpeedToShearHeight.
                if (Math.Abs( axisZ.HysteresisDown ) > 0)
                {
                    Utils.ReportProgress("Find surface with touchdown sensor " + String.Format("step {0}, hysteresis and backlash compensation: moving down (an axis specific distance) while clamp still off", ++step));
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Compensate for hysteresis, {0} [µm] in {1}-direction",1e+06 * axisZ.HysteresisDown, zAxis));
                    LinearAxisMoveRelative(MotionAxes.Z, axisZ.HysteresisDown, SpeedToShearHeight);
                }
                if (Math.Abs( axisZ.HysteresisUp) > 0)
                {
                    Utils.ReportProgress("Find surface with touchdown sensor " + String.Format("step {0}, hysteresis and backlash compensation: moving up (an axis specific distance) while clamp still off", ++step));
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Compensate for hysteresis, {0} [µm] in opposite {1}-direction",1e+06 * axisZ.HysteresisUp, zAxis));
                    LinearAxisMoveRelative(MotionAxes.Z, -axisZ.HysteresisUp, SpeedToShearHeight);
                }
            }
            finally
            {
                // Runs on every exit path, including exceptions, so detection is never left
                // enabled by a failed search.
                if (touchdownDetectionSet)
                {
                    Trace.WriteLine("Find surface with touchdown sensor " + String.Format("step {0}, disable touchdown detection", ++step));
                    MeasurementUnit?.EnableTouchdownDetection(false);
                }
                Trace.WriteLine("Find surface with touchdown sensor " + String.Format("step {0}, finished", ++step));
            }
        }

        /// <summary>
        /// Returns the largest of three values; because comparisons with NaN are false, a NaN in v2
        /// or v3 is ignored, while a NaN in v1 is returned.
        /// </summary>
        private static double Max(double v1, double v2, double v3)
        {
            double max = v1;
            if (max < v2)
                max = v2;
            if (max < v3)
                max = v3;
            return max;
        }

        /// <summary>
        /// Check whether a position is in the work area
        /// </summary>
        protected void AssertWorkArea(PositionWithEnabledAxes position)
        {
            // Each enabled axis is checked on its own, with NaN rejected before the axis range
            // check; axes that are not enabled are not checked at all, even when their coordinate
            // is NaN.
            if (position.MoveX)
            {
                if (Double.IsNaN(position.x))
                {
                    throw new ArgumentException("position.x == double.NaN");
                }
                LinearAxes[0].AssertWorkArea(position.x);
            }

            if (position.MoveY)
            {
                if (Double.IsNaN(position.y))
                {
                    throw new ArgumentException("position.y == double.NaN");
                }
                LinearAxes[1].AssertWorkArea(position.y);
            }

            if (position.MoveZ)
            {
                if (Double.IsNaN(position.z))
                {
                    throw new ArgumentException("position.z == double.NaN");
                }
                LinearAxes[2].AssertWorkArea(position.z);
            }
        }

        /// <summary>
        /// Moves the rotational axis by distanceInDegrees with concentricity correction, waits for
        /// the end of the move or for a stopping event, and returns the speed correction factor:
        /// the input factor, or the one read back after a calibration.
        /// </summary>
        protected double RotationalAxisMoveRelativeWithConcentricityCorrection(double distanceInDegrees,
            double rotationalSpeedInDegreesPerSecIn, BaseXYVector ccParams, double rotSpdCorrFactor, bool doCalibration)
        {
            var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}(distance: {1:F2}°, speed: {2:F2}[°/s])", 
                nameOfCallingFunction,
                distanceInDegrees, rotationalSpeedInDegreesPerSecIn));

            // Throws when the controller software is older than the version required for
            // concentricity correction.
            CheckSoftwareVersion(minimumVersionHookConcentricyCorrection, throwExceptionOnFailure: true, 
                operation: nameof(RotationalAxisMoveRelativeWithConcentricityCorrection));

            // A positive speed is required, because it is the divisor in the move time calculation
            // below.
            if (rotationalSpeedInDegreesPerSecIn <= 0)
                throw new ArgumentOutOfRangeException("rotationalSpeedInDegreesPerSecIn", "<= 0");

            double rotationalSpeedInDegreesPerSec = rotationalSpeedInDegreesPerSecIn;
            // In slow speed mode the provider may lower the requested speed, and the lowered value
            // is then used for both the command and the timeout.
            if (slowSpeedModeProvider != null && slowSpeedModeProvider.SlowSpeedModeEnabled)
                rotationalSpeedInDegreesPerSec = slowSpeedModeProvider.LimitRotationalVelocityIfSlowSpeedMode(rotationalSpeedInDegreesPerSecIn);

            if (AbortInProgress)
                throw new AbortedException("Aborted while moving. " + reasonMotionAborted,
                    SharedClassesApplicationErrors.AbortedWhileMoving);

            // Return value; it keeps the input factor unless the calibration readback in the
            // finally block replaces it.
            double rspccf = rotSpdCorrFactor;
            // The rotational motion is taken from the first linear axis entry, whose
            // ready-positioning handle ends the wait.
            var axisRot = LinearAxes[0];

            // Waits up to 3000 ms for any other move holding the lock; if the lock is not
            // obtained, the error below is thrown.
            if (Monitor.TryEnter(syncObjectMachineMoving, 3000))
            {
                try
                {
                    MachineMoving = true;

                    // The array order sets the event ids used below: 0 disposing, 1 motion abort,
                    // 2 touchdown, 3 and 4 tool protection from the TD and force sensors, 5
                    // overload, 6 end of test, 7 positioning ready.
                    var waitHandles = new EventWaitHandle[]
                    {
                        eventDisposing, //0
                        motionAbortEvent,
                        touchdownEvent,
                        toolprotectFromTouchdownSensorEvent,
                        toolprotectFromForceSensorEvent,
                        forceSensorOverloadEvent,
                        endOfTestEvent, //6 this event is reset at the start of executing a command (so not waiting for another move)
                                         // break only sets it (so stops the move in progress)
                        axisRot.WaitReadyPositioning //7
                    };

                    // Expected duration in seconds, for example 90° at 30 °/s gives 3 s, which
                    // CalculateTimeoutTime turns into the wait limit.
                    var timeToMoveSeconds = Math.Abs(distanceInDegrees / rotationalSpeedInDegreesPerSec);
                    var timeoutTime = CalculateTimeoutTime(timeToMoveSeconds);

                    SurfaceDetectedLatch = false; // do not imply all functions reaching a touchdown

                    // All handles are reset before any command is sent, so a signal left from an
                    // earlier move cannot end this wait at once.
                    foreach (var waitHandle in waitHandles)
                    {
                        waitHandle.Reset();
                    }

                    if (doCalibration)
                    {
                        SendCommandMUAndMotionPrepareCalibration(doCalibration);
                    }

                    // A non-positive factor is not sent; the controller keeps its current one.
                    if (rotSpdCorrFactor > 0)
                    {
                        //Send rotational velocity correction factor to X-axis now, 
                        //the factor was already sent to the Z-axis
                        SendCommandMUAndMotionSetRotationalVelocityCorrectionFactor(rotSpdCorrFactor);
                    }

                    SendCommandMUAndMotionMoveRelPositionRotationalWithConcentricityCorrection(distanceInDegrees,
                        rotationalSpeedInDegreesPerSec, ccParams);

                    int eventThatTriggeredId;

                    eventThatTriggeredId = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(timeoutTime));

                    // On timeout the raw position is logged and the machine is aborted before
                    // throwing, so the axis does not keep moving unattended.
                    if (eventThatTriggeredId == (int)WaitHandle.WaitTimeout)
                    {
                        // timeout
                        var p = GetPositionRaw();

                        var s = String.Format(CultureInfo.InvariantCulture,
                            "Timeout after {0:F0} [ms] while moving; now at {1}.",
                            1000 * timeoutTime, p);
                        Trace.WriteLine(nameOfCallingFunction + ": " + s);
                        Abort();

                        throw new UtilsManaged.ApplicationTimeoutException(s);
                    }
                    else if (eventThatTriggeredId == 0)
                    {
                        throw new DisposingException(
                            String.Format("Disposed when executing {0}()", nameOfCallingFunction));
                    }
                    else if (eventThatTriggeredId == 1)
                    {
                        // A motion abort while searching for a touchdown is the expected stop, so
                        // the latch is set and the method returns normally.
                        if (waitingForTouchdown)
                        {
                            // touchdown, allowed during touchdown
                            Trace.WriteLine("motionAbortEvent/touchdown");
                            SurfaceDetectedLatch = true;
                        }
                        else
                        {
                            Trace.WriteLine("motionAbortEvent");
                            throw new AbortedException("Aborted while moving. " + reasonMotionAborted,
                                SharedClassesApplicationErrors.AbortedWhileMoving);
                        }
                    }
                    else if (eventThatTriggeredId == 2)
                    {
                        Trace.WriteLine(Utils.Timestamp + " touchdownEvent");

                        // Same rule as for the motion abort: a touchdown is accepted only while
                        // waitingForTouchdown is set, and is an error otherwise.
                        if (waitingForTouchdown)
                        {
                            // touchdown, allowed during touchdown
                            SurfaceDetectedLatch = true;
                        }
                        else
                        {
                            Trace.WriteLine(Utils.Timestamp + " " + Utils45.GetNameOfCallingFunction() + " unexpected touchdown is now (20200715) an exception");
                            throw new ToolProtectionLimitExceededException("Vectored move aborted because the force exceeded the touchdown limit (TD sensor)");
                        }
                    }
                    else if (eventThatTriggeredId == 3)
                    {
                        Trace.WriteLine("toolprotectFromTouchdownSensorEvent");
                        throw new ToolProtectionLimitExceededException("Vectored move aborted because the force exceeded the tool protection limit (TD sensor)");
                    }
                    else if (eventThatTriggeredId == 4)
                    {
                        Trace.WriteLine("toolprotectFromForceSensorEvent");
                        throw new ToolProtectionLimitExceededException("Vectored move aborted because the force exceeded the tool protection limit (force sensor)");
                    }
                    else if (eventThatTriggeredId == 5)
                    {
                        Trace.WriteLine("forceSensorOverloadEvent");
                        throw new SensorOverloadException("Vectored move aborted because of a force sensor overload");
                    }
                    else if (eventThatTriggeredId == 6)
                    {
                        // End of test stops the move but is not an error, so the method returns
                        // normally.
                        Trace.WriteLine("endOfTestEvent");
                    }
                    else if (eventThatTriggeredId == 7)
                    {
                        if (tsTesterPositioningCommands.TraceVerbose)
                            Trace.WriteLine("waitReadyPositioningComposed");
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("event with id {0} causes this function to continue", eventThatTriggeredId));
                    }
                }
                finally
                {
                    // Cleared on every exit, so later moves treat a touchdown as an error again.
                    waitingForTouchdown = false;

                    MachineMoving = false;

                    // The nested finally releases the lock even if reading the calibrated factor
                    // throws.
                    try
                    {
                        if (doCalibration)
                        {
                            // update rspccf
                            rspccf = SendCommandMUAndMotionGetRotationalVelocityCorrectionFactorSync();
                        }
                    }
                    finally
                    {
                        Monitor.Exit(syncObjectMachineMoving);
                    }
                }
            }
            else
            {
                // do not allow another move something just happened to the thing we want to move
                // the other move has started, while we should not do anything
                throw new CoreCondorSigmaException(
                    String.Format(CultureInfo.InvariantCulture,
                        "Already handling another move command. Waited {0:F1} [s]. May happen when clicking a button while busy",
                        3),
                    ApplicationErrors.AlreadyHandlingAnotherMoveCommand)
                {
                    ErrorSeverity = ErrorSeverity.Error
                };
            }
            // Reached only when the move finished without an exception.
            return rspccf;
        }
        /// <summary>
        /// Sends the factor to the X axis only when it is positive; zero or negative values are
        /// ignored without an error.
        /// </summary>
        public void SetRotationalVelocityCorrectionFactor(double rotSpdCorrFactor)
        {
            if (rotSpdCorrFactor > 0)
            {
                //Send rotational velocity correction factor to X-axis now, 
                //the factor was already sent to the Z-axis
                SendCommandMUAndMotionSetRotationalVelocityCorrectionFactor(rotSpdCorrFactor);
            }
        }

    }
}
