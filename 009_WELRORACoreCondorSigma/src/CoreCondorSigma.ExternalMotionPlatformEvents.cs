/*
 * Translates between the tester's motion types and the external motion platform (EMP) in both
 * directions. Platform events such as position, homing, touchdown, blocked axes and joystick
 * values are mapped to tester axis and direction ids and forwarded as tester commands. Door,
 * emergency and axis-power events share the fields reEnableJoysticksAfterDoorClosed,
 * sendResumeRequestAFterAxesPowered and axesUnpowered, so a pause from an opened door is resumed
 * only once the door is closed and all axes are powered. Commands queued before the platform is
 * ready are passed on when it reports ready-initializing. Data2Command decodes command bytes from
 * the tester into platform command objects.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;    // for UserControl	
using WELRORA.BaseClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Calibration;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.CondorSigma;

namespace WELRORA.CoreCondorSigma
{
    public sealed partial class CoreCondorSigma : Motherboard, ISensorController
    {
        #region Methods to map data types between Tester and EMP

        /// <summary>
        /// Maps the four tester axes one-to-one onto platform axes. Data2Command casts raw bytes to
        /// MotionAxes, so a byte with no defined axis lands in the default branch and throws
        /// IndexOutOfRangeException out of the decode, tagged with the calling function's name.
        /// </summary>
        private static ExternalMotionPlatformMotionAxes MotionAxisToHFMotionAxis(TesterInterface.MotionAxes motionAxis)
        {
            switch (motionAxis)
            {
                case TesterInterface.MotionAxes.X:
                    return ExternalMotionPlatformMotionAxes.X;
                case TesterInterface.MotionAxes.Y:
                    return ExternalMotionPlatformMotionAxes.Y;
                case TesterInterface.MotionAxes.Z:
                    return ExternalMotionPlatformMotionAxes.Z;
                case TesterInterface.MotionAxes.P:
                    return ExternalMotionPlatformMotionAxes.P;
                default:
                    throw new IndexOutOfRangeException(string.Format("{0}: {1} cannot be mapped onto a HFMotion-axis id.", Utils45.GetNameOfCallingFunction(), motionAxis));
            }
        }

        /// <summary>
        /// Direction mapping used for BlockAxisInDirection. Neg, Pos and CurrentMotion map by name,
        /// and any other value throws IndexOutOfRangeException.
        /// </summary>
        private static ExternalMotionPlatformMotionDirection MotionDirectionToHFMotionDirection(TesterInterface.MotionDirection motionDirection)
        {
            switch (motionDirection)
            {
                case TesterInterface.MotionDirection.Neg:
                    return ExternalMotionPlatformMotionDirection.Neg;
                case TesterInterface.MotionDirection.Pos:
                    return ExternalMotionPlatformMotionDirection.Pos;
                case TesterInterface.MotionDirection.CurrentMotion:
                    return ExternalMotionPlatformMotionDirection.CurrentMotion;
                default:
                    throw new IndexOutOfRangeException(string.Format("{0}: {1} cannot be mapped onto a HFMotionDirection-axis id.", Utils45.GetNameOfCallingFunction(), motionDirection));
            }
        }

        /// <summary>
        /// Reverse direction mapping, used when the platform reports a blocked axis. An unmapped
        /// value throws before anything is sent to the tester.
        /// </summary>
        private static TesterInterface.MotionDirection HFMotionDirectionToTesterMotionDirection(ExternalMotionPlatformMotionDirection hfMotionDirection)
                                                                {
            switch (hfMotionDirection)
            {
                case ExternalMotionPlatformMotionDirection.Neg:
                    return TesterInterface.MotionDirection.Neg;
                case ExternalMotionPlatformMotionDirection.Pos:
                    return TesterInterface.MotionDirection.Pos;
                case ExternalMotionPlatformMotionDirection.CurrentMotion:
                    return TesterInterface.MotionDirection.CurrentMotion;
                default:
                    throw new IndexOutOfRangeException(string.Format("{0}: {1} cannot be mapped onto a Tester-MotionDirection.", Utils45.GetNameOfCallingFunction(), hfMotionDirection));
            }
        }
        #endregion

        #region IExternalMotionPlatformEventHandler

        #region General matters


        /// <summary>
        /// Once the platform accepts configuration, sends a joystick maximum velocity for every
        /// linear axis, using the operator speed level from the machine parameters and the VeryFast
        /// request level. Nothing is sent when LinearAxes is null.
        /// </summary>
        public void HandleEventReadyForConfiguration()
        {
            LogReceiveSmartFromEMP2NoParams();
            if (LinearAxes != null)
                foreach (BaseAxisLinear linearAxis in LinearAxes)
                    SendCommandConfigurationSetMaxVelocityJoystick(linearAxis, MachineParameters.OperatorJoystickSpeedLevel, OperatorJoystickSpeedRequestLevel.VeryFast);
        }

        /// <summary>
        /// Passes CancellationToken.None, so the ThrowIfCancellationRequested check in the flush
        /// never throws on this path and the initialized flag is always set when the queue exists.
        /// </summary>
        public void HandleEventReadyInitializing()
        {
            LogReceiveSmartFromEMP2NoParams();

            // Send all queued move methods
            SendAllQueuedCommandsToExternalMotionPlatform(CancellationToken.None);
        }

        /// <summary>
        /// Forwards the position without logging, unlike the homing and blocking events.
        /// </summary>
        public void HandleEventActualPosition(ExternalMotionPlatformMotionAxes motionAxis, double position)
        {
            SendCommandExternalMotionPlatformPositionUpdate(HFMotionAxesIdToTesterMotionAxesId(motionAxis), position);
        }

        public void HandleEventInPosition(ExternalMotionPlatformMotionAxes motionAxis)
        {
            SendCommandExternalMotionPlatformInPosition(HFMotionAxesIdToTesterMotionAxesId(motionAxis));
        }

        public void HandleEventIsReferenced(ExternalMotionPlatformMotionAxes motionAxis)
        {
            LogReceiveSmartFromEMP2WithParams(string.Format("{0}: {1}", nameof(motionAxis), motionAxis));
            SendCommandExternalMotionPlatformHomingReady(HFMotionAxesIdToTesterMotionAxesId(motionAxis));
        }

        public void HandleEventAxisBlockedInDirection(ExternalMotionPlatformMotionAxes motionAxis, ExternalMotionPlatformMotionDirection blockedDirection)
        {
            LogReceiveSmartFromEMP2WithParams(string.Format("{0}: {1}", nameof(motionAxis), motionAxis), string.Format("{0}: {1}", nameof(blockedDirection), blockedDirection));
            SendCommandExternalMotionPlatformAxisBlockedInDirection(HFMotionAxesIdToTesterMotionAxesId(motionAxis), HFMotionDirectionToTesterMotionDirection(blockedDirection));
        }

        public void HandleEventJoystickMappingEnabled(bool enabled)
        {
            SendCommandExternalMotionPlatformJoystickMappingEnabled(enabled);
        }

        /// <summary>
        /// Runs the local touchdown handling first, then reports the touchdown state for the mapped
        /// axis to the tester.
        /// </summary>
        public void HandleEventTouchdownDetected(ExternalMotionPlatformMotionAxes motionAxis, bool tdIsActive)
        {
            LogReceiveSmartFromEMP2WithParams(string.Format("{0}: {1}", nameof(tdIsActive), tdIsActive));
            HandleEventTouchdownOccurred(new TouchdownSensorFiredEventArgs(false, tdIsActive));
            SendCommandExternalMotionPlatformTouchdown(HFMotionAxesIdToTesterMotionAxesId(motionAxis), tdIsActive);
        }

        /// <summary>
        /// Every platform exception is reported as InterferometerCriticalAlarmHit by default. The
        /// 'as' cast with '?.' yields null for a null exception or one of another type, so the
        /// comparison fails and the default stays. Only a SigmaInterfaceException carrying
        /// ForceInitializationMustBeRedone is remapped to the CoreCondorSigma-layer variant of that
        /// error.
        /// </summary>
        public void HandleException(Exception ex)
        {
            errorEnums exceptionErrorEnum = errorEnums.InterferometerCriticalAlarmHit;
            if ((ex as SigmaInterfaceException)?.ErrorNumber == (int)errorEnums.ForceInitializationMustBeRedone)
            {
                // The Host was upset that we had lost control over the axes!
                // Adjust error number here!
                exceptionErrorEnum = errorEnums.ForceInitializationMustBeRedoneFromCoreCondorSigmalayer;
            }
            SendCommandExternalMotionPlatformExeption(exceptionErrorEnum);
        }

        /// <summary>
        /// Only traces the axis and CurrentForce to one decimal. Nothing is forwarded to the
        /// tester.
        /// </summary>
        public void HandleEventPositionLatched(ExternalMotionPlatformMotionAxes motionAxis)
        {
            Trace.WriteLine(string.Concat(Utils.Timestamp, string.Format(" {0}({1}), Current force: {2:F1} [N] - ignored here, wait for DSP touchdown-event.", Utils45.GetNameOfCallingFunction(), motionAxis, CurrentForce)));
        }
        #endregion General matters

        #region Handling of Emergency / safety 

        /// <summary>
        /// Marks scheduled downtime, remembers whether joysticks were on so they can be restored
        /// after closing, and clears any pending deferred resume so that a power-up event while the
        /// door is open does not resume. Then it pauses.
        /// </summary>
        public void HandleEventRequestDoorOpen()
        {
            this.SystemStateManager?.SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime.ScheduledDowntimeOpenDoor); 
            this.reEnableJoysticksAfterDoorClosed = this.JoysticksEnabled;
            this.sendResumeRequestAFterAxesPowered = false;
            this.RequestPause();
        }

        /// <summary>
        /// Restores joysticks only outside automation and only when the door-open handler recorded
        /// them as enabled. The flag is cleared before enabling, so a failed attempt is not
        /// repeated by a later door-closed or power-up event. JoystickControlException and
        /// MustBeHomedException are traced and swallowed, while any other exception propagates to
        /// the caller.
        /// </summary>
        private void CheckAndReEnableJoysticksAfterDoorClosed()
        {
            if (RunningAutomation)
            {
                Trace.WriteLine(string.Concat(Utils.Timestamp, string.Format(" {0}(), Running automation, so do not enable joysticks here", Utils45.GetNameOfCallingFunction())));
            }
            else if (this.reEnableJoysticksAfterDoorClosed)
            {
                this.reEnableJoysticksAfterDoorClosed = false;
                Trace.WriteLine(string.Concat(Utils.Timestamp, string.Format(" {0}(), re-enable joysticks.", Utils45.GetNameOfCallingFunction())));
                try
                {
                    this.EnableJoysticks(true, false);
                }
                catch (JoystickControlException e1)
                {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: Joysticks not enabled: ({1})", Utils45.GetNameOfCallingFunction(), e1.Message));
                }
                catch (MustBeHomedException e2)
                {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: Joysticks not enabled: ({1})", Utils45.GetNameOfCallingFunction(), e2.Message));
                }
            }
        }

        /// <summary>
        /// Clears the downtime state even when no platform exists, but alarm clearing, joystick
        /// restore and resume happen only when one does. If the axes are already powered, it
        /// resumes immediately. Otherwise it sets sendResumeRequestAFterAxesPowered, and
        /// HandleEventAxisPowered performs the resume when all axes report powered.
        /// </summary>
        public void HandleEventDoorClosed()
        {
            this.SystemStateManager?.SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime.NotScheduledDowntime);
            if (this.externalMotionPlatform != null)
            {
                Trace.WriteLine(Utils.Timestamp + string.Format(" {0}(), re-enable axes.", Utils45.GetNameOfCallingFunction()));
                this.externalMotionPlatform?.ClearAlarmAndEnableAxes();
                if (false == this.axesUnpowered)
                {
                    this.CheckAndReEnableJoysticksAfterDoorClosed();
                    this.RequestResume();
                }
                else
                {
                    this.sendResumeRequestAFterAxesPowered = true;
                }
            }
        }

        /// <summary>
        /// Joysticks are switched off on both setting and clearing the emergency. Abort runs only
        /// when the emergency is set, and clearing it neither re-enables joysticks nor resumes.
        /// </summary>
        public void HandleEventEmergencyActive(bool emergencySet)
        {
            this.EmergencySwitchApplied = emergencySet;
            if (this.JoysticksEnabled == true)
            {
                this.EnableJoysticks(false, false);
            }
            if (emergencySet)
            {
                Abort(false);
            }
        }

        public bool HandleEventSlowSpeedModeActive(bool slowSpeedModeEnable)
        {
            return SlowSpeedModeActive(slowSpeedModeEnable);
        }

        /// <summary>
        /// Only stores the flag. The '@' prefix is required because 'unsafe' is a C# keyword.
        /// </summary>
        public void HandleEventUnsafe(bool @unsafe)
        {
            axisControlUnsafe = @unsafe;
        }

        #endregion Handling of Emergency / safety

        public void HandleEventTouchdownUnsafe(bool @unsafe)
        {
            touchdownUnsafe = @unsafe;
        }

        /// <summary>
        /// Stores the inverse of the power state, so axesUnpowered is true whenever at least one
        /// axis is unpowered. The message is logged only in that case.
        /// </summary>
        public void HandleEventAxisPowered(bool allAxesPowered, string msg)
        {
            axesUnpowered = !allAxesPowered;
            if (axesUnpowered)
            {
                LogReceiveSmartFromEMP2WithParams(string.Format("{0}: {1}, {2}: \'{3}\'", nameof(allAxesPowered), allAxesPowered, nameof(msg), msg));
            }
            else
            {
                // Example sequence: the door opens (deferred flag false), the door closes while
                // axes are unpowered (flag set true), then all axes report powered. Joysticks are
                // restored here and the resume below is sent once.
                CheckAndReEnableJoysticksAfterDoorClosed();

                if (this.sendResumeRequestAFterAxesPowered)
                {
                    // Reset before RequestResume so a repeated powered event cannot send a second
                    // resume.
                    this.sendResumeRequestAFterAxesPowered = false;
                    this.RequestResume();
                }
            }
        }

        #endregion IExternalMotionPlatformEventHandler

        #region Joystick api

        public void HandleEventJoystickValue(ExternalMotionPlatformMotionAxes motionAxis, double value)
        {
            SendCommandExternalMotionPlatformSetJoystickValue(HFMotionAxesIdToTesterMotionAxesId(motionAxis), value);
        }

        /// <summary>
        /// Drains the queue in FIFO order under a lock on the queue object itself. Each command is
        /// passed the platform and this instance.
        /// </summary>
        private void SendAllQueuedCommandsToExternalMotionPlatform(CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall(this);
            if (this.queuedIExternalMotionPlatformCommands != null)
            {
                lock (this.queuedIExternalMotionPlatformCommands)
                {
                    Trace.WriteLine(string.Format("  {0} commands in queue", this.queuedIExternalMotionPlatformCommands.Count));
                    while (this.queuedIExternalMotionPlatformCommands.Count > 0)
                    {
                        try
                        {
                            // Dequeue happens before Pass, so a command that throws is dropped
                            // rather than retried. Its exception goes to the shared handler and
                            // the loop continues with the rest.
                            IExternalMotionPlatformCommand command = this.queuedIExternalMotionPlatformCommands.Dequeue();
                            command.Pass(this.externalMotionPlatform, this);
                        }
                        catch (Exception e)
                        {
                            WELRORA.UtilsManaged.Utils.HandleException(e, false);
                        }
                    }
                    // Cancellation is checked only after the whole queue has been drained. If it
                    // throws, the initialized flag below stays unset.
                    cancellationToken.ThrowIfCancellationRequested();
                }
                // Set outside the lock and only when a queue object exists. A null queue leaves
                // the flag untouched.
                this.externalMotionPlatformInitializedAndQueueEmptied = true;
            }
        }
        #endregion Joystick api

        #region Data conversions

        /// <summary>
        /// Decodes one command starting at data[i] and advances i past the bytes it consumed, so
        /// the caller can read on from the returned index. Axis and direction take one byte each,
        /// booleans one byte and doubles eight bytes through TesterBitConverter. Example:
        /// PrepareMoveRelative with i = 0 reads the axis at byte 0, the distance at bytes 1 to 8
        /// and the speed at bytes 9 to 16, leaving i = 17. Returns null for the deprecated
        /// EnableAxisInDirection and for unknown commands.
        /// </summary>
        private IExternalMotionPlatformCommand Data2Command(TesterInterface.eventGroupExternalMotionPlatform commandFromDspToPLC, byte[] data, ref int i)
        {
            switch (commandFromDspToPLC)
            {
                case eventGroupExternalMotionPlatform.RequestPosition:
                    
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}()", commandFromDspToPLC));
                    
                    return new RequestPositionCommand();

                case eventGroupExternalMotionPlatform.PrepareMoveRelative:
                {
                    TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                    double distanceToTravel = TesterBitConverter.ToDouble(data, i); i += 8;
                    double maxMoveSpeed = TesterBitConverter.ToDouble(data, i); i += 8;
                    // The log scales the distance by 1,000,000 into µm and the speed by 1,000 into
                    // mm/s, so a distance of 0.0000125 prints as 12.5 µm and a speed of 0.002
                    // prints as 2.0000 mm/s.
                    LogReceiveMessageFromSigmaForHfPlc(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F1} [µm], {3:F4} [mm/s])", commandFromDspToPLC, motionAxis, System.Convert.ToDouble(distanceToTravel) * 1000000, System.Convert.ToDouble(maxMoveSpeed) * 1000));
                    return new PrepareMoveRelativeCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis), distanceToTravel, maxMoveSpeed);
                }
                case eventGroupExternalMotionPlatform.ExecuteMoveRelative:
                {
                    TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1})", commandFromDspToPLC, motionAxis));
                    return new ExecuteMoveRelativeCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis));
                }
                case eventGroupExternalMotionPlatform.PrepareMoveAbsolute:
                {
                    TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                    double position = TesterBitConverter.ToDouble(data, i); i += 8;
                    double maxMoveSpeed = TesterBitConverter.ToDouble(data, i); i += 8;
                    // The axis picks both the unit and the command type. X, Y and Z are scaled
                    // into µm and mm/s and build the linear command. P is logged unscaled in
                    // degrees and builds the rotational command. Any other byte throws here.
                    switch (motionAxis)
                    {
                        case TesterInterface.MotionAxes.X:
                        case TesterInterface.MotionAxes.Y:
                        case TesterInterface.MotionAxes.Z:
                            LogReceiveMessageFromSigmaForHfPlc(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F1} [µm], {3:F4} [mm/s])", commandFromDspToPLC, motionAxis, System.Convert.ToDouble(position) * 1000000, System.Convert.ToDouble(maxMoveSpeed) * 1000));
                            return new PrepareMoveAbsolutePositionLinearCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis), position, maxMoveSpeed);
                        case TesterInterface.MotionAxes.P:
                            LogReceiveMessageFromSigmaForHfPlc(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F1} [degree], {3:F1} [degree/s])", commandFromDspToPLC, motionAxis, position, maxMoveSpeed));
                            return new PrepareMoveAbsolutePositionRotationalCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis), position, maxMoveSpeed);
                        default:
                            throw new IndexOutOfRangeException(string.Format("{0}: {1} unexpected axis ID.", Utils45.GetNameOfCallingFunction(), motionAxis));
                    }
                }
                case eventGroupExternalMotionPlatform.ExecuteMoveAbsolute:
                {
                    TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1})", commandFromDspToPLC, motionAxis));
                    return new ExecuteMoveAbsolutePositionLinearCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis));
                }
                case eventGroupExternalMotionPlatform.Stop:
                {
                    TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1})", commandFromDspToPLC, motionAxis));
                    return new StopCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis));
                }
                // All three fields are still read, so i moves past all three bytes and stays
                // aligned even though the command is dropped. The deprecation is reported through
                // the shared handler and null is returned.
                case eventGroupExternalMotionPlatform.EnableAxisInDirection:
                {
                    TesterInterface.MotionAxes ma = (TesterInterface.MotionAxes)data[i++];
                    TesterInterface.MotionDirection dir = (TesterInterface.MotionDirection)data[i++];
                    bool uncritical = TesterBitConverter.ToBoolean(data, i); i += 1;
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1}, {2}, {3})", commandFromDspToPLC, ma, dir, uncritical));
                    WELRORA.UtilsManaged.Utils.HandleException(new NotImplementedException(string.Format("'{0}' cmd is depricated, ignored. Check firmware version.", commandFromDspToPLC)), false);
                    return null;
                }

                case eventGroupExternalMotionPlatform.StartHoming:
                    {
                    TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1})", commandFromDspToPLC, motionAxis));
                    return new StartHomingCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis));
                    }
                
                 case eventGroupExternalMotionPlatform.EnableJoysticks:
                    {
                    // A boolean occupies exactly one byte, so i advances by 1.
                    bool enable = TesterBitConverter.ToBoolean(data, i); i += 1;
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1})", commandFromDspToPLC, enable));
                    return new ExecuteEnableJoysticksCommand(enable);
                    }

                case eventGroupExternalMotionPlatform.EnableJoystickAxis:
                    {
                    var motionAxis = (TesterInterface.MotionAxes)data[i++];
                    bool enable  = TesterBitConverter.ToBoolean(data, i); i += 1;
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1}, {2})", commandFromDspToPLC, motionAxis, enable));
                    return new ExecuteEnableJoysticksAxisCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis), enable);
                    }
                case eventGroupExternalMotionPlatform.SubscribeJoystickInput:
                {
                    TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                    bool subscribe = TesterBitConverter.ToBoolean(data, i); i += 1;
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1}, {2})", commandFromDspToPLC, motionAxis, subscribe));
                    return new SubscribeJoystickInputCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis), subscribe);
                    }
                case eventGroupExternalMotionPlatform.SetMaxVelocityJoystick:
                    {
                        TesterInterface.MotionAxes ma = (TesterInterface.MotionAxes)data[i++];
                    // The speed is logged scaled by 1,000 into mm/s, matching the scale used for
                    // move speeds.
                    double maxSpeed  = TesterBitConverter.ToDouble(data, i); i += 8 ;
                    LogReceiveMessageFromSigmaForHfPlc(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2} [mm/s])", commandFromDspToPLC, ma, System.Convert.ToDouble(maxSpeed) * 1000));
                        return new SetMaxVelocityJoystickCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(ma), maxSpeed);
                    }
                case eventGroupExternalMotionPlatform.SetHomePositionOffset:
                    {
                        TesterInterface.MotionAxes ma = (TesterInterface.MotionAxes)data[i++];
                        // The offset is logged scaled by 1,000,000 into µm.
                        double offset = TesterBitConverter.ToDouble(data, i); i += 8;
                        LogReceiveMessageFromSigmaForHfPlc(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2} [µm])", commandFromDspToPLC, ma, System.Convert.ToDouble(offset) * 1000000));
                        return new SetHomePositionOffsetCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(ma), offset);
                    }
                case eventGroupExternalMotionPlatform.EnableServoController:
                    {
                        TesterInterface.MotionAxes ma = (TesterInterface.MotionAxes)data[i++];
                        bool enable = TesterBitConverter.ToBoolean(data, i); i += 1;
                        LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1}, {2})", commandFromDspToPLC, ma, enable));
                        return new EnableServoControllerCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(ma), enable);
                    }
                case eventGroupExternalMotionPlatform.SetAxisWorkAreaLimits:
                {
                    TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                    // The negative limit is read before the positive one, each as eight bytes.
                    // Both are logged scaled into µm.
                    double negLimit = TesterBitConverter.ToDouble(data, i); i += 8;
                    double posLimit = TesterBitConverter.ToDouble(data, i); i += 8;
                    LogReceiveMessageFromSigmaForHfPlc(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2} [µm], {3} [µm])", commandFromDspToPLC, motionAxis, System.Convert.ToDouble(negLimit) * 1000000, System.Convert.ToDouble(posLimit) * 1000000));
                    return new SetWorkAreaLimitsInPosition(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis), negLimit, posLimit);
                }
                case eventGroupExternalMotionPlatform.Exit:
                {
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}()", commandFromDspToPLC));
                return new ExitCommand();
                }
                case eventGroupExternalMotionPlatform.Initialise:
                {
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}()", commandFromDspToPLC));
                    return new InitialiseCommand();
                }
                // Deprecated form. The uncritical flag is read only to keep i aligned and for the
                // log. The deprecation is reported, and the command still becomes a plain block in
                // the last direction.
                case eventGroupExternalMotionPlatform.BlockAxisInLastDirEnblOppst:

                    {
                        TesterInterface.MotionAxes motionAxis = (TesterInterface.MotionAxes)data[i++];
                        bool uncritical = TesterBitConverter.ToBoolean(data, i); i += 1;
                        LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1}, {2})", commandFromDspToPLC, motionAxis, uncritical));
                        WELRORA.UtilsManaged.Utils.HandleException(new NotImplementedException(string.Format("'{0}' cmd is depricated, axis is blocked. Check firmware version.", commandFromDspToPLC)), false);
                        return new BlockAxisInLastDirectionCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis));
                    }
                case eventGroupExternalMotionPlatform.BlockAxisInLastDirection:
                    {
                        var motionAxis = (TesterInterface.MotionAxes)data[i++];
                        LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1})", commandFromDspToPLC, motionAxis));
                        return new BlockAxisInLastDirectionCommand(MotionAxisToHFMotionAxis(motionAxis));
                    }
                case eventGroupExternalMotionPlatform.BlockAxisInDirection:
                {
                    var motionAxis = (TesterInterface.MotionAxes)data[i++];
                    var blockDirection = (TesterInterface.MotionDirection)data[i++];
                    LogReceiveMessageFromSigmaForHfPlc(string.Format("{0}({1}, {2})", commandFromDspToPLC, motionAxis, blockDirection));
                    return new BlockAxisInDirectionCommand(CoreCondorSigma.MotionAxisToHFMotionAxis(motionAxis), CoreCondorSigma.MotionDirectionToHFMotionDirection(blockDirection));
                }
                // For an unknown id, i is pushed to or past data.Length, so the rest of the buffer
                // counts as consumed and is not decoded with a guessed layout.
                default:
                    Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction(), commandFromDspToPLC));
                    i += data.Length;
                    return null;
            }
        }
        #endregion Data conversions
    }
}
