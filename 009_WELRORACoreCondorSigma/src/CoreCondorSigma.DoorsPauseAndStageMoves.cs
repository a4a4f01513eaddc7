/*
 * Manages door-open pause requests, abort-status handling, slow-speed mode, default memory limits
 * and system-state forwarding, and moves the stage between tool and camera positions. A pause
 * starts in RequestPause, which notifies subscribers, disables the joysticks and grants door
 * opening only when the machine is idle; otherwise it sets _pausePending, and EvaluatePauseRequest
 * retries the same check later. The public ToStagePosition overloads choose an offset from either
 * the measurement-unit camera or the active sensor, and the private overload adds that offset to
 * the start position. ActualMoveToStagePosition then performs the move with a fly height. While
 * leaving tool position, the code records LastKnownToolOrMuCameraPosition, which FinetuneOffset
 * later uses to work out and save a corrected offset.
 */
namespace WELRORA.CoreCondorSigma
{
    using Microsoft.Win32;
    using MoveApi;
    using NuGet.CameraService.Common;
    using NuGet.Lights.Common;
    using SharedClasses;
    using SigmaInterfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using BaseClasses;
    using UtilsManaged;
    using UtilsManaged45;
    using WELRORA.CameraManagementService.ServiceUI;
    using WELRORA.CoreCondorSigma.Viewmodels;
    using WELRORA.CoreCondorSigma.Views;
    using WELRORA.EasyJoysticks;
    using WELRORA.MeasurementUnitInterface;

    /// <summary>
    /// Main class
    /// </summary>
    public sealed partial class CoreCondorSigma : Motherboard, ITester, IServicesForAutomation, IMoveApi, ITesterSupportForFindingFiducial, ICameraControl, ICameraControlBasic, IMoveXY, IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable, IMoveZ, ILinearMoveApi, ISimpleMoveApi, ISimplePositionApi, IWrapAroundJoystick, IRotationalMoveApi, IMoveZWithTDDetection, IMoveApiWaferMap, IForceMeasurements, IForceReaderExtended, IForceReader, IRawForceCountReader, IGeneralControlApi, IWrapAroundMachineBusy, IRemotelyControllableBondTester, ISensorController, System.ComponentModel.INotifyPropertyChanged, IWaferTableHost, ITouchdownExecution, IAtomicStepsApi, ITesterSupportForWaferLoader, ITesterEvents, IAbortRequestProvider, IFindFiducialApi, ITesterSupportForEditingMethods, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, ISystemStateManager, IAnalogOutputProvider, IProgressIndicator, ISafetyOverrideWithSlowSpeedMode, IStageMover, IHasRightEdgeLeadframePositions, IBarcodeHost, IHasMaintenanceTasks, IApplyLoadProvider, IJoystickPropertyProvider, ILightController, IMasterLightProvider, IFiducialSink, IEquatable<CoreCondorSigma>, IVirtualAxesProvider, IExternalMotionPlatformEventHandler, ITouchdownDetectedEventHandler, IJoystickEventHandler, IPositionEventHandler, IPositionEventHandler2, ISafetyIssuesEventHandler, IExceptionEventHandler, IGetStagePosition, IDigitalIOProvider, IIOProvider
    {
        /// <summary>
        /// Returns a hash code for this <see cref="CoreCondorSigma"/>.
        /// </summary>
        /// <returns>Returns a hash code</returns>
        public override int GetHashCode()
        {
            // The camera-to-stage mappings are left out, as Equals does not compare them.
            var hash = base.GetHashCode();

            // Each setting's hash is XORed into the running value. Equal instances therefore hash
            // equally, while unequal ones may still collide, so the result cannot replace Equals.
            hash = hash ^ OptimizeMuWhenMovingToCameraPosition.GetHashCode();
            hash = hash ^ StagePositionForPicturesAfterMeasurement.GetHashCode();
            hash = hash ^ StagePositionForPicturesOfDie.GetHashCode();
            hash = hash ^ WaferMustBePushed.GetHashCode();
            hash = hash ^ WaferMustBeCleanedBeforeUnloading.GetHashCode();
            hash = hash ^ WaferTableMustBeCleanedAfterUnloading.GetHashCode();
            hash = hash ^ WaferTableCleaningSpeed.GetHashCode();
            hash = hash ^ GiveControlToRemoteHostAutomatically.GetHashCode();
            hash = hash ^ EnableLeadframeHandlingModule.GetHashCode();
            hash = hash ^ TemperatureCorrectionT0.GetHashCode();
            hash = hash ^ TemperatureCorrectionH0.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// Returns a <see cref="String" /> that represents the current <see cref="CoreCondorSigma" />.
        /// </returns>
        public override string ToString()
        {
            // The text is the base description followed by only the two picture stage positions,
            // separated by commas. The other settings in the hash do not appear in it.
            StringBuilder builder = new StringBuilder();
            builder.Append(base.ToString());
            builder.Append(", ");
            builder.Append(StagePositionForPicturesAfterMeasurement.ToString());
            builder.Append(", ");
            builder.Append(StagePositionForPicturesOfDie.ToString());
            return builder.ToString();
        }

        public void Scanned(string barcode)
        {
            // The barcode is logged on the caller's thread before any background work, so the log
            // keeps the scan order even if the reports finish later.
            Utils45.LogFunctionCall("barcode: '" + barcode + "'");
            // Reporting runs on a thread-pool task, so the scanner callback returns at once and is
            // not held up by the wafer loader.
            Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask("Report barcode");
                try
                {
                    // The cast on the next line turns a null WaferLoader into null, and the
                    // null-conditional call then skips the report.
                    Utils.ReportProgress("Barcode '" + barcode + "' detected");
                    ((IRemoteHost)WaferLoader)?.ReportBarcode(barcode);
                }
                catch (Exception ex)
                {
                    // Any exception from progress reporting or from the loader is handled inside
                    // the task, so it never escapes to the thread pool or to the scanner callback.
                    Utils.HandleException(ex, false);
                }
            });
        }

        /// <summary>
        /// The tool-change window needs an active sensor assembly, and its sensor builds the window
        /// from this machine, its measurement unit, the camera controls and an optional tweezer
        /// control.
        /// </summary>
        public Window GetWindowChangeTool(IUserRightsEvaluator userRightsEvaluator, UIElement concentricitywizard = null)
        {
            var sensorAssembly = CurrentlyActiveSensorAssembly;
            if (sensorAssembly == null)
            {
                // No window can be built without an active assembly, so the code fails loudly here
                // instead of returning null.
                throw new CoreCondorSigmaException("No sensor assembly", ApplicationErrors.NoSensorAssembly);
            }

            UIElement tweezer = null;
            // A tweezer control is created only when the mounted tool supports a tweezer;
            // otherwise null is passed on and the sensor builds the window without one.
            var hasTweezer = sensorAssembly.Tool as IHasTweezer;
            if (hasTweezer != null)
            {
                tweezer = GetTweezer(hasTweezer)?.GetUIElementControlManuallyTweezer(TweezerServiceLevel.Disabled, true, true, userRightsEvaluator);
            }

            var cameraControls = GetCameraControlsForChangeTool(userRightsEvaluator);
            // If the assembly has no sensor, the result is null and the caller gets no window.
            return sensorAssembly.Sensor?.GetWindowChangeTool(this, this.MeasurementUnit, sensorAssembly, cameraControls, tweezer, userRightsEvaluator, concentricitywizard);
        }

        public override IRotatingAxisControl GetRotationalAxisControl(RotationalAxis rotationalAxis)
        {
            // Only the Phi axis maps to an axis controller, namely the measurement unit. Every
            // other rotational axis returns null, so callers must check the result.
            if (rotationalAxis == RotationalAxis.Phi)
            {
                return this.MeasurementUnit;
            }

            return null;
        }

        protected override void EvaluatePauseRequest()
        {
            // Acts only on a pause that RequestPause could not grant at once, because the machine
            // was still busy when it was asked.
            if (_pausePending)
            {
                Trace.WriteLine(Utils.Timestamp + string.Format(string.Format(" {0}(), {1} = {2}: re-evaluate the request", Utils45.GetNameOfCallingFunction(), nameof(_pausePending), _pausePending)));
                // Repeats the same check RequestPause uses. Once the machine is idle, door opening
                // is granted and the flag is cleared, so the grant is issued only once per
                // request.
                if (DisableJoysticksAndCheckIfDoorsMayBeOpened())
                {
                    SafetyControl?.OpenDoorRequestGranted();
                    _pausePending = false;
                }
            }
        }

        /// <summary>
        /// The busy test depends on the mode. During automation only actual machine motion blocks
        /// the doors, while in manual use any busy state reported by SigmaBusy blocks them.
        /// </summary>
        private bool MayDoorsBeOpened()
        {
            if (RunningAutomation)
            {
                if (MachineMoving)
                {
                    Trace.WriteLine("  Doors may not be opened (MachineMoving)");
                    return false;
                }
            }
            else
            {
                if (SigmaBusy())
                {
                    Trace.WriteLine("  Doors may not be opened (SigmaBusy)");
                    return false;
                }
            }

            return true;
        }

        private bool DisableJoysticksAndCheckIfDoorsMayBeOpened()
        {
            // Joysticks are switched off before the check and stay off even when the doors may not
            // open yet, so no new manual motion can start while the pause waits.
            if (JoysticksEnabled)
            {
                EnableJoysticks(false);
            }

            return MayDoorsBeOpened();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Avoid obsolete change.")]
        protected override void HandleStatusAbortedBecauseOfForceLimitExceeded()
        {
            // Without an external motion platform a force-limit abort needs no extra handling
            // here. With one, the abort is only logged and the joystick state is left unchanged.
            if (externalMotionPlatform == null)
            {
                // do absolutely nothing.
            }
            else
            {
                Utils45.LogFunctionCall(this);
                Trace.WriteLine(Utils.Timestamp + string.Format(" {0}() No enable / disable joysticks.", Utils45.GetNameOfCallingFunction()));
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Avoid obsolete change.")]
        protected override void HandleStatusAbortedBecauseOfTouchdown()
        {
            // Nothing extra is done unless an external motion platform is attached.
            if (externalMotionPlatform == null)
            {
                // do absolutely nothing.
            }
            else
            {
                Utils45.LogFunctionCall(this);
                // The platform is told whether its joystick mapping was cut by a hardware
                // interrupt, so it can restore the mapping accordingly.
                if (externalMotionPlatform.WasJoystickMappingDisabledByHardwareInterrupt)
                {
                    // In that case the calling thread blocks for half a second before the platform
                    // is told to handle the touchdown abort.
                    Thread.Sleep(TimeSpan.FromSeconds(0.5));
                    externalMotionPlatform.HandleStatusAbortedBecauseOfTouchdown(true);
                }
                else
                {
                    externalMotionPlatform.HandleStatusAbortedBecauseOfTouchdown(false);
                }
            }
        }

        protected override void GenericEventDoorSwitches(bool gpSafetySwitch1, bool gpSafetySwitch2, bool gpSafetySwitch3)
        {
            //// Sigma: Door closed or opened      
            base.GenericEventDoorSwitches(gpSafetySwitch1, gpSafetySwitch2, gpSafetySwitch3);
            // The base class handles the door switches first. The standby sub-state is then set to
            // 'switch 3 open' only when switch 3 is configured to abort and is signalled. Every
            // other door event resets the sub-state to NotSpecified.
            if (this.SafetySwitch3CausesAbort && gpSafetySwitch3)
            {
                SystemStateManager?.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.StandBySafetySwitch3Open);
            }
            else
            {
                SystemStateManager?.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.NotSpecified);
            }
        }

        /// <summary>
        /// Returns the slow-speed state that actually took effect, which can differ from the
        /// requested one.
        /// </summary>
        public bool SlowSpeedModeActive(bool slowSpeedModeEnable)
        {
            if (slowSpeedModeProvider != null)
            {
                // Only enabling asks for confirmation. A request to disable is written to the
                // provider directly, without a dialog.
                if (slowSpeedModeEnable)
                {
                    // The modal popup must run on the UI dispatcher. The user's choice in the view
                    // model overwrites the requested value, so cancelling or unticking in the
                    // dialog turns the request into 'disabled'.
                    Wpf.MVVM.TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        ViewModelSlowSpeedModePopup vm = new ViewModelSlowSpeedModePopup();
                        ViewWindowSlowSpeedModePopup popup = new ViewWindowSlowSpeedModePopup() { DataContext = vm };
                        Wpf.MVVM.UtilsParentWindowTracking.WrapAroundShowDialogWindow(popup);
                        slowSpeedModeEnable = vm.SlowSpeedModeEnable;
                    }, "ViewModelSlowSpeedModePopup.SlowSpeedModeActive");
                }

                slowSpeedModeProvider.SlowSpeedModeEnabled = slowSpeedModeEnable;
            }
            else
            {
                // Without a provider, slow-speed mode cannot be active, so false is returned and a
                // configuration error is shown in a message box.
                slowSpeedModeEnable = false;
                Utils.ReportError(new CoreCondorSigmaEepromConfigurationException("No Slow-speed-mode provider available. Missing application extension?", ApplicationErrors.ConfigurationError) { ShowInMessageBox = true });
            }

            return slowSpeedModeEnable;
        }

        /// <summary>
        /// This function as a defensive measure: it will take effect when we don't find the saved memory thresholds on EEPROM.
        /// This function sets memory thresholds to the pre-defined default values. Defaults are defined based on memory threshold tests.
        /// </summary>
        internal void DefaultMemoryThresholds()
        {
            Utils45.LogFunctionCall(this);
            // Converts the RAM size into megabytes by dividing by 1024 × 1024.
            var MegaByteToByteDiv = 1024d * 1024;        // 1 megabyte = 1024 * 1024 bytes.
            var statMemoryInByte1 = Utils.GetAmountOfRam();
            var statMemoryInMegaByte = statMemoryInByte1 / MegaByteToByteDiv;
            int SignificantDigit = 2;

            // Each limit is about 1 GB or 2 GB below the one above it, rounded to two significant
            // digits and held at a fixed floor. With 2048 MB of RAM, critical is max(2500, about
            // 1000) = 2500. Warning is max(1700, about 1500) = 1700. Increasing is max(1300, a
            // negative value) = 1300.
            this.PrivateBytesLowerlimitCriticalInMByte = Math.Max(2500, Utils.LimitNumberOfSignificantDigits(statMemoryInMegaByte - 1 * 1024, SignificantDigit));
            // Warning is derived from the critical value already computed, so the order of these
            // three assignments matters.
            this.PrivateBytesLowerlimitWarningInMByte = Math.Max(1700, Utils.LimitNumberOfSignificantDigits(this.PrivateBytesLowerlimitCriticalInMByte - 1 * 1024, SignificantDigit));
            // Increasing is derived from the warning value, so it must be computed last.
            this.PrivateBytesLowerlimitIncreasingInMByte = Math.Max(1300, Utils.LimitNumberOfSignificantDigits(this.PrivateBytesLowerlimitWarningInMByte - 2 * 1024, SignificantDigit));
        }

        #region ITesterEvents

        /// <summary>
        /// The interface event is implemented explicitly and forwards to a private event, so it can
        /// only be raised from inside this class, through RequestPause.
        /// </summary>
        event EventHandler ITesterEvents.PauseRequested
        {
            add
            {
                this.localPauseRequested += value;
            }

            remove
            {
                this.localPauseRequested -= value;
            }
        }

        /// <summary>
        /// This is the backing event for ITesterEvents.PauseRequested, and RequestPause is the only
        /// place that raises it.
        /// </summary>
        private event EventHandler localPauseRequested;

        /// <summary>
        /// Like PauseRequested, this forwards to a private event, which RequestResume raises.
        /// </summary>
        event EventHandler ITesterEvents.ResumeRequested
        {
            add
            {
                this.localResumeRequested += value;
            }

            remove
            {
                this.localResumeRequested -= value;
            }
        }

        /// <summary>
        /// This is the backing event for ITesterEvents.ResumeRequested.
        /// </summary>
        private event EventHandler localResumeRequested;

        /// <summary>
        /// Requests a pause of the current process. 
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031: Do not catch general exception types", Justification = "Reviewed. Suppression is OK here.")]
        private void RequestPause()
        {
            // Logs the subscriber count, which is zero when nobody subscribed, so the log shows
            // whether the request reached anyone.
            Utils45.LogFunctionCall($"{localPauseRequested?.GetInvocationList().Length ?? 0} subscribers to PauseRequested", this.GetType());
            // Subscribers are notified before the door check, so they can begin pausing even when
            // the doors cannot be opened yet.
            this.localPauseRequested?.Invoke(this, null);

            // If the machine is still busy, the request is left pending and EvaluatePauseRequest
            // grants door opening later.
            if (DisableJoysticksAndCheckIfDoorsMayBeOpened())
            {
                SafetyControl?.OpenDoorRequestGranted();
            }
            else
            {
                Trace.WriteLine("Doors may not yet be opened");
                _pausePending = true;
            }
        }

        /// <summary>
        /// Requests a resume after the current process has been paused. This method may only be called
        /// after a pause operation was executed. A call to request a resume with no paused process results
        /// in an undefined behavior. 
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031: Do not catch general exception types", Justification = "Reviewed. Suppression is OK here.")]
        private void RequestResume()
        {
            // Resuming only notifies subscribers. It does not touch _pausePending and does not
            // re-enable the joysticks.
            Utils45.LogFunctionCall($"{localResumeRequested?.GetInvocationList().Length ?? 0} subscribers to ResumeRequested", this.GetType());
            this.localResumeRequested?.Invoke(this, null);
        }
        #endregion

        #region IProgressIndicator
        /// <summary>
        /// Sets the maximum progress index.
        /// </summary>
        public int MaxProgressIndex
        {
            // The property is write-only and is passed on only when an external progress indicator
            // exists. Otherwise the value is discarded.
            set
            {
                if (_externalProgressIndicator != null)
                {
                    _externalProgressIndicator.MaxProgressIndex = value;
                }
            }
        }

        /// <summary>
        /// Sets the current progress index.
        /// </summary>
        public int CurrentProgressIndex
        {
            // The property is write-only and, like MaxProgressIndex, is dropped when no external
            // indicator is set.
            set
            {
                if (_externalProgressIndicator != null)
                {
                    _externalProgressIndicator.CurrentProgressIndex = value;
                }
            }
        }
        #endregion

        public void SetSystemStateUnscheduledDownTime(SystemStateSubStateUnscheduledDownTime substate)
        {
            // This method and the four after it pass the sub-state on to the system state manager.
            // When no manager is present, the call is silently ignored.
            SystemStateManager?.SetSystemStateUnscheduledDownTime(substate);
        }

        public void SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime substate)
        {
            SystemStateManager?.SetSystemStateScheduledDownTime(substate);
        }

        public void SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime substate)
        {
            SystemStateManager?.SetSystemStateEngineeringTime(substate);
        }

        public void SetSystemStateStandByTime(SystemStateSubStateStandbyTime substate)
        {
            SystemStateManager?.SetSystemStateStandByTime(substate);
        }

        public void SetSystemStateProductiveTime(SystemStateSubStateProductiveTime substate)
        {
            SystemStateManager?.SetSystemStateProductiveTime(substate);
        }

        #region ILightController

        public IEnumerable<ILight> GetLightsOfStagePosition(StagePosition stagePosition)
        {
            // The stage position's numeric value is used as a camera index. If no camera exists at
            // that index, a null serial number is passed on to the light lookup.
            return CameraManagementService.GetLightsForCamera(CameraManagementService.GetCameraAt((int)stagePosition)?.GetSerialNumber());
        }
        #endregion

        private Point GetPositionDependentOffsetCorrection(StagePosition stagePosition, Position toolPosition)
        {
            // Each camera position has its own correction segment, which returns X and Y
            // corrections for the given tool position.
            switch (stagePosition)
            {
                case StagePosition.CameraPosition1:
                    if (segmentLeftCamera == null)
                    {
                        // A missing segment gives a zero correction (default Point), so
                        // uncalibrated cameras are left unchanged rather than causing an error.
                        return default(Point);
                    }

                    return new Point
                    {
                        X = this.segmentLeftCamera.GetCorrection_X(toolPosition),
                        Y = this.segmentLeftCamera.GetCorrection_Y(toolPosition)
                    };
                case StagePosition.CameraPosition2:
                    if (segmentRightCamera == null)
                    {
                        return default(Point);
                    }

                    return new Point
                    {
                        X = this.segmentRightCamera.GetCorrection_X(toolPosition),
                        Y = this.segmentRightCamera.GetCorrection_Y(toolPosition)
                    };
                case StagePosition.CameraPosition2a:
                    if (segmentLeftLeftCamera == null)
                    {
                        return default(Point);
                    }

                    return new Point
                    {
                        X = this.segmentLeftLeftCamera.GetCorrection_X(toolPosition),
                        Y = this.segmentLeftLeftCamera.GetCorrection_Y(toolPosition)
                    };
                case StagePosition.CameraPosition2b:
                    if (segmentRightRightCamera == null)
                    {
                        return default(Point);
                    }

                    return new Point
                    {
                        X = this.segmentRightRightCamera.GetCorrection_X(toolPosition),
                        Y = this.segmentRightRightCamera.GetCorrection_Y(toolPosition)
                    };
                // Tool and all other non-camera positions never receive a position-dependent
                // correction.
                default:
                    return default(Point);

            }
        }

        /// <summary>
        /// Allows the user to make small nervous adjustments to the offset between tool and camera
        /// </summary>
        /// <param name="parent"> The window to center the message box.</param>
        public void FinetuneOffset(Window parent)
        {
            Utils45.LogFunctionCall(this);
            Trace.WriteLine($"Current stage position = '{CustomEnumTypeConverter<StagePosition>.GetDescription(this.CurrentStagePosition)}'");

            // Fine-tuning happens only at stage positions that need an explicit move when the
            // stage is in tool position. At other positions the call does nothing.
            if (this.ExplicitMoveToStagePositionRequiredWhenInToolPosition(this.CurrentStagePosition))
            {
                // The recorded tool position is required, because the new offset is measured
                // relative to it. It is null when no move from tool to camera has happened since
                // start-up, and the call then throws.
                this.CheckToolPosition(LastKnownToolOrMuCameraPosition);
                var mappingForStagePosition = CameraToStagePositionMapping.GetByStagePosition(_cameraToStagePositionMappings, this.CurrentStagePosition);
                // Whether the image turns with the P axis decides how the P part of the offset is
                // treated. An unmapped position counts as false.
                bool imageMovesWithPAxis = mappingForStagePosition != null && mappingForStagePosition.ImageMovesWithPAxis;
                this.FinetuneOffset(parent, LastKnownToolOrMuCameraPosition.x, LastKnownToolOrMuCameraPosition.y, LastKnownToolOrMuCameraPosition.z, imageMovesWithPAxis);
            }
        }

        private void FinetuneOffset(Window parent, double xToolPosition, double yToolPosition, double zToolPosition, bool imageMovesWithPAxis)
        {
            // Finds the active sensor assembly's dictionary key, so the stored offset for this
            // sensor and stage position can be read.
            var currentOffset = GetKeyToFindThisSensorInDictionary(this.CurrentlyActiveSensorAssembly);
            var offsetToolCamera = GetSensorSpecificOffsetFromToolToCamera(currentOffset, this.CurrentStagePosition);

            // Only the P component of the stored offset is carried over. X, Y and Z are derived
            // from the recorded tool coordinates and the current stage.
            var newOffsetPoint = this.CalculateOffsetFromToolToCamera(xToolPosition, yToolPosition, zToolPosition, imageMovesWithPAxis, offsetToolCamera.p);
            // The default button is No, so pressing Enter keeps the old offset.
            if (MessageBoxResult.Yes ==
                Utils.MessageBoxImpl.MessageBoxShow(
                    parent,
                    Resources.Save_the_current_offset_to_the_tool_position_as_the_new_offset_from_tool_to_camera,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                )
            {
                // The offset is saved either to the measurement-unit camera table or to the
                // sensor-specific table, matching the table that ToStagePosition reads from.
                if (this.cameraOnMuPositionAssumed)
                {
                    this.SetOffsetFromMuCameraToCamera(this.CurrentStagePosition, newOffsetPoint);
                }
                else
                {
                    this.SetSensorSpecificOffsetFromToolToCamera(this.CurrentStagePosition, newOffsetPoint);
                }
            }
        }

        private void CheckToolPosition(Position position)
        {
            // A null position means no tool position was recorded while leaving tool position, so
            // there is nothing to measure from or return to.
            if (position == null)
            {
                throw new ToolPositionUnknownException("The Sigma does not know what the last known tool (or tool camera) position was. " +
                                                       "This happens when attempting to return from camera to tool position, " +
                                                       "without a proper previous move from tool to camera." + Environment.NewLine +
                                                       " For example after restart of the software (or when cheating with the positions)");
            }
        }

        public void ToStagePosition(Position startPosition, StagePosition stagePosition)
        {
            // Uses AbsPositionRmuRotationZ as the fly height and the configured camera
            // optimisation setting.
            this.ToStagePosition(startPosition, stagePosition, AbsPositionRmuRotationZ);
        }

        #region IMoveApi

        public void ToStagePosition(Position startPosition, StagePosition stagePosition, double flyHeight, BasePELVILIAVector programmedToolToCameraOffset, bool optimizeMuWhenMovingToCameraPosition)
        {
            // The offset comes from the measurement-unit camera table or from the active sensor's
            // accurate offset for this start position, depending on the assumed camera mounting.
            var offset = this.cameraOnMuPositionAssumed
                ? GetOffsetFromMuCameraToCamera(stagePosition)
                : GetSensorSpecificOffsetFromToolToCameraAccurate(stagePosition, startPosition, true);

            // Because the doughnut is rotated relative to the angle of the wedge (the rotation axis), correct it.
            var offsetToBeUsed = new BaseXYZPVector(programmedToolToCameraOffset) { p = offset.p };

            // Passes the caller's optimisation flag on instead of the configured
            // OptimizeMuWhenMovingToCameraPosition.
            this.ToStagePosition(startPosition, stagePosition, flyHeight, offsetToBeUsed, optimizeMuWhenMovingToCameraPosition);
        }

        public void ToStagePosition(Position startPosition, StagePosition stagePosition, double flyHeight)
        {
            // Same offset choice as the overload above, but the whole stored offset is used, with
            // no programmed X, Y or Z.
            var offset = this.cameraOnMuPositionAssumed
                ? GetOffsetFromMuCameraToCamera(stagePosition)
                : GetSensorSpecificOffsetFromToolToCameraAccurate(stagePosition, startPosition, true);
            this.ToStagePosition(startPosition, stagePosition, flyHeight, offset, this.OptimizeMuWhenMovingToCameraPosition);
        }

        private void ToStagePosition(Position startPosition, StagePosition stagePosition, double flyHeight, BaseXYZPVector offset, bool optimizeMuWhenMovingToCameraPosition)
        {
            // The fly height is logged after multiplying by 1e6 and labelled µm, so it is given in
            // metres.
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}(startPosition: {1}, {2}, {3}: {4:F0} [µm])", Utils45.GetNameOfCallingFunction(), startPosition, stagePosition, nameof(flyHeight), 1e6 * flyHeight));
            if (startPosition == null)
            {
                // There is nothing to add the offset to, so the move fails before any axis is
                // touched.
                throw new ToolPositionUnknownException("Tool (or tool camera) position unknown (happens when restarting the software while the stage is in camera position)");
            }

            // Checks that moves are allowed before any state changes, so a refused move leaves the
            // recorded tool position and the P-axis mode as they were.
            this.CheckIfAllMovesAreAllowed();

            Utils.ReportProgress($"Moving to {CustomEnumTypeConverter<StagePosition>.GetDescription(stagePosition)}");

            // The tool position is recorded only when leaving tool position or the retracted
            // wafer-handling position. Moves between camera positions keep the position recorded
            // earlier.
            if (this.CurrentStagePosition == StagePosition.ToolPosition || this.CurrentStagePosition == StagePosition.WaferHandlingRetracted)
            {
                LastKnownToolOrMuCameraPosition = this.GetPosition(true, true);
                CheckToolPosition(startPosition);
            }

            // The virtual P axis is turned off first, so the move and the position reads use the
            // real P axis.
            SwitchToVirtualPAxis(false);
            var mappingForStagePosition = CameraToStagePositionMapping.GetByStagePosition(_cameraToStagePositionMappings, stagePosition);
            var imageMovesWithPAxis = mappingForStagePosition != null && mappingForStagePosition.ImageMovesWithPAxis;
            // The target is the start position plus the offset on X, Y and Z. For example, start x
            // = 0.010 and offset x = 0.050 give x = 0.060. P takes the offset's value only when
            // the image turns with P; otherwise P stays where it started.
            var newPosition = new PositionWithEnabledAxes(new Position
            {
                x = startPosition.x + offset.x,
                y = startPosition.y + offset.y,
                z = startPosition.z + offset.z,
                p = imageMovesWithPAxis ? offset.p : startPosition.p
            });

            Trace.WriteLine($"{nameof(newPosition)}: {newPosition}");

            // Camera-specific optimisation is used only for positions mapped as used for computer
            // vision.
            var optimizeForCameraPosition = mappingForStagePosition != null && mappingForStagePosition.UsedForComputerVision;
            this.ActualMoveToStagePosition(startPosition, newPosition, stagePosition, flyHeight, optimizeForCameraPosition, optimizeMuWhenMovingToCameraPosition);

            if (mappingForStagePosition != null)
            {
                // After the move, the virtual P axis is switched on only for computer-vision
                // positions whose image turns with P. In every other mapped case it stays off.
                bool switchToVirtualPAxis = mappingForStagePosition.UsedForComputerVision && mappingForStagePosition.ImageMovesWithPAxis;
                this.SwitchToVirtualPAxis(switchToVirtualPAxis);
                if (switchToVirtualPAxis)
                {
                    // NOTE: user P position always relative to stage coordinate system. Images in tweezer sorting mode move with the stage.
                    // Position in tweezer sorting mode always in relation to the stage, never to the camera.
                    var newPositionVirtualPAxis = new PositionWithEnabledAxes { MoveP = true, ApplyConcentricityCorrection = false, p = startPosition.p };
                    // The virtual P axis is then driven back to the start P value at the user's
                    // maximum P velocity, so the user-visible P matches the one before the move.
                    var arfVelocity1 = new Velocity { p = maxVelocityUser.p };
                    this.GotoPositionP(newPositionVirtualPAxis, arfVelocity1);
                }
            }
        }

        public bool StagePositionHasRotatedToolToCameraOffset(StagePosition stagePosition)
        {
            return CameraToStagePositionMapping.HasRotatedToolToCameraOffset(stagePosition);
        }

        private bool DoPAxisHysteresisElimitation(StagePosition stagePosition)
        {
            // The extra pre-move needs a P axis with an external controller. Without a measurement
            // unit or a P axis, no pre-move is made.
            if (base.MeasurementUnit == null || base.MeasurementUnit.AxisP == null || !base.MeasurementUnit.AxisP.HasExternalAxisController)
            {
                return false;
            }

            // Only camera positions 1 and 2 get the pre-move. All other stage positions move in a
            // single step.
            return stagePosition == StagePosition.CameraPosition1 || stagePosition == StagePosition.CameraPosition2;
        }

        [SuppressMessage("Microsoft.Design", "CA1031: Do not catch general exception types", Justification = "")]
        private void ActualMoveToStagePosition(Position startPosition, PositionWithEnabledAxes newPosition, StagePosition stagePosition, double flyHeight, bool optimizeForCameraPosition, bool optimizeMuWhenMovingToCameraPosition)
        {
            // The current camera position is cleared before moving, so no camera position is
            // reported while the stage is in motion.
            ClearCurrentCameraPosition(this.MachineSpecificStagePositionsWithCamera);
            Position currentPosition;
            try
            {
                // Make sure current position is from XY-Table, not from XYTableMap distance calculation
                if (this.EnableXYTableMap && this.UseMultipleXYTableMapValues)
                {
                    // With a multi-value XY table map, the start position is taken from the map
                    // command for this stage position instead of from a plain position read.
                    currentPosition = this.SendCommandMotionEnableXYTableMapExGetNewPosition(true, stagePosition);
                }
                else
                {
                    currentPosition = this.GetPosition(false, true);
                }

                if (DoPAxisHysteresisElimitation(stagePosition))
                {
                    // P is first driven to 5° as part of the same fly-height move, so the final P
                    // move always arrives from that side.
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, $"{Utils45.GetNameOfCallingFunction()}() hysteresis elimination for EMPv2 P-axis , first moving to {5d} [°]."));
                    PositionWithEnabledAxes newPositionWithPAxis40 = new PositionWithEnabledAxes(newPosition) { p = 5d };
                    SetStagePositionRestoreOnError(stagePosition, () => this.GotoPositionWithFlyHeight(newPositionWithPAxis40, currentPosition, flyHeight, optimizeMuWhenMovingToCameraPosition, optimizeForCameraPosition, CameraMovesControlXYSimultanously));
                    // The position is read again after the pre-move, so the final move starts from
                    // where the stage really is.
                    currentPosition = this.GetPosition(false, true);
                }

                // Both moves are wrapped by SetStagePositionRestoreOnError with the target stage
                // position.
                SetStagePositionRestoreOnError(stagePosition, () => this.GotoPositionWithFlyHeight(newPosition, currentPosition, flyHeight, optimizeMuWhenMovingToCameraPosition, optimizeForCameraPosition, CameraMovesControlXYSimultanously));
            }
            catch (ToolProtectionLimitExceededException)
            {
                // Only a move to tool position is handled here. In every case the exception is
                // rethrown after the check.
                if (stagePosition == StagePosition.ToolPosition)
                {
                    // The tool was not moved (because the protection limit was exceeded). So reset to the current position.
                    if (!this.GetPosition(false, true).Equals(startPosition))
                    {
                        // If the stage is not at the start position, the stage position is set
                        // back to tool position before the exception is rethrown.
                        SetStagePosition(stagePosition);
                    }
                }

                throw;
            }

            // Progress is reported only after a successful move, because any exception leaves this
            // method before this line.
            Utils.ReportProgress($"Current stage position = '{CustomEnumTypeConverter<StagePosition>.GetDescription(this.CurrentStagePosition)}'");
        }

        /// <summary>
        /// Returns true as soon as one axis differs from the target by more than its tolerance.
        /// Axes are checked in the order X, Y, Z, P, and the first mismatch skips the rest.
        /// </summary>
        private bool MoveRequired(Position source, Position target)
        {
            const double XyThreshold = 3.6e-7;
            const double zThreshold = 3.6e-7;
            const double pThreshold = 0.01;

            bool result = false;
            // The tolerance band is closed, so a difference exactly equal to the threshold still
            // counts as no move. For example, source x = 0 and target x = 2e-7 lie inside ±3.6e-7,
            // so no move is needed.
            if (source.x < target.x - XyThreshold || source.x > target.x + XyThreshold)
            {
                result = true;
            }

            if (result == false)
            {
                if (source.y < target.y - XyThreshold || source.y > target.y + XyThreshold)
                {
                    result = true;
                }
            }

            if (result == false)
            {
                if (source.z < target.z - zThreshold || source.z > target.z + zThreshold)
                {
                    result = true;
                }
            }

            if (result == false)
            {
                // P uses a much wider tolerance of ±0.01, so a difference of 0.005 still counts as
                // no move.
                if (source.p < target.p - pThreshold || source.p > target.p + pThreshold)
                {
                    result = true;
                }
            }

            return result;
        }

        #endregion
    }
}
