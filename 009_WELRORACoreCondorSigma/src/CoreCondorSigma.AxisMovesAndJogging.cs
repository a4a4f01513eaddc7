/*
 * Motion and jogging support for the Sigma machine controller: clamping requested speeds to
 * per-axis limits, absolute and relative linear moves, a Z move to the autohook height, rotational
 * moves with optional concentricity correction, and a relative move that blocks until a force lift
 * is detected. It also builds the overview tree for the UI, backs up configuration, chooses the
 * load/unload strategy from the active sensor, and turns keyboard keys into jog moves. Linear axes
 * are reached through LinearAxes, indexed by the LinearAxis enum value, so that list's order must
 * match the enum. Rotational work is delegated to MeasurementUnit, and most rotational calls do
 * nothing when no measurement unit is attached.
 */
using MvvmFoundation.Wpf;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.EasyJoysticks;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;


namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Basic handling class for a Sigma machine. (SigmaCore)
    /// </summary>
    public sealed partial class CoreCondorSigma:
        Motherboard,
        ITester,
        IServicesForAutomation,
        ICameraControl,
        IMoveApi,
        ICameraControlBasic,
        ITesterSupportForFindingFiducial,
        IMoveXY,
        IPerformActionAroundJoystick,
        IResetRelativePositions,
        IMove,
        IAbortable,
        IMoveZ,
        ILinearMoveApi,
        ISimpleMoveApi,
        ISimplePositionApi,
        IWrapAroundJoystick,
        IRotationalMoveApi,
        IMoveZWithTDDetection,
        IMoveApiWaferMap,
        ITesterSupportForEditingMethods,
        IFindFiducialApi,
        IForceMeasurements,
        ISensorController,
        IForceReaderExtended,
        IForceReader,
        IRawForceCountReader,
        IGeneralControlApi,
        IWrapAroundMachineBusy,
        IRemotelyControllableBondTester,
        INotifyPropertyChanged,
        IWaferTableHost,
        ITouchdownExecution,
        IAtomicStepsApi,
        ITesterSupportForWaferLoader,
        ITesterEvents,
        IAbortRequestProvider,
        ISupportsReportConfiguration,
        ISupportsSanityCheck,
        ISupportsGetOverView,
        ISystemStateManager,
        IAnalogOutputProvider,
        IProgressIndicator,
        ISafetyOverrideWithSlowSpeedMode,
        IStageMover,
        IHasRightEdgeLeadframePositions,
        IBarcodeHost,
        IHasMaintenanceTasks,
        IApplyLoadProvider,
        IJoystickPropertyProvider,
        ILightController,
        IMasterLightProvider,
        IFiducialSink,
        IEquatable<CoreCondorSigma>,
        IVirtualAxesProvider,
        IExternalMotionPlatformEventHandler,
        ITouchdownDetectedEventHandler,
        IJoystickEventHandler,
        IPositionEventHandler,
        IPositionEventHandler2,
        ISafetyIssuesEventHandler,
        IExceptionEventHandler,
        IGetStagePosition,
        IDigitalIOProvider,
        IIOProvider
    {
        #region Speed
        // Clamps each component of the requested velocity to its axis maximum. X, Y and Z come
        // from GetMaxSpeeds, and phi comes from the measurement unit. Only values above the
        // maximum are changed; values at or below it pass through unchanged. Example: requested x
        // = 0.02 with max x = 0.01 gives x = 0.01, while y = 0.005 under a max of 0.01 stays
        // 0.005.
        public Velocity GetVerifiedSpeed(Velocity currentlySetSpeed)
        {
            GetMaxSpeeds(out double maxXSpeed, out double maxYSpeed, out double maxZSpeed);
            Velocity maxVelocityValue = new Velocity
            {
                x = maxXSpeed,
                y = maxYSpeed,
                z = maxZSpeed,
                p = 0
            };

            // Phi keeps a maximum of 0 when no measurement unit is attached, and the phi clamp
            // below is then skipped.
            if (MeasurementUnit != null)
            {
                maxVelocityValue.p = MeasurementUnit.GetMaxRotationalAxisSpeed(SigmaInterfaces.RotationalAxis.Phi);
            }

            if (currentlySetSpeed == null) // Can be if invalid string set from UI
            {
                // A null request yields the full maximum on every axis, not an error.
                return maxVelocityValue;
            }

            // A new Velocity is built so that the caller's object is never modified.
            Velocity verifiedSpeeds = new Velocity
            {
                x = currentlySetSpeed.x,
                y = currentlySetSpeed.y,
                z = currentlySetSpeed.z,
                p = (currentlySetSpeed.p)
            };

            if (currentlySetSpeed.x > maxVelocityValue.x)
            {
                verifiedSpeeds.x = maxVelocityValue.x;
            }

            if (currentlySetSpeed.y > maxVelocityValue.y)
            {
                verifiedSpeeds.y = maxVelocityValue.y;
            }

            if (currentlySetSpeed.z > maxVelocityValue.z)
            {
                verifiedSpeeds.z = maxVelocityValue.z;
            }

            // Phi is clamped only when a positive rotational maximum is known. A maximum of 0 is
            // taken to mean the limit is unknown, not that phi must stop.
            if ((MeasurementUnit != null) && (maxVelocityValue.p > 0.0) && (currentlySetSpeed.p > maxVelocityValue.p))
            {
                verifiedSpeeds.p = maxVelocityValue.p;
            }

            return verifiedSpeeds;
        }

        // Looks up the user speed limit of the axes named exactly "X", "Y" and "Z". Any axis that
        // is absent leaves its output at 0. With no linear axes at all, every output is 0, so
        // GetVerifiedSpeed will then clamp any positive linear speed to 0. If two axes share a
        // name, the later one in the list wins.
        public void GetMaxSpeeds(out double maxxvel, out double maxyvel, out double maxzvel)
        {
            maxxvel = 0;
            maxyvel = 0;
            maxzvel = 0;

            if (Utils.IsNullOrEmpty(LinearAxes))
            {
                return;
            }

            foreach (BaseAxisLinear axis in LinearAxes)
            {
                if (axis.Name == "X")
                {
                    maxxvel = axis.MaxSpeedUser;
                }
                else if (axis.Name == "Y")
                {
                    maxyvel = axis.MaxSpeedUser;
                }
                else if (axis.Name == "Z")
                {
                    maxzvel = axis.MaxSpeedUser;
                }
            }
        }

        // Returns one value per entry in LinearAxes, in list order, using each axis's maximum
        // joystick speed at the Max operator level for the live-view request level.
        public IList<double> GetCurrentJoystickSpeeds()
        {
            var speeds = new List<double>();

            foreach (BaseAxisLinear axis in LinearAxes)
            {
                speeds.Add(axis.GetMaxJoystickSpeed(OperatorJoystickSpeedLevel.Max, OperatorJoystickSpeedRequestLevel.LiveView));
            }

            return speeds;
        }

        #endregion

        #region Linear Axis
        // Moves at MaxSpeedUser, the same limit that GetMaxSpeeds reports, rather than the lower
        // testing speed used by the overload below.
        public void LinearAxisMoveAbsoluteMaxSpeed(LinearAxis axis, double targetPosition)
        {
            BaseAxisLinear linearAxis = LinearAxes[(int)axis];
            double maxSpeed = linearAxis.MaxSpeedUser;
            LinearAxisMoveAbsolute(LinearAxis2MotionAxes(axis), targetPosition, linearAxis.AbsPosition, maxSpeed, true/*clip*/, false/*ignoreSafetyIssues*/);
        }

        // Uses MaxSpeedWhileTesting. The caller's assertWorkArea flag is passed through to the
        // motion-axis overload.
        public void LinearAxisMoveAbsolute(LinearAxis axis, double targetPosition, bool assertWorkArea = true)
        {
            BaseAxisLinear linearAxis = LinearAxes[(int)axis];
            double maxSpeed = linearAxis.MaxSpeedWhileTesting;
            LinearAxisMoveAbsolute(LinearAxis2MotionAxes(axis), targetPosition, linearAxis.AbsPosition, maxSpeed, assertWorkArea, false/*ignoreSafetyIssues*/);
        }

        // Moves at the caller's speed with the work-area flag set to true. LinearAxisMoveRelative
        // relies on this overload.
        public void LinearAxisMoveAbsolute(LinearAxis axis, double targetPosition, double speed)
        {
            BaseAxisLinear linearAxis = LinearAxes[(int)axis];
            LinearAxisMoveAbsolute(LinearAxis2MotionAxes(axis), targetPosition, linearAxis.AbsPosition, speed, true/*clip*/, false/*ignoreSafetyIssues*/);
        }

        public void LinearAxisMoveAbsolute(LinearAxis axis, double targetPosition, double speed, bool clip)
        {
            BaseAxisLinear linearAxis = LinearAxes[(int)axis];
            // The clip argument is passed on to the move.
            LinearAxisMoveAbsolute(LinearAxis2MotionAxes(axis), targetPosition, linearAxis.AbsPosition, speed, false/*assertWorkArea*/, clip);
        }

        public void LinearAxisMoveRelative(LinearAxis axis, double distance, double speed)
        {
            // Reads the current position first, so the target is relative to where the axis
            // actually is, not to the last commanded target.
            double oldValue = LinearAxisGetPosition(axis, true);
            // Positions are multiplied by 1e6 for the µm trace, so a position of 0.0012 is logged
            // as "1200.0 [µm]".
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}-pos: {1:F1} [µm]", axis, 1e6 * oldValue));
            // Example: old position 0.0012 with distance -0.0002 gives an absolute target of
            // 0.0010.
            LinearAxisMoveAbsolute(axis, oldValue + distance, speed);
        }

        //we don't want abort inside, block until move function has been completed
        public void LinearAxisMoveRelativeWithLiftDetection(LinearAxis axis, double maxDistance, double speed, double startThresholdInCounts, double timeAboveStartThreshold, double endThresholdInCounts, double timeBelowEndThreshold, out uint sampleIndexLiftDetected)
        {

            // The caller's name is captured here only to build the DisposingException message.
            string optName = Utils45.GetNameOfCallingFunction();

            var ct = new CancellationToken(false);
            // Lift detection is armed before the move starts so a lift early in the move is not
            // missed. Every exit from the switch below disables it again.
            SendCommandForceMeasurementsEnableLiftDetectionExtended(true, startThresholdInCounts, timeAboveStartThreshold, endThresholdInCounts, timeBelowEndThreshold);
            ManualResetEvent moveReady = new ManualResetEvent(false);
            Exception exOuter = null;

            var events = new List<EventWaitHandle>
            {
                moveReady, liftDetectedEvent
            };
            // Both the move-complete and the lift-detected events are reset before the move
            // starts, so a signal left over from an earlier call cannot end this wait at once.
            // eventDisposing is added only after the reset loop, so a pending dispose request is
            // not cleared.
            foreach (EventWaitHandle ewh in events)
            {
                _ = ewh.Reset();
            }
            events.Add(eventDisposing);

            // The move runs on a separate long-running task so that this thread can wait on the
            // move, a lift, or disposal at the same time.
            _ = Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Moving while expecting lift detection");
                try
                {
                    // This reads the position through the single-argument overload, unlike
                    // LinearAxisMoveRelative.
                    double oldValue = LinearAxisGetPosition(axis);
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}-pos: {1:F1} [µm]", axis, 1e6 * oldValue));

                    LinearAxisMoveAbsolute(axis, oldValue + maxDistance, speed);

                }
                catch (AbortedException abex)
                {
                    // An abort is only recorded, not logged. Other exceptions are also passed to
                    // Utils.HandleException. In both cases the exception reaches the caller only
                    // as the inner exception of NoLiftDetectedException.
                    exOuter = abex;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                    exOuter = ex;
                }
                finally
                {
                    // moveReady is set on success and on failure alike, so the waiting thread
                    // always wakes once the move ends.
                    _ = moveReady.Set();
                }

            }, ct, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);


            // These constants are the positions of the handles in the events list: 0 is moveReady,
            // 1 is liftDetectedEvent and 2 is eventDisposing. Reordering the list would change
            // which case each signal reaches.
            const int expectDetectionEvent = 1;
            const int disposingEvent = 2;
            const int timeout = WaitHandle.WaitTimeout;

            // WaitAny returns the lowest index among the handles already set. If the move has
            // finished and a lift is also signalled, index 0 wins and the default case treats it
            // as no lift. The wait gives up after 1000 seconds.
            switch (WaitHandle.WaitAny(events.ToArray(), TimeSpan.FromSeconds(1000.0)))
            {
                case expectDetectionEvent:
                    {
                        //success
                        sampleIndexLiftDetected = this.sampleIndexLiftDetected;
                        SendCommandForceMeasurementsEnableLiftDetection(false, 0.0);
                        break;
                    }
                case disposingEvent:
                    {
                        SendCommandForceMeasurementsEnableLiftDetection(false, 0.0);
                        throw new DisposingException("Disposed while executing " + optName);
                    }
                case timeout:
                    {
                        SendCommandForceMeasurementsEnableLiftDetection(false, 0.0);
                        throw new NoLiftDetectedException("Timeout");
                    }
                default:
                    {
                        SendCommandForceMeasurementsEnableLiftDetection(false, 0.0);
                        // Index 0 means the move ended, whether normally or with an exception,
                        // before any lift was seen. exOuter carries that exception if there was
                        // one, or null otherwise.
                        throw new NoLiftDetectedException("The move stopped before a lift has been detected", exOuter);
                    }
            }

        }
        #endregion

        #region AutoHook
        // Refuses to continue until the Z axis has an active lower limit. If the Z entry in
        // LinearAxes is null, the check passes silently.
        public void TestZToAutoHookHeightPreConditions()
        {
            MotionAxes ax = MotionAxes.Z;
            // The MotionAxes value is offset by 120 to index LinearAxes. The same index is used in
            // MoveZToAutoHookHeight.
            BaseAxisLinear linearAxis = LinearAxes[(int)ax - 120];
            if ((linearAxis != null) && !linearAxis.LowerLimitActive)
            {
                // ShowInMessageBox makes the operator see this error as a dialog rather than only
                // in the log.
                throw new AutohookHeightNotSetException("Lower limit should be set first (after each power-up, change of measurement unit and change of sensor). Use the 'LOWER LIMIT' button on the joystick for this", ApplicationErrors.AutohookHeightMustBeSetFirst)
                { ShowInMessageBox = true };
            }
        }

        // Moves Z to the stored lower limit at the testing speed, after the precondition check has
        // thrown if no lower limit is set.
        public void MoveZToAutoHookHeight()
        {
            TestZToAutoHookHeightPreConditions();

            MotionAxes ax = MotionAxes.Z;
            BaseAxisLinear linearAxis = LinearAxes[(int)ax - 120];
            if (linearAxis != null)
            {
                LinearAxisMoveAbsolute(ax, linearAxis.LowerLimit, linearAxis.AbsPosition, linearAxis.MaxSpeedWhileTesting, false/*clip*/, false/*ignoreSafetyIssues*/);
            }
        }
        #endregion

        #region Rotational
        public void RotationalAxisMoveAbsolute(double position)
        {
            // Uses the phi component of maxVelocityWhileTesting. When no measurement unit is
            // attached, nothing moves and nothing is thrown.
            MeasurementUnit?.GotoAbsPositionRotational(SigmaInterfaces.RotationalAxis.Phi, position, maxVelocityWhileTesting.p);
        }

        public void RotationalAxisMoveRelative(double distanceInDegrees)
        {
            // Rotates at the phi testing speed.
            RotationalAxisMoveRelative(distanceInDegrees, maxVelocityWhileTesting.p);
        }

        public void RotationalAxisMoveRelative(double distanceInDegrees, double rotSpeed) // see AtomicStepsApi.RotationalAxisMoveRelativeWithConcentricityCorrection
        {
            // The third argument to GotoRelPosition is false here and in RotationalAxisJog.
            MeasurementUnit?.GotoRelPosition(distanceInDegrees, rotSpeed, false);
        }

        // When ccParams is null or has zero distance, this rotates without correction at the
        // testing speed and returns 0. Otherwise it delegates to the corrected move at the axis
        // maximum speed.
        public double RotationalAxisMoveRelative(double distanceInDegrees, BaseXYVector ccParams, double rotSpdCorrFactor, bool doCalibration)
        {
            const double thetaZError = 0.0;

            if (ccParams == null || ccParams.Distance() == 0)
            {
                RotationalAxisMoveRelative(distanceInDegrees);
                return thetaZError;
            }

            return RotationalAxisMoveRelativeWithConcentricityCorrection(distanceInDegrees, ccParams, rotSpdCorrFactor, doCalibration);
        }

        //<<< used by let2go, retract before let2go
        public double RotationalAxisMoveRelative(double distanceInDegrees, BaseXYVector ccParams, double rotSpeed, double rotSpdCorrFactor, bool doCalibration)
        {
            const double thetaZError = 0.0;

            if (ccParams == null)
            {
                RotationalAxisMoveRelative(distanceInDegrees, rotSpeed);
                return thetaZError;
            }

            return RotationalAxisMoveRelativeWithConcentricityCorrection(distanceInDegrees, ccParams, rotSpeed, rotSpdCorrFactor, doCalibration);
        }
        //>>>

        private double RotationalAxisMoveRelativeWithConcentricityCorrection(double distanceInDegrees, BaseXYVector ccParams, double rotSpdCorrFactor, bool doCalibration)
        {
            // This overload throws when the phi axis or its maximum speed is missing. The overload
            // it calls below only logs and returns 0 in the same case.
            if (MeasurementUnit == null || MeasurementUnit.AxisP == null || MeasurementUnit.AxisP.MaxSpeed == 0.0)
            {
                throw new CoreCondorSigmaException(string.Format("RotationalAxisMoveRelativeWithConcentricityCorrection AxisP.MaxSpeed == 0"), ApplicationErrors.ArgumentOutOfRange);
            }
            return RotationalAxisMoveRelativeWithConcentricityCorrection(distanceInDegrees, ccParams, MeasurementUnit.AxisP.MaxSpeed, rotSpdCorrFactor, doCalibration);
        }

        /// <summary>
        /// For more details see AtomicStepsApi.RotationalAxisMoveRelativeWithConcentricityCorrection and 2024-04-05_Notes_CC_and_Retract.md
        /// Thetha z error not defined for Sigma (-> return 0); only calibration is done.
        /// (See AtomicStepsApi.RetractAndMoveToCoordinate and AtomicStepsApi.RetractAndRotateWithConcentricityCorrection.)
        /// </summary>
        private double RotationalAxisMoveRelativeWithConcentricityCorrection(double distanceInDegrees, BaseXYVector ccParams, double rotSpeed, double rotSpdCorrFactor, bool doCalibration)
        {
            const double thetaZError = 0.0;
            // A zero rotation returns at once, with no correction and no move.
            if (distanceInDegrees == 0.0)
            {
                Trace.WriteLine("RotationalAxisMoveRelativeWithConcentricityCorrection: distanceInDegrees == 0, ignore.");
                return thetaZError;
            }

            if (MeasurementUnit == null || MeasurementUnit.AxisP == null || MeasurementUnit.AxisP.MaxSpeed == 0.0)
            {
                Trace.WriteLine("RotationalAxisMoveRelativeWithConcentricityCorrection: AxisP.MaxSpeed == 0, ignore.");
                return thetaZError;
            }

            if (ccParams == null || ccParams.Length == 0.0)
            {
                Trace.WriteLine("RotationalAxisMoveRelativeWithConcentricityCorrection: invalid correction parameters, rotate without correction.");
                RotationalAxisMoveRelative(distanceInDegrees);
                return thetaZError;
            }

            // The correction is computed by mapping the raw position back through the reverse
            // correction and adding the rotation in that frame. The result is then mapped forward
            // again, and the XY difference from the raw position is the compensating shift.
            Position positionRaw = GetPositionRaw();
            Position p2 = ConcentricityCorrection.ApplyReverse(positionRaw, ccParams);
            p2.p += distanceInDegrees;
            _ = AxesLinear[0].MovesHead;
            Position p3 = ConcentricityCorrection.Apply(p2, ccParams);

            // ccAdjust is only the XY offset. The rotation itself is passed separately as
            // distanceInDegrees.
            var ccAdjust = new BaseXYVector { x = p3.x - positionRaw.x, y = p3.y - positionRaw.y };

            // The return value comes from the base-class implementation. Every early return in
            // this method yields 0.
            return base.RotationalAxisMoveRelativeWithConcentricityCorrection(distanceInDegrees, rotSpeed, ccAdjust, rotSpdCorrFactor, doCalibration);
        }
        #endregion

        #region LinearAxisGetPosition
        public double LinearAxisGetPosition(LinearAxis axis)
        {
            // Converts the axis enum and passes false as the second argument, whereas
            // LinearAxisMoveRelative passes true.
            return LinearAxisGetPosition(LinearAxis2MotionAxes(axis), false);
        }
        #endregion

        #region ITester
        public void ReportProgressMethod(string msg)
        {
            // In single-step mode, each progress message waits for the operator to press the
            // vacuum button on the joystick, with a 60000.0 timeout. The message is prefixed so
            // the operator knows which button to press.
            if (SingleStepMethod)
            {
                Utils.ReportProgress("Press <vacuum>; " + msg);
                WaitJoystickButtonPressed(JoystickButtons.ApplyVacuum, 60000.0, CancellationToken.None);
            }
            else
            {
                Utils.ReportProgress(msg);
            }
        }

        // Writes this controller's configuration under the suggested file name, replacing any
        // existing file. The measurement unit's backup goes into a subfolder named "MU " plus its
        // serial number, made valid as a file name.
        public void CompleteConfigurationBackup(string destinationDirectory)
        {
            byte[] configInBytes = GetConfigAsBytes();
            string testLinesListing = SuggestFilename();

            string path = Path.Combine(destinationDirectory, testLinesListing);
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            Trace.WriteLine(string.Format("Saving '{0}' config into '{1}'", GetType().Name, path));
            File.WriteAllBytes(path, configInBytes);

            if (MeasurementUnit != null)
            {
                string destinationDirectoryForMeasurementUnit = Path.Combine(destinationDirectory, string.Format("MU {0}", Utils.mkValidFileName(MeasurementUnit.SerialNumber)));
                Utils.CreateDirectories(destinationDirectoryForMeasurementUnit);
                MeasurementUnit.CompleteConfigurationBackup(destinationDirectoryForMeasurementUnit);
            }
        }

        // Returns null until the firmware version is known. After that it builds a tree whose
        // header reads "Name (vVersion) (S/N serial)".
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            if (VersionFirmware == null)
            {
                return null;
            }

            var stack = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };

            var namer = new TextBlock();
            // The header fields are one-way bindings to this object, so the shown name, firmware
            // version and serial number change when those properties change.
            var namerBinding = new Binding("Name")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            namer.SetBinding(TextBlock.TextProperty, namerBinding);
            stack.Children.Add(namer);
            stack.Children.Add(new TextBlock { Text = " (v" });

            var version = new TextBlock();
            var versionFirmwareBinding = new Binding("VersionFirmware")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            version.SetBinding(TextBlock.TextProperty, versionFirmwareBinding);
            stack.Children.Add(version);
            stack.Children.Add(new TextBlock { Text = ")" });
            stack.Children.Add(new TextBlock { Text = " (S/N " });

            var serialNumber = new TextBlock();
            var serialNumberBinding = new Binding("SerialNumber")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            serialNumber.SetBinding(TextBlock.TextProperty, serialNumberBinding);
            stack.Children.Add(serialNumber);
            stack.Children.Add(new TextBlock { Text = ")" });

            // Tag holds this controller so that code handling the tree can get back to it from the
            // root item.
            TreeViewItem root = new TreeViewItem
            {
                Header = stack,
                Tag = this
            };

            // These child items are fixed labels with no bindings or children of their own.
            TreeViewItem axisX = new TreeViewItem
            {
                Header = "X Axis"
            };
            root.Items.Add(axisX);

            TreeViewItem axisY = new TreeViewItem
            {
                Header = "Y Axis"
            };
            root.Items.Add(axisY);

            TreeViewItem axisZ = new TreeViewItem
            {
                Header = "Z Axis"
            };
            root.Items.Add(axisZ);

            TreeViewItem leftJoystick = new TreeViewItem
            {
                Header = "Left Joystick"
            };
            root.Items.Add(leftJoystick);

            TreeViewItem rightJoystick = new TreeViewItem
            {
                Header = "Right Joystick"
            };
            root.Items.Add(rightJoystick);

            TreeViewItem vacuum1 = new TreeViewItem
            {
                Header = "Vacuum switch 1"
            };
            root.Items.Add(vacuum1);

            TreeViewItem vacuum2 = new TreeViewItem
            {
                Header = "Vacuum switch 2"
            };
            root.Items.Add(vacuum2);

            TreeViewItem light = new TreeViewItem
            {
                Header = "Light"
            };
            root.Items.Add(light);

            if (MeasurementUnit != null)
            {
                // The measurement unit adds its own subtree, built with the same user-rights
                // evaluator.
                _ = root.Items.Add(MeasurementUnit.GetOverView(userRightsEvaluator));
            }

            return root;
        }

        public void UpdateSafeZHeight()
        {
            // The safe Z height becomes the current Z position, whatever it is. It is then
            // reported in µm.
            SafeZHeight = LinearAxisGetPosition(LinearAxis.Z);
            Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Safe z-height set to {0:F1} [µm]", 1e6 * SafeZHeight));
        }
        #endregion

        // Picks the load/unload strategy from the type of the active sensor. A sensor that
        // implements both interfaces ends up with the shear variant because that test runs second.
        // With no sensor assembly, or a sensor of neither type, the previous strategy is left in
        // place.
        public void RenewDefinition()
        {
            ISensorAssembly sensorAssembly = CurrentlyActiveSensorAssembly;
            if (sensorAssembly != null)
            {
                ISensor sensor = sensorAssembly.Sensor;
                if (sensor is IPullSensor)
                {
                    applyLoadParameters = new ApplyLoadToPullSensor();
                }
                if (sensor is IShearSensor)
                {
                    applyLoadParameters = new ApplyLoadToShearSensor();
                }
            }
        }

        // Throws when RenewDefinition has not yet picked a strategy. Otherwise it runs the load
        // inside WrapAroundJoyStick.
        public void Load()
        {
            Utils.ReportProgress("Applying load ...");
            if (applyLoadParameters == null)
            {
                throw new CoreCondorSigmaException("The type of load depends on the sensor's type (currently shear and pull sensors only). Please first assign the right sensor type and store it.", ApplicationErrors.LoadTypeDependsOnSensorType);
            }
            WrapAroundJoyStick(() => applyLoadParameters.ExecuteLoad(this));
        }

        // Mirrors Load, running the strategy's unload instead.
        public void Unload()
        {
            Utils.ReportProgress("Unloading ...");
            if (applyLoadParameters == null)
            {
                throw new CoreCondorSigmaException("The type of load depends on the sensor's type (currently shear and pull sensors only). Please first assign the right sensor type and store it.", ApplicationErrors.LoadTypeDependsOnSensorType);
            }
            WrapAroundJoyStick(() => applyLoadParameters.ExecuteUnLoad(this));
        }

        // Returns null when no strategy has been chosen, so the UI has nothing to display.
        public UIElement GetUIElementApplyLoadParameters()
        {
            return applyLoadParameters == null ? null : applyLoadParameters.GetUIElementApplyLoadParameters();
        }

        #region IApplyLoadProvider
        string IApplyLoadProvider.Description
        {
            get
            {
                return applyLoadParameters != null ? applyLoadParameters.ToString() : "No load/unload parameters have been associated with this sensor";
            }
        }
        #endregion


        // Jogs one step at a fixed speed of 1e-3. Z uses jogMoveStepZ and X/Y use JogMoveStepXY,
        // with the sign taken from the direction. The move runs inside WrapAroundJoyStick.
        private void LinearAxisJog(LinearAxis axis, bool positiveDirection)
        {
            WrapAroundJoyStick(() =>
            {
                const double defaultSpeed = 1e-3;
                if (axis == LinearAxis.Z)
                {
                    LinearAxisMoveRelative(axis, positiveDirection ? jogMoveStepZ : -jogMoveStepZ, defaultSpeed);
                }
                else
                {
                    LinearAxisMoveRelative(axis, positiveDirection ? JogMoveStepXY : -JogMoveStepXY, defaultSpeed);
                }
            });
        }

        // Steps to the neighbouring preset in µm, wrapping at both ends. The step is rounded to
        // whole µm first. Example: 50e-6 with delta +1 gives 100e-6, and with delta -1 gives
        // 20e-6. Going up from 1000e-6 wraps to 10e-6, and going down from 10e-6 wraps to 1000e-6.
        internal double CycleNextMoveStep(double jogMoveStep, int delta)
        {
            // The list must be ascending for NextIndex to work.
            int[] possibleJogMoveSteps = { 10, 20, 50, 100, 200, 500, 1000 };
            int index = (int)Math.Round(jogMoveStep / 1e-6);
            int nextIndex = NextIndex(possibleJogMoveSteps, index, delta);
            return possibleJogMoveSteps[nextIndex] * 1e-6;
        }

        // Despite the parameter name, currentIndex is a step value in µm, and the returned value
        // is an index into possibilities. A delta of 0 or less is handled as a step down.
        private int NextIndex(int[] possibilities, int currentIndex, int delta)
        {
            if (delta > 0)
            {
                for (int i = 0; i < possibilities.Length - 1; i++)
                {
                    // Each range is half-open, [a, b). A value between two presets therefore moves
                    // up to the next one: 70 gives the index of 100.
                    if (possibilities[i] <= currentIndex && currentIndex < possibilities[i + 1])
                    {
                        return i + 1;
                    }
                }

                // A value at or above the last preset, or below the first, has no range and wraps
                // to the smallest step.
                return 0;
            }

            for (int i = 1; i < possibilities.Length; i++)
            {
                // Each range is (a, b], so 70 steps down to 50. A value at or below the first
                // preset, or above the last, falls through to the largest step.
                if (possibilities[i - 1] < currentIndex && currentIndex <= possibilities[i])
                {
                    return i - 1;
                }
            }
            return possibilities.Length - 1;
        }

        private void RotationalAxisJog(bool positiveDirection)
        {
            if (MeasurementUnit != null)
            {
                // Each jog rotates one degree at speed 1.0. With no measurement unit attached, it
                // does nothing.
                MeasurementUnit.GotoRelPosition(positiveDirection ? 1 : -1, 1.0, false);
            }
        }

        internal bool Key2JogMoves(KeyEventArgs e, out JogMoves jogMoves)
        {
            KeyboardDevice kd = e.KeyboardDevice;
            // Either shift key selects the alternate move.
            bool shiftKeyPressed = kd.IsKeyDown(Key.LeftShift) || kd.IsKeyDown(Key.RightShift);

            return Key2JogMoves(e.Key, shiftKeyPressed, out jogMoves);
        }

        // Returns true when the key maps to a jog. Escape aborts through Abort(false) and returns
        // false, as unmapped keys do. Up/Down jog X, or Y with shift. Left raises Z and shift-Left
        // lowers it. Right rotates positive, and shift-Right rotates negative.
        private bool Key2JogMoves(Key key, bool shiftKeyPressed, out JogMoves jogMoves)
        {

            switch (key)
            {
                case Key.Escape:
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}-key pressed", key));
                    jogMoves = JogMoves.None;
                    Abort(false);
                    return false;

                case Key.Down:
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}{1}-key pressed", shiftKeyPressed ? "shift-" : "", key));
                    if (shiftKeyPressed)
                    {
                        jogMoves = JogMoves.LinearAxisYNeg;
                    }
                    else
                    {
                        jogMoves = JogMoves.LinearAxisXNeg;
                    }
                    return true;

                case Key.Up:
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}{1}-key pressed", shiftKeyPressed ? "shift-" : "", key));
                    if (shiftKeyPressed)
                    {
                        jogMoves = JogMoves.LinearAxisYPos;
                    }
                    else
                    {
                        jogMoves = JogMoves.LinearAxisXPos;
                    }
                    return true;

                case Key.Left:
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}{1}-key pressed", shiftKeyPressed ? "shift-" : "", key));
                    if (shiftKeyPressed)
                    {
                        jogMoves = JogMoves.LinearAxisZPositionDown;
                    }
                    else
                    {
                        jogMoves = JogMoves.LinearAxisZPositionUp;
                    }
                    return true;

                case Key.Right:
                    Trace.WriteLine(Utils.Timestamp + string.Format(" {0}{1}-key pressed", shiftKeyPressed ? "shift-" : "", key));
                    if (shiftKeyPressed)
                    {
                        jogMoves = JogMoves.RotationalAxisNeg;
                    }
                    else
                    {
                        jogMoves = JogMoves.RotationalAxisPos;
                    }
                    return true;

                default:
                    jogMoves = JogMoves.None;
                    return false;
            }
        }
    }
}
