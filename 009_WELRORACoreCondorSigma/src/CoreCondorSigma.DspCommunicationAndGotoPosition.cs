/*
 * Receives motion-platform commands from the DSP and sends status packets back to it, switches the
 * P axis between real and virtual, and moves the stage to target positions. Incoming commands are
 * decoded and discarded until a first InitialiseCommand arrives. After that they are either passed
 * straight to the motion platform or queued, under a lock on the command queue, depending on a
 * shared flag. Each outgoing packet is a byte list that starts with the ExternalMotionPlatformGen2
 * group byte and a command byte. The public and internal GotoPosition overloads fill in the
 * missing current position, velocity or simultaneity and end in the private
 * GotoPositionWithFlyHeight, GotoPositionXY and GotoPositionP steps, which decide the order of the
 * Z, P and XY moves. GoToPositionUntilEvent runs the move on the caller's thread while a
 * background task watches for a stop event, cancellation or a 100 second timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WELRORA.MoveApi;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using System.Collections;
using System.Globalization;
using WELRORA.UtilsManaged45;
using System.Text;
using System.ComponentModel;
using WELRORA.CondorSigma;
using System.Xml.XPath;
using System.Security;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WELRORA.EasyJoysticks;
using System.Linq.Expressions;

namespace WELRORA.CoreCondorSigma
{
    public sealed partial class CoreCondorSigma : Motherboard,
                                                  ITester,
                                                  IServicesForAutomation,
                                                  IMoveApi, ITesterSupportForFindingFiducial,
                                                  ICameraControl,
                                                  ICameraControlBasic,
                                                  IMoveXY, IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable, IMoveZ,
                                                  ILinearMoveApi, ISimpleMoveApi, ISimplePositionApi, IWrapAroundJoystick, IRotationalMoveApi, IMoveZWithTDDetection,
                                                  IMoveApiWaferMap,
                                                  ITesterSupportForEditingMethods,
                                                  IFindFiducialApi,
                                                  IForceMeasurements, IForceReaderExtended, IForceReader, IRawForceCountReader,
                                                  IGeneralControlApi, IWrapAroundMachineBusy, IRemotelyControllableBondTester, ISensorController, INotifyPropertyChanged, IWaferTableHost,
                                                  ITouchdownExecution,
                                                  IAtomicStepsApi,
                                                  ITesterSupportForWaferLoader,
                                                  ITesterEvents,
                                                  WELRORA.UtilsManaged.IAbortRequestProvider,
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
                                                  ILightController, IMasterLightProvider,
                                                  IFiducialSink, IEquatable<CoreCondorSigma>,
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
        private const int FrameRatePollTime = 10;

        // Read under the lock on queuedIExternalMotionPlatformCommands; while it is false, every
        // accepted command is enqueued instead of being passed to the platform.
        private bool externalMotionPlatformInitializedAndQueueEmptied;
        // Latches to true on the first decoded InitialiseCommand; until then every decoded command
        // is traced as discarded and never reaches the platform or the queue.
        private bool firstInitialiseCommandReceived;

        // Defaults to "Off" unless configured otherwise; only LogReceiveMessageFromSigmaForHfPlc
        // checks it, and the EMP2 log helpers below write unconditionally.
        private static readonly TraceSwitch tslogDspPlcCommunication = new TraceSwitch("tslogDspPlcCommunication",
                                                                                       "Trace communication with DSP of platform controller", "Off"); // Off Info Verbose

        // Forwarded as enableOptimizationForCamera by the public GotoPositionWithFlyHeight
        // overloads that take a Velocity.
        public bool OptimizeMuWhenMovingToCameraPosition { get; set; }

        // Decodes one command starting at index i; Data2Command advances i through the ref
        // argument, and the advanced index is returned so the caller can continue parsing the same
        // buffer. A null command is ignored, but the advanced index is still returned.
        protected override int QueueOrPassExternalMotionPlatformCommand(byte minorCommand, byte[] data, int i)
        {
            var enumValue = (eventGroupExternalMotionPlatform) minorCommand;
            var command = this.Data2Command(enumValue, data, ref i);
            if (command != null)
            {
                // The InitialiseCommand that sets the latch is not consumed here; it falls through
                // to the same pass-or-queue step as every later command.
                if (!firstInitialiseCommandReceived && (command is InitialiseCommand))
                    firstInitialiseCommandReceived = true;

                if (firstInitialiseCommandReceived)
                {
                    // Holding the lock makes the flag check and the enqueue a single step with
                    // respect to any other code that locks the same queue.
                    lock (queuedIExternalMotionPlatformCommands)
                    {
                        if (externalMotionPlatformInitializedAndQueueEmptied) //empty
                        {
                            try
                            {
                                // Only CommandExecutionFailedException is caught; it is wrapped
                                // with the CommandExecutionFailed code and passed to
                                // Utils.HandleException, so the method still returns the index.
                                // Any other exception leaves the method.
                                command.Pass(this.externalMotionPlatform, this);
                            }
                            catch (CommandExecutionFailedException ex)
                            {
                                string errorMessage = "Command execution failed";
                                Utils.HandleException(new CommandExecutionFailedException(errorMessage, SigmaInterfaceApplicationErrors.CommandExecutionFailed, ex), false);
                            }
                        }
                        else
                        {
                            Trace.WriteLine("Command added to queue: " + command.GetType().Name);
                            queuedIExternalMotionPlatformCommands.Enqueue(command);
                        }
                    }
                }
                else
                {
                    Trace.WriteLine(Utils45.GetNameOfCallingFunction("QueueOrPassExternalMotionPlatformCommand") + "(" + command.ToString() + "): " +
                        "Discarded, wait for Initialise command first.");
                }

            }

            return i;
        }

        public void SwitchToVirtualPAxis(bool enable)
        {
            this.SwitchToVirtualAxis(MotionAxes.P, enable);
        }

        // The nullable comparison with true returns false when MeasurementUnit or AxisP is null,
        // so an absent P axis counts as not virtual.
        public bool PAxisIsVirtual()
        {
            return  (this.MeasurementUnit?.AxisP?.IsVirtual) == true;
        }

        // Only the P axis is supported; other axes are traced and ignored. The configuration
        // command is sent only when the requested state differs from the axis flag, unless
        // unconditionally is set, which resends the current state.
        private void SwitchToVirtualAxis(MotionAxes motionAxis, bool enable, bool unconditionally = false)
        {
            Utils45.LogFunctionCall($"{nameof(enable)}: {enable}");
            if (motionAxis != MotionAxes.P)
            {
                Trace.WriteLine($"  not supported for {motionAxis}-axis");
                return;
            }

            var rotationalAxis = this.MeasurementUnit?.AxisP;
            if (rotationalAxis == null)
            {
                Trace.WriteLine($"  ignored, no P-axis");
                return;
            }

            var stateChanged = rotationalAxis.IsVirtual != enable;
            if (!stateChanged && !unconditionally)
                return;

            this.SendCommandConfigurationSwitchToVirtualAxis(motionAxis, enable);
            // The local flag is updated only after the send, so if the send throws, the axis keeps
            // its previous IsVirtual value.
            rotationalAxis.IsVirtual = enable;
        }

        // Packet layout: group byte, PositionUpdate byte, axis byte, then the bytes of the
        // position produced by TesterBitConverter.
        private void SendCommandExternalMotionPlatformPositionUpdate(MotionAxes motionAxis, double position)
        {
            List<byte> data = new List<byte> { (byte)commandGroups.ExternalMotionPlatformGen2, (byte)commandGroupExternalMotionPlatform.PositionUpdate, (byte)motionAxis };
            data.AddRange(TesterBitConverter.GetBytes(position));
            this.SendFromExternalMotionPlatformDataToDsp(data);
        }
        // Three-byte packet: group, InPosition and axis, with no payload.
        internal void SendCommandExternalMotionPlatformInPosition(MotionAxes motionAxis)
        {
            List<byte> data = new List<byte> { (byte)commandGroups.ExternalMotionPlatformGen2, (byte)commandGroupExternalMotionPlatform.InPosition, (byte)motionAxis }; // NEW CONDOR2
            SendFromExternalMotionPlatformDataToDsp(data);
        }

        internal void SendCommandExternalMotionPlatformHomingReady(MotionAxes motionAxis)
        {
            List<byte> data = new List<byte> { (byte)commandGroups.ExternalMotionPlatformGen2, (byte)commandGroupExternalMotionPlatform.HomingReady, (byte)motionAxis }; // NEW CONDOR2
            SendFromExternalMotionPlatformDataToDsp(data);
        }

        // If CheckSoftwareVersion rejects the connected DSP software against
        // minimumVersionEMPv2AxisBlockedEvent, nothing is sent. Otherwise the packet carries the
        // axis byte and the blocked direction byte.
        internal void SendCommandExternalMotionPlatformAxisBlockedInDirection(MotionAxes motionAxis, MotionDirection blockedDirection)
        {
            if (!this.CheckSoftwareVersion(this.minimumVersionEMPv2AxisBlockedEvent, nameof(SendCommandExternalMotionPlatformAxisBlockedInDirection)))
                return;

            var data = new List<byte> { (byte)commandGroups.ExternalMotionPlatformGen2, (byte)commandGroupExternalMotionPlatform.AxisBlockedInDirection, (byte)motionAxis, (byte)blockedDirection };
            SendFromExternalMotionPlatformDataToDsp(data);
        }

        // The flag is encoded as a single byte, 1 for enabled and 0 for disabled, after the group
        // and command bytes, with no axis byte.
        internal void SendCommandExternalMotionPlatformJoystickMappingEnabled(bool enabled)
        {
            List<byte> data = new List<byte> { (byte)commandGroups.ExternalMotionPlatformGen2, (byte)commandGroupExternalMotionPlatform.JoystickMappingEnabled, enabled ? (byte)1 : (byte)0 };
            SendFromExternalMotionPlatformDataToDsp(data);
        }
        internal void SendCommandExternalMotionPlatformTouchdown(MotionAxes motionAxis, bool tdIsActive)
        {
            List<byte> data = new List<byte> { (byte)commandGroups.ExternalMotionPlatformGen2, (byte)commandGroupExternalMotionPlatform.Touchdown, (byte)motionAxis, tdIsActive ? (byte)1 : (byte)0 }; // NEW CONDOR2
            SendFromExternalMotionPlatformDataToDsp(data);
        }
        // No axis byte here: the error code is cast to int and appended as the bytes
        // TesterBitConverter produces for that int.
        internal void SendCommandExternalMotionPlatformExeption(errorEnums errorcode)
        {
            List<byte> data = new List<byte> { (byte)commandGroups.ExternalMotionPlatformGen2, (byte)commandGroupExternalMotionPlatform.Exception };
            data.AddRange(TesterBitConverter.GetBytes((int)errorcode));
            SendFromExternalMotionPlatformDataToDsp(data);
        }
        // Same layout as the position update, but with the SetJoystickValue command byte and the
        // value in place of the position.
        internal void SendCommandExternalMotionPlatformSetJoystickValue(MotionAxes motionAxis, double position)
        {
            List<byte> data = new List<byte> { (byte)commandGroups.ExternalMotionPlatformGen2, (byte)commandGroupExternalMotionPlatform.SetJoystickValue, (byte)motionAxis };
            data.AddRange(TesterBitConverter.GetBytes(position));
            SendFromExternalMotionPlatformDataToDsp(data);
        }
        #region DSP communication

        // Writes only when the switch is at Info level or higher, so at the default "Off" level
        // these messages are dropped.
        private static void LogReceiveMessageFromSigmaForHfPlc(String msg)
        {
            if (tslogDspPlcCommunication.TraceInfo)
                Trace.WriteLine(Utils.Timestamp + " < Sigma-MessageFromSigmaForHfPlc." + msg);
        }

        // CallerMemberName supplies the calling method's name, so a call from a method named Foo
        // logs "< EMP2.Foo()" after the timestamp.
        private static void LogReceiveSmartFromEMP2NoParams([CallerMemberName] string nameCallingFunction = "")
        {
            Trace.WriteLine(Utils.Timestamp + " < EMP2." + nameCallingFunction + "()");
        }

        private static void LogReceiveSmartFromEMP2WithParams(string parameters, [CallerMemberName] string nameCallingFunction = "")
        {
            Trace.WriteLine(Utils.Timestamp + " < EMP2." + nameCallingFunction + "(" + parameters + ")");
        }

        #endregion

        // Throws if any one of the touchdown flag or the two tool-protection flags is set; it
        // returns normally only when all three are clear.
        public void CheckIfAllMovesAreAllowed()
        {
            if (this.TDDetectedTDSensor || this.ToolProtectionErrorTDSensor || this.ToolProtectionErrorForceSensor)
                throw new CoreCondorSigmaException("Not moving because touchdown or toolprotect is active",
                                                   ApplicationErrors.ToolTouchingTestPieceException);
        }

        // Blocks the caller for the whole move. The move runs on this thread, and a long-running
        // task waits on four handles to stop or abort it. Exceptions raised inside the watcher go
        // to Utils.HandleException and do not reach this method's caller, and failures of the move
        // itself are handled as expected exceptions.
        public void GoToPositionUntilEvent(LinearAxis axis, double targetPosition, double speed, EventWaitHandle stopConditionEvent, CancellationToken token)
        {
            ManualResetEvent positionReached = new ManualResetEvent(false);
            ManualResetEvent moveAborted = new ManualResetEvent(false);

            try
            {
                this.AbortInProgress = false;
                // Clearing the stop event first keeps a signal left from an earlier use from
                // stopping this move at once.
                stopConditionEvent.Reset();

                Task.Factory.StartNew(() =>
                                      {
                                          Utils45.LogStartBackgroundTask();
                                          try
                                          {
                                              // WaitAny returns the lowest index among the handles
                                              // that are signalled, so a stop event wins over
                                              // cancellation, and both win over positionReached
                                              // when they arrive together.
                                              switch (WaitHandle.WaitAny(new WaitHandle[] { stopConditionEvent, token.WaitHandle, positionReached, moveAborted }, 
                                                                         TimeSpan.FromSeconds(100)))
                                              {
                                                  // The stop condition ends the move with StopMotion
                                                  // and no exception, which is the normal way to
                                                  // finish when the awaited event occurs.
                                                  case 0:
                                                      Trace.WriteLine("stopConditionEvent fired");
                                                      this.StopMotion();
                                                      return;
                                                  // Cancellation aborts the motion and then throws;
                                                  // the catch below hands that exception to
                                                  // Utils.HandleException, so it is not rethrown to
                                                  // the caller.
                                                  case 1:
                                                      Trace.WriteLine("token fired");
                                                      this.Abort(false);
                                                      throw new CoreCondorSigmaException($"User cancelled",
                                                                                              ApplicationErrors.PositioningExpectedEventCancelled);
                                                  case 2:
                                                      Trace.WriteLine("positionReached fired");
                                                      break;
                                                  // Set by the move's catch block below, so the
                                                  // watcher exits without stopping or aborting again.
                                                  case 3:
                                                      // moveAborted, do nothing
                                                      break;
                                                  // After 100 seconds with no handle signalled, motion
                                                  // is aborted and the timeout exception is handled in
                                                  // the catch below.
                                                  case WaitHandle.WaitTimeout:
                                                      Trace.WriteLine("WaitTimeout fired");
                                                      this.Abort(false);
                                                      throw new CoreCondorSigmaException($"Timeout of {100} [s] exceeded while waiting for detection of a leadframe (should not happen)",
                                                                                              ApplicationErrors.PositioningExpectedEventUnexpectedTimeout);
                                              }
                                          }
                                          catch (Exception ex)
                                          {
                                              Utils.HandleException(ex, false);
                                          };
                                      },
                                      token,
                                      TaskCreationOptions.LongRunning,
                                      TaskScheduler.Default);

                try
                {
                    // LinearAxes is indexed by the LinearAxis enum value, and the axis's current
                    // AbsPosition is passed as the starting point of the absolute move.
                    var condorAxis = (BaseAxisLinear)this.LinearAxes[(int)axis];
                    this.LinearAxisMoveAbsolute(LinearAxis2MotionAxes(axis), targetPosition, condorAxis.AbsPosition, speed, true);
                    // Reached only when the move returns normally, which releases the watcher
                    // through case 2.
                    positionReached.Set();
                }
                catch (Exception ex)
                {
                    // Signalling moveAborted before handling the exception lets the watcher leave
                    // through case 3 instead of waiting for the timeout.
                    moveAborted.Set();
                    Utils.HandleExpectedException(ex, false);
                }
            }
            finally
            {
                // Cleared on entry and again here, so an abort raised during this move does not
                // carry over to later moves.
                this.AbortInProgress = false;
                moveAborted.Dispose();
                positionReached.Dispose();
            }
        }

        // Moves to the target using SafeZHeight as fly height, with camera optimization off.
        // MoveX, MoveY and MoveZ are enabled explicitly, while MoveP is left unset in the
        // initializer.
        internal void GotoPositionXYSimultanouslyWithFlyHeight(in Position targetPosition, bool xySimultanously)
        {
            var currentPosition = this.GetPosition(true, true);

            var posWithEnabledAxes = new PositionWithEnabledAxes
            {
                x = targetPosition.x,
                y = targetPosition.y,
                z = targetPosition.z,
                p = targetPosition.p,
                
                MoveX = true,
                MoveY = true,
                MoveZ = true
            };

            GotoPositionWithFlyHeight(posWithEnabledAxes, currentPosition, SafeZHeight, 
                                      false, false, xySimultanously);
        }

        internal void GotoPositionWithFlyHeight(in PositionWithEnabledAxes targetPosition, in Position currentPosition, double flyHeight,
                                                bool enableOptimizationForCamera, bool optimizeForCameraPosition, bool xySimultanously = true)
        {
            // With simultaneous XY, the velocity comes from PositionToMaxVelocityXY based on the
            // two positions and maxVelocityUser; otherwise maxVelocityUser is used unchanged.
            var velocity = xySimultanously ? PositionToMaxVelocityXY(targetPosition, currentPosition, maxVelocityUser) : maxVelocityUser;
            GotoPositionWithFlyHeight(in targetPosition, in currentPosition, in velocity, flyHeight,
                                      enableOptimizationForCamera, optimizeForCameraPosition, xySimultanously);
        }

        public void GotoPositionWithFlyHeight(PositionWithEnabledAxes targetPosition, Position currentPosition, Velocity velocity,  double flyHeight,
                                              bool optimizeForCameraPosition, bool? xySimultanously)
        {
            // A null xySimultanously falls back to CameraMovesControlXYSimultanously, and camera
            // optimization is enabled according to OptimizeMuWhenMovingToCameraPosition.
            GotoPositionWithFlyHeight(in targetPosition, in currentPosition, in velocity, flyHeight,
                                      OptimizeMuWhenMovingToCameraPosition, optimizeForCameraPosition, 
                                      xySimultanously ?? this.CameraMovesControlXYSimultanously);
        }

        public void GotoPositionWithFlyHeight(PositionWithEnabledAxes targetPosition, Velocity velocity,  double flyHeight,
                                              bool optimizeForCameraPosition, bool? xySimultanously)
        {
            // Same as the overload above, except that the current position is read here with
            // GetPosition(true, true).
            var currentPosition = this.GetPosition(true, true);
            GotoPositionWithFlyHeight(in targetPosition, in currentPosition, in velocity, flyHeight, 
                                      OptimizeMuWhenMovingToCameraPosition, optimizeForCameraPosition, 
                                      xySimultanously ?? this.CameraMovesControlXYSimultanously);
        }

        public void GotoPosition(PositionWithEnabledAxes targetPosition, double speed, bool xySimultanously)
        {
            // These GotoPosition overloads read the current position with GetPositionRaw, unlike
            // the fly-height overloads, which use GetPosition(true, true).
            var currentPosition = this.GetPositionRaw();
            // The scalar speed is turned into a per-axis velocity from the target and current
            // positions by SpeedToVelocityXY.
            var velocity = this.SpeedToVelocityXY(targetPosition, currentPosition, speed);
            
            GotoPosition(targetPosition, currentPosition, velocity, xySimultanously);
        }

        public void GotoPosition(PositionWithEnabledAxes targetPosition, Velocity velocity,  bool? xySimultanously)
        {
            var currentPosition = this.GetPositionRaw();
            GotoPosition(targetPosition, currentPosition, velocity, 
                         xySimultanously ?? this.CameraMovesControlXYSimultanously);
        }

        internal void GotoPosition(in PositionWithEnabledAxes targetPosition, bool xySimultanously)
        {
            var currentPosition = this.GetPositionRaw();
            GotoPosition(targetPosition, currentPosition, xySimultanously);
        }

        internal void GotoPosition(in PositionWithEnabledAxes targetPosition, in Position currentPosition, bool xySimultanously)
        {
            // Without an explicit velocity, maxVelocityUser is used as is, with no per-axis
            // scaling for simultaneous XY.
            GotoPosition(targetPosition, currentPosition, maxVelocityUser, xySimultanously);
        }

        // Camera optimization applies only when it is enabled and the measurement unit has more
        // than one sensor assembly. When optimizing, tool-protection limits are changed before the
        // unit rotates and before XY moves. When undoing, the rotation is reverted and the limits
        // are restored only after XY has arrived.
        private void GotoPositionXY(in PositionWithEnabledAxes targetPosition, in Position currentPosition, in Velocity velocity,
                                    bool enableOptimizationForCamera, bool optimizeForCameraPosition, bool xySimultanously)
        {
            if (enableOptimizationForCamera && MeasurementUnit != null && MeasurementUnit.MaxNrOfSensorAssemblies > 1)
            {
                if (optimizeForCameraPosition)
                {
                    this.SetToolProtectionLimits(true, true, "because we will optimize Measurement Unit rotation for camera position");
                    MeasurementUnit.OptimizeForCameraPosition(optimizeForCameraPosition);
                }

                GotoPositionXY(in targetPosition, in currentPosition, in velocity, xySimultanously);

                if (!optimizeForCameraPosition)
                {
                    MeasurementUnit.OptimizeForCameraPosition(optimizeForCameraPosition);
                    this.SetToolProtectionLimits(false, true, "because we undid optimization of Measurement Unit rotation for camera position");
                }
            }
            else
            {
                GotoPositionXY(in targetPosition, in currentPosition, in velocity, xySimultanously);
            }
        }

        private void GotoPositionWithFlyHeight(in PositionWithEnabledAxes targetPosition, in Position currentPosition, in Velocity velocity, double flyHeight,
                                               bool enableOptimizationForCamera, bool optimizeForCameraPosition, bool xySimultanously)
        {
            // Nothing moves when AreWeThereYet reports the target as reached. Otherwise a set out
            // flag selects the full fly-height sequence, and a cleared flag selects a Z and P move
            // with no XY motion.
            if (!AreWeThereYet(currentPosition, targetPosition, out var weAreOnlyMovingInZDirection))
            {
                if (weAreOnlyMovingInZDirection)
                {
                    GotoPositionWithFlyHeightUnconditionally(targetPosition, currentPosition, velocity, flyHeight,
                                                             enableOptimizationForCamera, optimizeForCameraPosition, xySimultanously);
                }
                else
                    MoveZPOnly(targetPosition, currentPosition, velocity);
            }
        }

        // Nothing moves, not even P, unless MoveZ is set. P is driven through the rotational axis
        // directly rather than through GotoPositionP, so SwitchOffVirtualPAxis is not consulted.
        private void MoveZPOnly(in PositionWithEnabledAxes targetPosition, in Position currentPosition, in Velocity velocity)
        {
            // Going down, Z moves before P; going up or staying level, P moves first. The upward Z
            // move is skipped when MoveZOnlyIfLower is set.
            if (targetPosition.MoveZ)
            {
                this.CheckMustbeHomed(MotionAxes.Z);

                // Move Z downwards
                if (currentPosition.z > targetPosition.z)
                {
                    LinearAxisMoveAbsolute(MotionAxes.Z, targetPosition.z, currentPosition.z, velocity.z, false);
                    if (targetPosition.MoveP)
                        ((IRotatingAxisControl) this.MeasurementUnit).GotoAbsPositionRotational(RotationalAxis.Phi, targetPosition.p, velocity.p);
                }
                else
                {
                    // Move P first because Z-up might be constrained by joystick guard rings
                    if (targetPosition.MoveP)
                        ((IRotatingAxisControl) this.MeasurementUnit).GotoAbsPositionRotational(RotationalAxis.Phi, targetPosition.p, velocity.p);

                    // Move Z upwards
                    if (!targetPosition.MoveZOnlyIfLower)
                        LinearAxisMoveAbsolute(MotionAxes.Z, targetPosition.z, currentPosition.z, velocity.z, false);
                }
            }
        }

        private void GotoPositionWithFlyHeightUnconditionally(in PositionWithEnabledAxes targetPosition, in Position currentPosition, in Velocity velocity, double flyHeight,
                                                              bool enableOptimizationForCamera, bool optimizeForCameraPosition, bool xySimultanously)
        {
            var sb = new StringBuilder();
            sb.Append(Utils45.GetNameOfCallingFunction());
            sb.Append('(');
            sb.Append($"{nameof(targetPosition)}: {targetPosition}");
            sb.Append($", {nameof(currentPosition)}: {currentPosition}");
            sb.Append($", {nameof(velocity)}: {velocity}");
            // flyHeight is in metres and is logged in micrometres with one decimal place, so
            // 0.0025 appears as "2500.0 [µm]".
            sb.AppendFormat(CultureInfo.InvariantCulture, ", {0}: {1:F1} [µm]", nameof(flyHeight), 1e6 * flyHeight);
            sb.Append($", {nameof(enableOptimizationForCamera)}: {enableOptimizationForCamera}");
            if (enableOptimizationForCamera)
                sb.Append($", {nameof(optimizeForCameraPosition)}: {optimizeForCameraPosition}");
            
            sb.Append($", {nameof(xySimultanously)}: {xySimultanously}");
            sb.Append(')');
            Trace.WriteLine(sb.ToString());

            // Checked before any axis moves, so an abort requested earlier stops the whole
            // sequence instead of only the current segment.
            if (this.AbortInProgress)
                throw new AbortedException("Aborted while positioning", SharedClassesApplicationErrors.AbortedWhilePositioning);

            this.AssertWorkArea(targetPosition);

            // Example with flyHeight 0.002: starting at z 0.001 with a target of 0.0005 (below the
            // start), Z goes down first and then P and XY move. With a target of 0.003, P and XY
            // move first and Z rises last. Starting at z 0.005 with a target of 0.001, Z goes to
            // the target before XY. With a target of 0.004, Z goes to 0.002, XY moves, and Z then
            // goes to 0.004.
            if (targetPosition.MoveZ)
            {
                this.CheckMustbeHomed(MotionAxes.Z);

                if (flyHeight > currentPosition.z)
                {
                    // Move Z downwards without XY-movement?
                    if (targetPosition.z < currentPosition.z)
                    {
                        LinearAxisMoveAbsolute(MotionAxes.Z, targetPosition.z, currentPosition.z, velocity.z, false);
                        if (targetPosition.MoveP)
                            GotoPositionP(in targetPosition, in velocity);
                        GotoPositionXY(in targetPosition, in currentPosition, in velocity, enableOptimizationForCamera, optimizeForCameraPosition, xySimultanously);
                    }
                    else
                    {
                        // Move P first because Z-up might be constrained by joystick guard rings
                        if (targetPosition.MoveP)
                            GotoPositionP(in targetPosition, in velocity);

                        // Move XY with Z in flyheight
                        GotoPositionXY(in targetPosition, in currentPosition, in velocity, enableOptimizationForCamera, optimizeForCameraPosition, xySimultanously);

                        //Move Z upwards
                        if (!targetPosition.MoveZOnlyIfLower)
                            LinearAxisMoveAbsolute(MotionAxes.Z, targetPosition.z, currentPosition.z, velocity.z, false);
                    }
                }
                else
                {
                    if (flyHeight > targetPosition.z)
                    {
                        // Move Z downwards without XY-movement?
                        LinearAxisMoveAbsolute(MotionAxes.Z, targetPosition.z, currentPosition.z, velocity.z, false);
                        if (targetPosition.MoveP)
                            GotoPositionP(in targetPosition, in velocity);
                        GotoPositionXY(targetPosition, currentPosition, velocity, enableOptimizationForCamera, optimizeForCameraPosition, xySimultanously);
                    }
                    else
                    {
                        LinearAxisMoveAbsolute(MotionAxes.Z, flyHeight, currentPosition.z, velocity.z, false);
                        // The measured Z after reaching fly height is used as the start of the
                        // final Z move instead of the commanded fly height, so that move begins
                        // from where the axis actually stopped.
                        this.LinearAxisGetPosition(MotionAxes.Z, true);
                        var flyHeightInactual = this.LinearAxes[(int) LinearAxis.Z].AbsPosition;

                        if (targetPosition.MoveP)
                            GotoPositionP(in targetPosition, in velocity);

                        GotoPositionXY(targetPosition, currentPosition, velocity, enableOptimizationForCamera, optimizeForCameraPosition, xySimultanously);

                        LinearAxisMoveAbsolute(MotionAxes.Z, targetPosition.z, flyHeightInactual, velocity.z, false);
                    }
                }
            }
            else
            {
                // ignore flyHeight
                Utils.ReportError(new CoreCondorSigmaException("Ignoring flyHeight since moving in z-direction has been disabled", ApplicationErrors.ZHeightHasBeenDisabled));

                // With Z disabled, the problem is reported rather than thrown, and P and then XY
                // move at the current Z without camera optimization.
                if (targetPosition.MoveP)
                    GotoPositionP(targetPosition, velocity);
                GotoPositionXY(in targetPosition, in currentPosition, in velocity, xySimultanously);
            }
        }

        public void GotoPositionMultipleAxesSimultanously(PositionWithEnabledAxes targetPosition, Velocity velocity)
        {
            var currentPosition = GetPositionRaw();
            GotoPositionMultipleAxesSimultanously(targetPosition, currentPosition, velocity);
        }

        public void GotoPositionMultipleAxesSimultanously(PositionWithEnabledAxes targetPosition, Position currentPosition, Velocity velocity)
        {
            // The concentricity correction may change both target and current position. PELVILIA moves
            // on the corrected values, while P below uses the uncorrected target.
            ApplyConcentricityCorrectionIfNeeded(targetPosition, currentPosition, out var newTargetPosition, out var newCurrentPosition);
            GotoPositionMultipleAxesSimultanouslyPELVILIAOnly(newTargetPosition, newCurrentPosition, velocity);

            // P is commanded only after the PELVILIA call returns, and it uses the uncorrected
            // target angle.
            if (targetPosition.MoveP)
            {
                GotoPositionP(targetPosition, velocity);
            }
        }

        public void GotoPositionWithFlyHeight(Position targetPosition, double flyHeight, bool? xySimultanously)
        {
            // The plain Position is converted by CreatePositionWithEnabledAxesForStagePosition,
            // which decides which axes are enabled. Camera optimization is off, and the velocity
            // is derived by the internal overload.
            PositionWithEnabledAxes targetStagePosition = PositionWithEnabledAxes.CreatePositionWithEnabledAxesForStagePosition(new Position
            {
                x = targetPosition.x,
                y = targetPosition.y,
                z = targetPosition.z,
                p = targetPosition.p
            });

            Position currentStagePosition = GetPosition(true, true);
            GotoPositionWithFlyHeight(in targetStagePosition, in currentStagePosition, flyHeight,
                                      false, false, xySimultanously ?? this.CameraMovesControlXYSimultanously);
        }

        // When the target asks for it and P is currently virtual, the axis is switched back to
        // real first, which sends the configuration command. The null-conditional call skips the
        // rotation when MeasurementUnit is null.
        private void GotoPositionP(in PositionWithEnabledAxes targetPosition, in Velocity velocity)
        {
            if (targetPosition.SwitchOffVirtualPAxis && this.PAxisIsVirtual())
            {
                this.SwitchToVirtualPAxis(false);
            }
            ((IRotatingAxisControl) this.MeasurementUnit)?.GotoAbsPositionRotational(RotationalAxis.Phi, targetPosition.p, velocity.p);
        }
    }
}
