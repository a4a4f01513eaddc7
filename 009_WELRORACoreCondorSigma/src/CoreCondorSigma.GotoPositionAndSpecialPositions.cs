/*
 * Drives the machine's linear and rotational axes to absolute or relative targets and holds a
 * block of change-notifying device and IO properties. Public entry points read the current raw
 * position, build a PositionWithEnabledAxes whose flags select the axes to move, derive per-axis
 * velocities and pass them to the private GotoPosition. GotoPosition orders the moves: when the
 * target Z is greater than the current Z, P and XY move before Z; otherwise Z moves first. XY then
 * either runs as one simultaneous multi-axis move or axis by axis after the optional concentricity
 * correction. Named special positions are looked up by name, driven to at the user maximum
 * velocity and then re-evaluated against the new position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections;

namespace WELRORA.CoreCondorSigma
{
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Globalization;
    using System.Threading;

    using WELRORA.AutoFocus.Models;
    using WELRORA.AutoFocusService;
    using WELRORA.BaseClasses;
    using WELRORA.BridgeInterfaces;
    using WELRORA.Calibration;
    using WELRORA.CameraManagementService;
    using WELRORA.CameraService.UI;
    using WELRORA.CondorSigma;
    using WELRORA.EasyJoysticks;
    using WELRORA.ImageStoreImpl;
    using WELRORA.LeadframeDatastructures;
    using WELRORA.LightCurtain;
    using WELRORA.LightCurtain.ServiceUI;
    using WELRORA.MoveApi;
    using WELRORA.SecsGemUsingFabLink;
    using WELRORA.SharedClasses;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    using WELRORA.TesterInterface;
    using WELRORA.SigmaInterfaces;


    public sealed partial class CoreCondorSigma : Motherboard, ITester

    {
        /// <summary>
        /// Takes the simultaneous path only when three things hold: the caller asks for it, the
        /// setting allows it and both X and Y are enabled. That path skips concentricity correction
        /// here. Otherwise X and then Y are commanded one after the other, using the corrected
        /// target and current coordinates.
        /// </summary>
        private void GotoPositionXY(
            in PositionWithEnabledAxes targetPosition,
            in Position currentPosition,
            in Velocity velocity,
            bool xySimultanously)
        {
            if (xySimultanously && Settings.Default.MoveMultipleAxesSimultanously && targetPosition.MoveX && targetPosition.MoveY)
            {
                // The copy keeps x, y and their flags but clears Z and P, because GotoPosition
                // already handles Z and P in its own order around this call.
                PositionWithEnabledAxes positionOnlyXY = new PositionWithEnabledAxes(targetPosition)
                {
                    MoveZ = false,
                    MoveP = false
                };

                GotoPositionMultipleAxesSimultanously(positionOnlyXY, currentPosition, velocity);

                return;
            }

            // Both outputs equal the inputs unless the stage, the sensor and the target flag all
            // call for correction.
            ApplyConcentricityCorrectionIfNeeded(targetPosition, currentPosition, out PositionWithEnabledAxes correctedTargetPosition, out Position correctedCurrentPosition);

            if (correctedTargetPosition.MoveX)
            {
                LinearAxisMoveAbsolute(MotionAxes.X, correctedTargetPosition.x, correctedCurrentPosition.x, velocity.x, true, false);
            }

            // Reads MoveY from the uncorrected target. The corrected copy is either the same
            // object or is built with the same MoveX and MoveY flags, so both give the same
            // answer.
            if (targetPosition.MoveY)
            {
                LinearAxisMoveAbsolute(MotionAxes.Y, correctedTargetPosition.y, correctedCurrentPosition.y, velocity.y, true, false);
            }
        }

        /// <summary>
        /// Waits for a fresh position reading, then moves X and Y together in one straight line at
        /// the given path speed. p is copied, but MoveP and MoveZ are false, so P and Z stay where
        /// they are.
        /// </summary>
        public void GotoPositionXYOnlyAndSimultanously(Position targetPosition, double speed)
        {
            Position currentPosition = GetPositionRaw(updateNowAndWait: true);

            PositionWithEnabledAxes positionOnlyXY = new PositionWithEnabledAxes()
            {
                x = targetPosition.x,
                y = targetPosition.y,
                p = targetPosition.p,
                MoveX = true,
                MoveY = true,
                MoveZ = false,
                MoveP = false
            };

            // Splits the path speed by direction. Example: from (0,0) to (3,4) at speed 10, the
            // length is 5, giving 6 on X and 8 on Y, so both axes arrive together.
            Velocity velocity = SpeedToVelocityXY(targetPosition, currentPosition, speed);

            GotoPositionMultipleAxesSimultanously(positionOnlyXY, currentPosition, velocity);
        }

        /// <summary>
        /// Uses maxVelocityUser. The single-argument GotoPosition(Position) uses
        /// maxVelocityWhileTesting instead.
        /// </summary>
        public void GotoPositionMaxSpeed(Position targetPosition)
        {
            GotoPosition(targetPosition, maxVelocityUser);
        }

        public void GotoPositionMaxSpeed(PositionWithEnabledAxes targetPosition)
        {
            GotoPosition(targetPosition, maxVelocityUser);
        }

        public void GotoPosition(Position position)
        {
            GotoPosition(position, maxVelocityWhileTesting);
        }

        /// <summary>
        /// Waits for a fresh reading only when concentricity correction is requested, because the
        /// corrected frame is computed from the current coordinates. xySimultanously is false, so
        /// this route always moves X and Y one after the other.
        /// </summary>
        public void GotoPosition(PositionWithEnabledAxes targetPosition, Velocity velocity)
        {
            var position = GetPositionRaw(updateNowAndWait: targetPosition.ApplyConcentricityCorrection);
            GotoPosition(targetPosition, position, velocity, false);
        }

        private void GotoPosition(
            in PositionWithEnabledAxes targetPosition,
            in Position currentPosition,
            in Velocity velocity,
            bool xySimultanously)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}(targetPosition: {1}, currentPosition: {2}, velocity: {3})", Utils45.GetNameOfCallingFunction(), targetPosition, currentPosition, velocity));


            // The abort flag is checked once, on entry. An abort set during the individual axis
            // moves is not seen by this check.
            if (AbortInProgress) { throw new AbortedException("Aborted while positioning", SharedClassesApplicationErrors.Aborted); }

            if (targetPosition.MoveZ)
            {
                // Example: current z 2, target z 5 goes P, XY, then Z. Current z 5, target z 2
                // goes Z first, then P and XY. Equal z falls into the Z-first branch.
                if (targetPosition.z > currentPosition.z)
                {
                    if (targetPosition.MoveP)
                    {
                        GotoPositionP(targetPosition, velocity);
                    }
                    GotoPositionXY(targetPosition, currentPosition, velocity, xySimultanously);

                    // With MoveZOnlyIfLower set, the Z move for a greater target is dropped, and
                    // only the homing state of Z is checked.
                    if (!targetPosition.MoveZOnlyIfLower)
                    {
                        LinearAxisMoveAbsolute(MotionAxes.Z, targetPosition.z, currentPosition.z, velocity.z, true, false);
                    }
                    else
                    {
                        CheckMustbeHomed(MotionAxes.Z);
                    }
                }
                else
                {
                    // A target Z that is lower or equal is always driven, even when
                    // MoveZOnlyIfLower is set, and it runs before any P or XY motion.
                    LinearAxisMoveAbsolute(MotionAxes.Z, targetPosition.z, currentPosition.z, velocity.z, true, false);
                    if (targetPosition.MoveP)
                    {
                        GotoPositionP(targetPosition, velocity);
                    }
                    GotoPositionXY(targetPosition, currentPosition, velocity, xySimultanously);
                }
            }
            else
            {
                // Z is disabled, so P and XY move using the current position unchanged.
                if (targetPosition.MoveP)
                {
                    GotoPositionP(targetPosition, velocity);
                }
                GotoPositionXY(targetPosition, currentPosition, velocity, xySimultanously);
            }
        }

        /// <summary>
        /// A PositionWithEnabledAxes keeps its own axis flags. A plain Position is wrapped through
        /// the PositionWithEnabledAxes copy constructor before the move.
        /// </summary>
        public void GotoPosition(Position position, Velocity velocity)
        {
            if (position is PositionWithEnabledAxes)
            {
                GotoPosition(position as PositionWithEnabledAxes, velocity);
            }
            else
            {
                GotoPosition(new PositionWithEnabledAxes(position), velocity);
            }
        }

        /// <summary>
        /// Distance is in metres, speed in m/s and angle in degrees, which is why the trace
        /// multiplies by 1E6 and 1000. X, Y and the derived target share one straight-line move.
        /// </summary>
        public void MoveRelativeXY(double distance, double speed, double angle)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}(distance = {1:F1} [µm], speed = {2:F3} [mm/s], angle = {3:F1} [°])", Utils45.GetNameOfCallingFunction(), 1E6 * distance, 1000 * speed, angle));

            // Uses the cached reading without waiting, so the relative target is based on the last
            // known position.
            var currentPosition = GetPositionRaw(updateNowAndWait: false);

            // An angle of 0 moves purely along +Y. An angle of 90 moves along X by sign times
            // distance.
            var targetPositionWithEnabledAxes = DistanceAngleToPositionWithEnabledAxesXY(distance, angle, currentPosition);

            // Velocity components are magnitudes; direction comes from the target coordinates.
            // Example: speed 0.01 at 30 degrees gives x 0.005 and y about 0.00866.
            var velocity = SpeedAngleToVelocityXY(speed, angle);

            GotoPositionMultipleAxesSimultanously(targetPositionWithEnabledAxes, currentPosition, velocity);
        }

        /// <summary>
        /// Z travels proportionally so that it finishes with XY. Example: a distance of 100 µm at
        /// speedXY 1 mm/s and speedZ 0.5 mm/s gives a distanceZ of 50 µm. speedXY must be non-zero,
        /// because it is the divisor of the ratio.
        /// </summary>
        public void MoveRelativePELVILIA(double distance, double speedXY, double speedZ, double angle)
        {
            var currentPosition = GetPositionRaw(updateNowAndWait: false);

            double distanceZ = (speedZ / speedXY) * distance;

            var targetPositionWithEnabledAxes = DistanceAngleToPositionWithEnabledAxesXY(distance, angle, currentPosition);
            targetPositionWithEnabledAxes.z = currentPosition.z + distanceZ;
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}(distance X/Y = {1:F1} [µm], distance Z = {2:F1} [µm], speedXY = {3:F3} [mm/s], speedZ = {4:F3} [mm/s], angle = {5:F1} [°])", Utils45.GetNameOfCallingFunction(), 1E6 * distance,
                1E6 * distanceZ, 1000 * speedXY, 1000 * speedZ, angle));
            // The XY helper leaves Z disabled, so Z has to be enabled explicitly here for the
            // combined move.
            targetPositionWithEnabledAxes.MoveZ = true;

            var velocity = SpeedAngleToVelocityXY(speedXY, angle);
            // SpeedAngleToVelocityXY always returns z = 0, so the Z speed has to be filled in
            // afterwards.
            velocity.z = speedZ;
            GotoPositionMultipleAxesSimultanously(targetPositionWithEnabledAxes, currentPosition, velocity);
        }

        /// <summary>
        /// Lowers Z by the shear height minus a clamp correction, relative to the current Z. The
        /// correction is queried only while the tool is clamped and is zero otherwise.
        /// </summary>
        public void MoveToTestHeightWithClampDistanceCorrection(double shearHeight, double speed)
        {
            double clampDistanceCorrection = 0.0;
            if (MeasurementUnit.ToolClamped)
            {
                clampDistanceCorrection = GetClampDistanceCorrection();
                // A negative correction aborts before any motion starts, rather than raising the
                // effective test height.
                if (clampDistanceCorrection < 0.0)
                {
                    throw new AbortedException(String.Format("Aborted because of ClampDistanceCorrection < 0 ({0})", clampDistanceCorrection), SharedClassesApplicationErrors.AbortedWhilePositioning);
                }
            }

            // Example: a shear height of 50 µm with a correction of 20 µm gives 30 µm, so Z then
            // moves by -30 µm.
            double correctedShearHeight = shearHeight - clampDistanceCorrection;

            Utils.ReportProgress(String.Format(CultureInfo.InvariantCulture, "{0}, correctedShearHeight: {1:0.0} [µm] = ShearHeight ({2:0.0} [µm]) - ClampDistanceCorrection ({3:0.0} [µm])", 
                Utils45.GetNameOfCallingFunction(), 1E6 * correctedShearHeight, 1E6 * shearHeight, 1E6 * clampDistanceCorrection));

            // assumption: moveTest is called from the current positon
            if (correctedShearHeight != 0.0)
            {
                if (HasExternalMotionPlatform())
                {
                    // Some time is needed between the clampdistance correction via console command ".test" and a touchdown execution.
                    // I did not find the reason for that and the simplest solution seemed to be putting a delay here.
                    // If there is an external motion platform (this can be the WLR) therefore wait 500 ms.
                    Thread.Sleep(TimeSpan.FromSeconds(0.5));
                }

                // The height is negated, so a positive corrected height moves Z in the negative
                // direction from wherever it currently stands.
                LinearAxisMoveRelative(LinearAxis.Z, -correctedShearHeight, speed);
            }
        }


        public void MoveToStartPositionTouchdownTest()
        {
            Utils.ReportProgress("Move to sensor specific start position touchdown test");

            // A missing assembly, sensor or serial number all end in the same exception below.
            string sensorSerialNumber = CurrentlyActiveSensorAssembly?.Sensor?.SerialNumber;
            if (string.IsNullOrEmpty(sensorSerialNumber))
            {
                throw new CoreCondorSigmaException("cannot find a 'touchdown test position' for the currently active sensor assembly (it has no serial number)", ApplicationErrors.NoSensorSerialNumberAssociatedWithThisSensorAssembly);
            }

            // The result of GetSensorSpecificInfo is dereferenced directly. Only the stored
            // position itself is checked for null or default.
            BasePELVILIAVector sensorSpecificPosition = MachineParameters.GetSensorSpecificInfo(sensorSerialNumber).TouchdownTestPosition;
            if (sensorSpecificPosition == null || sensorSpecificPosition.IsDefault())
            {
                throw new CoreCondorSigmaException("The sensor with serial number '" + sensorSerialNumber + "' has no 'touchdown test position' defined", ApplicationErrors.NoTouchdowntestPositionAssociatedWithThisSensor);
            }
            // Moves to the stored position using the Z of the park position as the fly height.
            GotoPositionWithFlyHeight(new PositionWithEnabledAxes(sensorSpecificPosition), AbsPositionPark.z, true);
        }


        /// <summary>
        /// Uses the first entry whose Name equals the argument. An unknown name returns silently
        /// and no motion happens.
        /// </summary>
        public void GotoNamedSpecialPosition(string nameOfSpecialPosition)
        {
            NamedSpecialPosition position = NamedSpecialPositions.Find(n => n.Name == nameOfSpecialPosition);
            if (position != null)
            {
                GotoNamedSpecialPosition(position);
            }
        }

        private void GotoNamedSpecialPosition(NamedSpecialPosition namedSpecialPosition)
        {
            // Clears any earlier abort, so the entry check in GotoPosition lets this move start.
            AbortInProgress = false;

            if (!string.IsNullOrEmpty(namedSpecialPosition.MovingToMessage))
            {
                Utils.ReportProgress(namedSpecialPosition.MovingToMessage);
            }
            else
            {
                Utils.ReportProgress("Moving to '" + namedSpecialPosition.Name + "'");
            }

            if (namedSpecialPosition.UseZHeightOfPark)
            {
                // Brings Z to the park height at maximum speed before the combined move.
                LinearAxisMoveAbsoluteMaxSpeed(LinearAxis.Z, AbsPositionPark.z);
            }
            else if (namedSpecialPosition.Position.z < 0) // previous workaround
            {
                // Overwrites z with 0 on the stored position object, so the clamp persists for
                // every later move to this named position.
                namedSpecialPosition.Position.z = 0;
            }

            // When the stored position is a PositionWithEnabledAxes, its own flags decide which
            // axes move.
            GotoPositionMaxSpeed(namedSpecialPosition.Position);

            if (!string.IsNullOrEmpty(namedSpecialPosition.ArrivedAtMessage))
            {
                Utils.ReportProgress(namedSpecialPosition.ArrivedAtMessage);
            }
            else
            {
                Utils.ReportProgress("Arrived at " + namedSpecialPosition.Name);
            }

            // Refreshes each named position's match state now that motion has finished.
            EvaluateSpecialPositions();
        }

        // used to update the tooltips in the context menu of the camera viewer...
        public void EvaluateSpecialPositions()
        {
            // When no position is available, the match states are left as they were.
            Position currentPosition = GetPositionRaw();
            if (currentPosition != null)
            {
                // matching costs time => epsilon (used for matching) should be set to some value in [mm] to compensate this fact by 
                // increasing matching tolerance
                const double epsilon = 1E-3;

                foreach (NamedSpecialPosition namedSpecialPosition in NamedSpecialPositions)
                {
                    namedSpecialPosition.Evaluate(currentPosition, epsilon);
                }
            }
        }

        /// <summary>
        /// Slows the faster of X and Y so both finish at the same time, and leaves Z and P at their
        /// maximums. Example: deltas of 10 and 5 with a maximum of 2 on each axis give times of 5
        /// and 2.5, so the result is x 2 and y 1. When not both axes are enabled, or the distance
        /// is zero, maxVelocity is returned unchanged.
        /// </summary>
        private Velocity PositionToMaxVelocityXY(in PositionWithEnabledAxes targetPosition, in Position currentPosition, in Velocity maxVelocity)
        {
            if ((targetPosition.MoveX) && (targetPosition.MoveY))
            {
                double currentX = currentPosition.x;
                double currentY = currentPosition.y;

                double deltaX = Math.Abs(targetPosition.x - currentX);
                double deltaY = Math.Abs(targetPosition.y - currentY);

                double maxTimeX = deltaX / maxVelocity.x;
                double maxTimeY = deltaY / maxVelocity.y;
                double maxTime = Math.Max(maxTimeX, maxTimeY);

                if (maxTime != 0)
                {
                    return new Velocity
                    { 
                        x = deltaX / maxTime,
                        y = deltaY / maxTime,
                        z = maxVelocity.z,
                        p = maxVelocity.p
                    };
                }
            }
            return maxVelocity;
        }

        private PositionWithEnabledAxes DistanceAngleToPositionWithEnabledAxesXY(double distance, double angle, in Position currentPosition)
        {
            // Flips the X direction when the first linear axis moves the head, so one angle gives
            // the same relative direction on either mechanism.
            int sign = (AxesLinear[0].MovesHead) ? -1 : 1; // since assembly head move or rotation mechanism fix

            // Z is left disabled and concentricity correction is off, so the relative move stays
            // in the raw XY frame.
            return new PositionWithEnabledAxes()
            {
                x = currentPosition.x + sign * distance * Math.Sin((angle * 2 * Math.PI) / 360D),
                y = currentPosition.y + distance * Math.Cos((angle * 2 * Math.PI) / 360D),
                p = currentPosition.p,
                MoveX = true,
                MoveY = true,
                MoveZ = false,
                MoveP = false,
                ApplyConcentricityCorrection = false
            };
        }

        /// <summary>
        /// Z and P are zero; callers that move those axes set them afterwards.
        /// </summary>
        private static Velocity SpeedAngleToVelocityXY(double speed, double angle)
        {
            return new Velocity
            {
                x = Math.Abs(speed * Math.Sin((angle * 2 * Math.PI) / 360D)),
                y = Math.Abs(speed * Math.Cos((angle * 2 * Math.PI) / 360D)),
                z = 0,
                p = 0
            };
        }

        /// <summary>
        /// Projects the path speed onto X and Y by the direction cosines. Z and P are left at their
        /// defaults. When the two points coincide, both X and Y get the full speed.
        /// </summary>
        private Velocity SpeedToVelocityXY(in Position targetPosition, in Position currentPosition, double speed)
        {
            double distanceX = currentPosition.x - targetPosition.x;
            double distanceY = currentPosition.y - targetPosition.y;

            double distanceH = Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
            if (distanceH != 0)
            {
                return new Velocity
                { 
                    x = Math.Abs(speed * distanceX / distanceH),
                    y = Math.Abs(speed * distanceY / distanceH)
                };
            }
            return new Velocity
            { 
                x = speed,
                y = speed
            };
        }

        /// <summary>
        /// A disabled axis counts as zero distance, so its component is zero. Example: with only X
        /// enabled and a distance of 3, x equals speed and y is 0. Z always gets the full speed.
        /// </summary>
        private Velocity SpeedToVelocityXY(in PositionWithEnabledAxes targetPosition, in Position currentPosition, double speed)
        {
            double distanceX = targetPosition.MoveX ? currentPosition.x - targetPosition.x : 0;
            double distanceY = targetPosition.MoveY ? currentPosition.y - targetPosition.y : 0;

            double distanceH = Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
            if (distanceH != 0)
            {
                return new Velocity
                {  
                    x = Math.Abs(speed * distanceX / distanceH),
                    y = Math.Abs(speed * distanceY / distanceH),
                    z = speed
                };
            }
            return new Velocity
            { 
                x = speed,
                y = speed,
                z = speed
            };
        }

        /// <summary>
        /// Point X and Y are in metres, as the µm trace shows. Z is enabled only when it currently
        /// lies above SafeZHeight. The target Z is then lower, so GotoPosition moves Z down to
        /// SafeZHeight before XY.
        /// </summary>
        public void MoveToPositionSafeZHeight(Point point)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1:F1}, {2:F1}, SafeZHeight = {3:F1} [µm])", Utils45.GetNameOfCallingFunction(), 
                1E6 * point.X, 1E6 * point.Y, 1E6 * SafeZHeight));

            // A fresh reading is needed, because both the moveZ decision and the ordering inside
            // GotoPosition compare against this value.
            var currentPosition = GetPositionRaw(updateNowAndWait: true);
            bool moveZ = currentPosition.z > SafeZHeight;
            PositionWithEnabledAxes positionWithEnabledAxes = new PositionWithEnabledAxes()
            {
                x = point.X,
                y = point.Y,
                z = SafeZHeight,
                MoveX = true,
                MoveY = true,
                MoveZ = moveZ
            };

            WrapAroundJoyStick(() => GotoPosition(positionWithEnabledAxes, currentPosition, true), true, true, false);
        }

        /// <summary>
        /// Correction applies only when all of these hold: the stage is at P, the active sensor has
        /// a P axis with a non-null Axis, and the target requests it. XY coordinates are corrected
        /// only when both X and Y are enabled.
        /// </summary>
        private void ApplyConcentricityCorrectionIfNeeded(PositionWithEnabledAxes targetPosition, Position currentPosition, out PositionWithEnabledAxes correctedTargetPosition, out Position correctedCurrentPosition)
        {
            // set default values
            correctedTargetPosition = targetPosition;
            correctedCurrentPosition = currentPosition;

            // CC only allowed for stage position P
            if (CurrentStagePosition == StagePosition.P)
            {
                if (CurrentlyActiveSensorAssembly?.Sensor is IHasPAxis sensorWithPAxis && sensorWithPAxis.Axis != null && targetPosition.ApplyConcentricityCorrection)
                {
                    if (targetPosition.MoveX && targetPosition.MoveY)
                    {
                        // Target and current positions are both transformed, so the axis moves
                        // compare values in the same frame. The axis flags are copied onto the new
                        // object from the original target.
                        correctedTargetPosition = new PositionWithEnabledAxes(ConcentricityCorrection.Apply(targetPosition, sensorWithPAxis))
                        {
                            MoveX = targetPosition.MoveX,
                            MoveY = targetPosition.MoveY,
                            MoveZ = targetPosition.MoveZ,
                            MoveP = targetPosition.MoveP
                        };
                        correctedCurrentPosition = ConcentricityCorrection.Apply(currentPosition, sensorWithPAxis);
                    }
                    if (targetPosition.MoveP)
                    {
                        // apply individual CC velocity correction for this motion but don't waste time if not needed...
                        double rotVelocityCorrectionFactor = sensorWithPAxis.Axis.ConcentricityCorrectionRotVelocityFactor;
                        // A factor of zero or less leaves the rotational velocity setting
                        // untouched. This setting is a side effect and is not part of the out
                        // values.
                        if (rotVelocityCorrectionFactor > 0)
                        {
                            SetRotationalVelocityCorrectionFactor(rotVelocityCorrectionFactor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NEEDED FOR GUI-DISPLAY WHILE REMOTE CONTROLLED (FabLink-System).
        /// Nothing else here. Don't use it.
        /// </summary>
        public IAirValve AirValveImpl
        {
            get
            {
                return _airValveImpl;
            }
            set
            {
                // This is a reference comparison. Assigning the same instance again raises no
                // change notification; the same pattern holds for every property below.
                if (_airValveImpl != value)
                {
                    _airValveImpl = value;
                    OnPropertyChanged("AirValveImpl");
                }
            }
        }

        public IWaferTable WaferTable
        {
            get
            {
                return _waferTable;
            }
            // The setter is private, so only this class can swap the wafer table, and each swap
            // notifies listeners.
            private set
            {
                if (_waferTable != value)
                {
                    _waferTable = value;
                    OnPropertyChanged("WaferTable");
                }
            }
        }

        public IStacklight Stacklight
        {
            get
            {
                return _stacklight;
            }
            set
            {
                if (_stacklight != value)
                {
                    _stacklight = value;
                    OnPropertyChanged("Stacklight");
                }
            }
        }

        public ICleanDebris ToolCleaner
        {
            get
            {
                return _toolCleaner;
            }
            set
            {
                if (_toolCleaner != value)
                {
                    _toolCleaner = value;
                    OnPropertyChanged("ToolCleaner");
                }
            }
        }

        public IHeatedCleaner HeatedCleaner
        {
            get
            {
                return _heatedCleaner;
            }
            set
            {
                if (_heatedCleaner != value)
                {
                    _heatedCleaner = value;
                    OnPropertyChanged("HeatedCleaner");
                }
            }
        }

        public IWaferTableCleaner WaferTableCleaner
        {
            get
            {
                return _waferTableCleaner;
            }
            set
            {
                if (_waferTableCleaner != value)
                {
                    _waferTableCleaner = value;
                    OnPropertyChanged("WaferTableCleaner");
                }
            }
        }

        public IWaferPusher WaferPusher
        {
            get
            {
                return _waferPusher;
            }
            set
            {
                if (_waferPusher != value)
                {
                    _waferPusher = value;
                    OnPropertyChanged("WaferPusher");
                }
            }
        }

        public ILightCurtainServiceUi LightCurtain
        {
            get
            {
                return _lightCurtain;
            }
            set
            {
                if (_lightCurtain != value)
                {
                    _lightCurtain = value;
                    OnPropertyChanged("LightCurtain");
                }
            }
        }

        public IWorkholderForLeadframes WorkholderForLeadframes
        {
            get
            {
                return _workholderForLeadframes;
            }
            set
            {
                if (_workholderForLeadframes != value)
                {
                    _workholderForLeadframes = value;
                    OnPropertyChanged("WorkholderForLeadframes");
                }
            }
        }
        
        public IClampableChuck ClampableChuck
        {
            get
            {
                return _clampableChuck;
            }
            set
            {
                if (_clampableChuck != value)
                {
                    _clampableChuck = value;
                    OnPropertyChanged("ClampableChuck");
                }
            }
        }
        
		/// <summary>
		/// The explicit interface member returns the same collection instance as the public
		/// property.
		/// </summary>
		ObservableCollection<IOConnectionRule> ITester.IOConnectionRules { get { return IOConnectionRules; } }
        
        public ObservableCollection<IOConnectionRule> IOConnectionRules
        {
            get
            {
                return _ioConnectionRules;
            }
            set
            {
                if (_ioConnectionRules != value)
                {
                    // Only replacing the collection raises this notification. Adding or removing
                    // rules is reported by the ObservableCollection itself.
                    _ioConnectionRules = value;
                    OnPropertyChanged("IOConnectionRules");
                }
            }
        }

        public ObservableCollection<IOConnectionRule> IOConnectionRulesAnalog
        {
            get
            {
                return _ioConnectionRulesAnalog;
            }
            set
            {
                if (_ioConnectionRulesAnalog != value)
                {
                    _ioConnectionRulesAnalog = value;
                    OnPropertyChanged("IOConnectionRulesAnalog");
                }
            }
        }

        public List<string> AllDigitalOutputFunctions
        {
            get
            {
                    return _allDigitalOutputFunctions;
            }
            set
            {
                if (_allDigitalOutputFunctions != value)
                {
                    // A List raises no events, so changing its contents in place does not notify.
                    // Only assigning a new list reaches OnPropertyChanged.
                    _allDigitalOutputFunctions = value;
                    OnPropertyChanged("AllDigitalOutputFunctions");
                }
            }
        }

        public List<string> AllDigitalInputFunctions
        {
            get
            {
                return _allDigitalInputFunctions;
            }
            set
            {
                if (_allDigitalInputFunctions != value)
                {
                    _allDigitalInputFunctions = value;
                    OnPropertyChanged("AllDigitalInputFunctions");
                }
            }
        }
        
        /// <summary>
        /// Rebuilds both pin lists from scratch, so earlier pin objects are discarded. Six inputs
        /// get indexes 0 to 5 and four outputs get 0 to 3. Element 0 of each description array
        /// becomes Description and element 1 becomes Alias, and the description method runs twice
        /// per pin.
        /// </summary>
        public override void InitializeDigitalIO()
        {
            DigitalInputs = new List<DigitalInputProviderPin>();
            for (int i = 0; i < 6; i++)
            {
                DigitalInputs.Add(new DigitalInputProviderPin(this, i) {   Description = InputPinDescription(i)[0],
                                                                             Alias = InputPinDescription(i)[1]});           
            }

            DigitalOutputs = new List<DigitalOutputProviderPin>();
            for (int i = 0; i < 4; i++)
            {
                DigitalOutputs.Add(new DigitalOutputProviderPin(this, i) {Description = OutputPinDescription(i)[0],
                                                                            Alias = OutputPinDescription(i)[1]});
            }
        }
        
        
        /// <summary>
        /// Returns null when there are no consumers. Otherwise it returns a new list, so the
        /// caller's changes do not reach the field.
        /// </summary>
        public List<IAnalogIOPortConsumer> GetAnalogIOConsumers()
        {
            // convert it explicitly to IAnalogIOPortConsumer as required by the facility (and analogOutputConsumers is only IAnalogOutputConsumer)
            return analogOutputConsumers == null ? null : new List<IAnalogIOPortConsumer>(analogOutputConsumers);
        }

        /// <summary>
        /// Compares the text before the first dot of each rule's AssociatedFunction with the
        /// consumer's TypeName. Example: "Valve.Open" compares "Valve". A value without a dot is
        /// compared whole. The first match wins, and null means no rule matched.
        /// </summary>
        private static string GetProviderName(IIOPortConsumer ioConsumer, IEnumerable<IOConnectionRule> ioConnectionRules)
        {
            foreach (var rule in ioConnectionRules)
            {
                if (rule.AssociatedFunction.Split('.')[0] == ioConsumer.TypeName)
                {
                    return rule.Provider;
                }
            }
            return null;
        }
    }
}
