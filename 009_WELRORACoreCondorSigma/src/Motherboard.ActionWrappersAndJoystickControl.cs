/*
 * Runs caller-supplied actions while setting and then restoring the automation, machine-busy,
 * online-remote and joystick flags. The same part also enables and disables the joystick mapping,
 * sends work-area and Z lower-limit bounds to the firmware, sets tool-protection force limits,
 * waits for a joystick button, handles stop and abort, and reads positions. The usual path is
 * PerformAutomationActionAsync to PerformActionAsync to WrapAroundJoyStickAsync. From there it
 * goes to WrapAroundMachineBusyAsync, then WrapAroundJoyStickSimpleAsync, and finally the action.
 * Enabling goes through EnableJoysticks, then EnableJoysticksLessConditions, which sets
 * tool-protection limits before sending the mapping command. Abort is guarded by AbortInProgress,
 * which the busy wrappers, StopMotion and joystick enabling clear again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using MotionAxes = WELRORA.TesterInterface.MotionAxes;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice,
        IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration,
        INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, IClampingProvider, IDisposable
    {
        /// <summary>
        /// Marks the board, and the measurement unit when there is one, as running automation for
        /// the duration of the action. If disableJoysticks is true, the action goes through the
        /// joystick/busy wrapper. Because RunningAutomation is already true by then, the "machine
        /// busy" check in WrapAroundJoyStickAsync does not drop it. A DisposingException is handled
        /// and swallowed. Any other exception propagates, but only after both flags have been
        /// restored.
        /// </summary>
        public async Task PerformAutomationActionAsync(Func<Task> asyncAction, bool disableJoysticks,
            CancellationToken cancellationToken)
        {
            // The previous value is saved and restored rather than reset to false, so a nested
            // automation call leaves the outer call's flag set when it finishes.
            var oldRunningAutomation = RunningAutomation;
            RunningAutomation = true;
            try
            {
                // Read once into a local so the instance whose RunningInAutomation flag is set is
                // the same one restored in the finally block.
                var mu = MeasurementUnit;
                if (mu == null)
                {
                    try
                    {
                        // With disableJoysticks, joysticks are switched off and MachineBusy is set
                        // while the action runs; otherwise the action is awaited directly with
                        // joysticks untouched.
                        if (disableJoysticks)
                            await PerformActionAsync(asyncAction, cancellationToken)
                                .ConfigureAwait(continueOnCapturedContext: false);
                        else
                            await asyncAction().ConfigureAwait(continueOnCapturedContext: false);
                    }
                    catch (DisposingException e)
                    {
                        // Disposal during the action ends it quietly instead of surfacing as an
                        // error to the caller.
                        e.HandleExpectedException();
                    }
                }
                else
                {
                    var oldRunningInAutomation = mu.RunningInAutomation;
                    mu.RunningInAutomation = true;
                    try
                    {
                        if (disableJoysticks)
                            await PerformActionAsync(asyncAction, cancellationToken)
                                .ConfigureAwait(continueOnCapturedContext: false);
                        else
                            await asyncAction().ConfigureAwait(continueOnCapturedContext: false);
                    }
                    catch (DisposingException e)
                    {
                        e.HandleExpectedException();
                    }
                    finally
                    {
                        // Restores the unit's own previous value so nested automation on the same
                        // unit keeps the outer state.
                        mu.RunningInAutomation = oldRunningInAutomation;
                    }
                }
            }
            finally
            {
                RunningAutomation = oldRunningAutomation;
            }
        }

        /// <summary>
        /// Runs the action through WrapAroundJoyStick with its default synchronous waits and its
        /// busy check; the token is not passed on.
        /// </summary>
        public void PerformAction(Action action, CancellationToken cancellationToken)
        {
            WrapAroundJoyStick(action);
        }

        public Task PerformActionAsync(Func<Task> action, CancellationToken cancellationToken)
        {
            return WrapAroundJoyStickAsync(action);
        }

        /// <summary>
        /// Lets the operator use the joysticks during the action. Online remote is cleared
        /// temporarily. Joysticks are switched on only if they were off and the operator's speed
        /// level is at least LimitedSpeed. In finally, OnlineRemote is restored and joysticks are
        /// switched off again if they were off before, including when the enable was skipped by the
        /// speed-level check.
        /// </summary>
        public void WrapAroundEnabledJoyStick(Action action)
        {
            var joysticksWereEnabled = JoysticksEnabled;
            var oldOnLineRemote = OnlineRemote;

            // Must happen before EnableJoysticks, which throws when asked to enable from the off
            // state while OnlineRemote is true.
            OnlineRemote = false;
            if (!joysticksWereEnabled &&
                MachineParameters.OperatorJoystickSpeedLevel >= OperatorJoystickSpeedLevel.LimitedSpeed)
                EnableJoysticks(true, true);
            try
            {
                action();
            }
            finally
            {
                OnlineRemote = oldOnLineRemote;
                if (!joysticksWereEnabled)
                    EnableJoysticks(false, true);
            }
        }

        /// <summary>
        /// Sets MachineBusy for the duration and restores the prior value, so nested wrappers leave
        /// an outer busy state intact.
        /// </summary>
        public async Task WrapAroundMachineBusyAsync(Func<Task> asyncAction)
        {
            var oldMachineBusy = MachineBusy;
            MachineBusy = true;
            try
            {
                await asyncAction().ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                MachineBusy = oldMachineBusy;
                // Abort returns immediately while AbortInProgress is true, so clearing it here
                // re-arms Abort after an action that may have been aborted.
                AbortInProgress = false;
            }
        }

        public void WrapAroundMachineBusy(Action action)
        {
            var oldMachineBusy = MachineBusy;
            MachineBusy = true;
            try
            {
                action();
            }
            finally
            {
                MachineBusy = oldMachineBusy;
                AbortInProgress = false;
            }
        }

        /// <summary>
        /// Clears MachineBusy for the duration. Joystick-wrapped calls made inside therefore run
        /// instead of being ignored by the busy check; the prior value is restored afterwards.
        /// </summary>
        public void WrapAroundMachineNotBusy(Action action)
        {
            var oldMachineBusy = MachineBusy;
            MachineBusy = false;
            try
            {
                action();
            }
            finally
            {
                MachineBusy = oldMachineBusy;
                AbortInProgress = false;
            }
        }

        /// <summary>
        /// Switches joysticks off only if they were on at the start, and switches them back on in
        /// finally only in that case, so joysticks that started off stay off. The two flags choose
        /// the synchronous mapping command for each step.
        /// </summary>
        private async Task WrapAroundJoyStickSimpleAsync(Func<Task> asyncAction, bool waitOnDisabling,
            bool waitOnEnabling)
        {
            var joysticksEnabledBeforeStart = JoysticksEnabled;
            try
            {
                // Disabling happens inside try, so the re-enable in finally is still attempted if
                // the disable call throws.
                if (joysticksEnabledBeforeStart)
                    EnableJoysticks(false, waitOnDisabling);
                await asyncAction().ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                if (joysticksEnabledBeforeStart)
                    EnableJoysticks(true, waitOnEnabling);
            }
        }

        private void WrapAroundJoyStickSimple(Action action, bool waitOnDisabling, bool waitOnEnabling)
        {
            var joysticksEnabledBeforeStart = JoysticksEnabled;
            try
            {
                if (joysticksEnabledBeforeStart)
                    EnableJoysticks(false, waitOnDisabling);
                action();
            }
            finally
            {
                if (joysticksEnabledBeforeStart)
                    EnableJoysticks(true, waitOnEnabling);
            }
        }

        /// <summary>
        /// If the machine is already busy, automation is not running, and the caller did not ask to
        /// disregard busy, the action is dropped with a progress message. A completed task is
        /// returned, so the caller cannot tell it did not run. Example: MachineBusy=true and
        /// RunningAutomation=false means the action is ignored; with RunningAutomation=true it
        /// runs. The busy wrapper is outermost, so joysticks are re-enabled before MachineBusy is
        /// restored.
        /// </summary>
        public Task WrapAroundJoyStickAsync(Func<Task> asyncAction, bool waitOnDisabling = true,
            bool waitOnEnabling = true, bool disRegardMachineBosy = false)
        {
            if (MachineBusy && !RunningAutomation && !disRegardMachineBosy)
            {
                Utils.ReportProgress("Machine busy, ignoring ...");
                return Task.CompletedTask;
            }

            return WrapAroundMachineBusyAsync(
                () => WrapAroundJoyStickSimpleAsync(asyncAction, waitOnDisabling, waitOnEnabling));
        }

        /// <summary>
        /// Synchronous counterpart of WrapAroundJoyStickAsync with the same busy rule and wrapper
        /// nesting.
        /// </summary>
        public void WrapAroundJoyStick(Action action, bool waitOnDisabling = true, bool waitOnEnabling = true,
            bool disRegardMachineBosy = false)
        {
            if (MachineBusy && !RunningAutomation && !disRegardMachineBosy)
            {
                Utils.ReportProgress("Machine busy, ignoring ...");
                return;
            }

            WrapAroundMachineBusy(() => WrapAroundJoyStickSimple(action, waitOnDisabling, waitOnEnabling));
        }

        /// <summary>
        /// Returns the X/Y set work area as (min corner, max corner) for display, or null when
        /// either the X or Y axis is missing from LinearAxes.
        /// </summary>
        public Tuple<BaseXYVector, BaseXYVector> GetWorkAreaForVisualization()
        {
            var xAxis = LinearAxes.Find(a => a.AxisId == MotionAxes.X);
            var yAxis = LinearAxes.Find(a => a.AxisId == MotionAxes.Y);
            if (xAxis != null && yAxis != null)
                return new Tuple<BaseXYVector, BaseXYVector>(
                    new BaseXYVector {x = xAxis.WorkAreaSetMin, y = yAxis.WorkAreaSetMin},
                    new BaseXYVector {x = xAxis.WorkAreaSetMax, y = yAxis.WorkAreaSetMax});

            return null;
        }

        /// <summary>
        /// Chooses the work-area bounds for the mode, records the active maximum on the axis, and
        /// sends the bounds to the firmware. Both calibration modes use the full WorkAreaMin/Max
        /// and activate the calibrated maximum. Other modes use the set work area.
        /// </summary>
        private void SetWorkAreaToMax(BaseAxisLinear axis, WorkAreaMode workAreaMode)
        {
            // Only logged; the bounds are still chosen and sent for an unhomed axis.
            if (!axis.Homed) Trace.WriteLine("Attempt to limit the work area of unhomed axis");

            double workAreaMin, workAreaMax;
            if (workAreaMode == WorkAreaMode.ForCalibration)
            {
                workAreaMin = axis.WorkAreaMin;
                workAreaMax = axis.WorkAreaMax;
                axis.SetCurrentlyActiveWorkAreaMax(axis.WorkAreaMaxCalibrated);

                // For Z in ForCalibration, a sensor-specific maximum replaces the generic one. Any
                // failure in the lookup is logged via HandleException(false) and the generic
                // maximum stays in force.
                if (axis.AxisId == MotionAxes.Z)
                    try
                    {
                        var serialNumber = CurrentlyActiveSensor?.SerialNumber;
                        if (!string.IsNullOrEmpty(serialNumber))
                        {
                            var sensorSpecificInformation = MachineParameters.GetSensorSpecificInfo(serialNumber);
                            // A stored value of 0 means no override for this sensor.
                            if (sensorSpecificInformation != null && sensorSpecificInformation.CalibrationMaxWorkAreaZ != 0)
                            {
                                workAreaMax = sensorSpecificInformation.CalibrationMaxWorkAreaZ;
                                // The value is logged multiplied by 1e6 in µm, e.g. 0.0125 prints
                                // as "12500.0 [µm]".
                                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                    "Work area for sensor '{0}' in {1} is {2:F1} [µm]",
                                    serialNumber, workAreaMode, 1e6 * workAreaMax));

                                axis.SetCurrentlyActiveWorkAreaMax(workAreaMax);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        e.HandleException(false);
                    }
            }
            else if (workAreaMode == WorkAreaMode.ForJoystickEnablingCalibration)
            {
                workAreaMin = axis.WorkAreaMin;
                workAreaMax = axis.WorkAreaMax;
                axis.SetCurrentlyActiveWorkAreaMax(axis.WorkAreaMaxCalibrated);
            }
            else
            {
                workAreaMin = axis.WorkAreaSetMin;
                workAreaMax = axis.WorkAreaSetMax;
                axis.SetCurrentlyActiveWorkAreaMax(axis.WorkAreaSetMax);
            }

            SendCommandMotionSetPropertiesLinearWorkArea(axis.AxisId, workAreaMin, workAreaMax);

            // Joystick limits exist only from minimumVersionJoystickWorkArea on. For Z with an
            // active lower limit, that limit replaces the upper bound of the joystick range, while
            // the motion work area above keeps workAreaMax.
            if (VersionFirmware >= minimumVersionJoystickWorkArea)
            {
                if (axis.AxisId == MotionAxes.Z &&
                    axis.LowerLimitActive)
                    SendCommandConfigurationSetJoystickWorkAreaLimits(axis.AxisId, workAreaMin, axis.LowerLimit);
                else
                    SendCommandConfigurationSetJoystickWorkAreaLimits(axis.AxisId, workAreaMin, workAreaMax);
            }
        }

        /// <summary>
        /// Takes the current Z position, read with an immediate update as GetPositionRaw does, as
        /// the new lower limit.
        /// </summary>
        public void SetLowerlimit()
        {
            var axisId = MotionAxes.Z;
            var position = LinearAxisGetPosition(axisId, true);
            SetLowerlimit(position);
        }

        public void SetLowerlimit(double position)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1:F1} [µm)",
                Utils45.GetNameOfCallingFunction(), 1e6 * position));
            // Z's offset from X serves as the index into LinearAxes; GetLowerLimit and
            // ClearLowerLimit index the same way.
            var axisNumber = MotionAxes.Z - MotionAxes.X;
            // Returns silently, setting nothing, when the list is too short, the axis is null or Z
            // is not homed.
            if (!LinearAxes.HasMinimalElements(1 + axisNumber))
                return;

            var axis = LinearAxes[axisNumber];
            if (axis == null)
                return;
            if (!axis.Homed)
                return;

            axis.SetLowerLimit(position);

            // Older firmware has no joystick-limit command, so the lower limit is applied to the
            // motion work area itself; newer firmware limits only the joystick range.
            if (VersionFirmware < minimumVersionJoystickWorkArea)
                SendCommandMotionSetPropertiesLinearWorkArea(axis.AxisId, axis.WorkAreaSetMin, axis.LowerLimit);
            else
                SendCommandConfigurationSetJoystickWorkAreaLimits(axis.AxisId, axis.WorkAreaSetMin, axis.LowerLimit);
        }

        /// <summary>
        /// Returns the Z lower limit only while it is active; null when there are no axes, the axis
        /// is null or the limit is inactive.
        /// </summary>
        public double? GetLowerLimit()
        {
            var axisId = MotionAxes.Z;
            if (LinearAxes != null)
            {
                var linearZ = LinearAxes[axisId - MotionAxes.X];
                if (linearZ is {LowerLimitActive: true}) return linearZ.LowerLimit;
            }

            return null;
        }

        public void ClearLowerLimit()
        {
            Utils45.LogFunctionCall(this);

            var axisNumber = MotionAxes.Z - MotionAxes.X;
            if (!LinearAxes.HasMinimalElements(1 + axisNumber))
                return;

            var axis = LinearAxes[axisNumber];
            if (axis == null)
                return;
            if (!axis.Homed)
                return;

            axis.ClearLowerLimit();

            // The joystick range, or on old firmware the motion work area, goes back to the
            // currently active maximum, which depends on the last work area mode set.
            if (VersionFirmware < minimumVersionJoystickWorkArea)
                SendCommandMotionSetPropertiesLinearWorkArea(axis.AxisId, axis.WorkAreaSetMin,
                    axis.CurrentlyActiveWorkAreaMax);
            else
                SendCommandConfigurationSetJoystickWorkAreaLimits(axis.AxisId, axis.WorkAreaSetMin,
                    axis.CurrentlyActiveWorkAreaMax);
        }

        /// <summary>
        /// False when the measurement unit, the active sensor assembly or its sensor is null, or
        /// when the sensor's null-tracking flag is off.
        /// </summary>
        private bool CurrentSensorHasNulltrackingAssociatedAndEnabled()
        {
            var activeSensor = MeasurementUnit?.ActiveSensorAssembly?.Sensor;
            return activeSensor?.EnableFilterNullTracking == true;
        }

        /// <summary>
        /// Enabling is sent only for a sensor configured for null tracking. Disabling is always
        /// sent, so the filter is switched off whatever sensor is now active.
        /// </summary>
        public void EnableNullTracking(bool enable)
        {
            Utils45.LogFunctionCall($"{nameof(enable)}: {enable}");

            if (enable)
            {
                if (CurrentSensorHasNulltrackingAssociatedAndEnabled())
                    SendCommandForceMeasurementsEnableFilter(FilteredSignal.ForceSensor_NullTracking, enable);
            }
            else
            {
                SendCommandForceMeasurementsEnableFilter(FilteredSignal.ForceSensor_NullTracking, enable);
            }
        }


        public void SetSampleFrequency(double frequency)
        {
            // Only an upper clip is applied. For example, with MaxSampleFrequency 1000 a request
            // of 2000 is logged and 1000 is sent.
            if (frequency > MaxSampleFrequency)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "Clipping sample frequency of {0} [Hz] to the system's max sample Frequency = {1} [Hz]", frequency,
                    MaxSampleFrequency));
                frequency = MaxSampleFrequency;
            }

            SendCommandConfigurationSetSampleFrequency(frequency);
        }


        public void CancelWaitJoystickButtonPressed()
        {
            // Signals the handle that WaitJoystickButtonPressedWrappable treats as index 3, ending
            // the wait with AbortedException; it does nothing when the event is null.
            abortWaitJoystickEvent?.Set();
        }

        public void WaitJoystickButtonPressed(JoystickButtons theJoystickButtonWeAreWaitingFor, double timeOut,
            CancellationToken cancellationToken)
        {
            // The wait runs with joysticks temporarily enabled and online remote cleared, so the
            // operator can actually press the button.
            WrapAroundEnabledJoyStick(() =>
                WaitJoystickButtonPressedWrappable(theJoystickButtonWeAreWaitingFor, timeOut, cancellationToken));
        }

        private void WaitJoystickButtonPressedWrappable(JoystickButtons theJoystickButtonWeAreWaitingFor,
            double timeOut, CancellationToken cancellationToken)
        {
            var functionCallDescription = string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F2} [s])",
                Utils45.GetFunctionCallDescription(this), theJoystickButtonWeAreWaitingFor, timeOut);
            Trace.WriteLine(functionCallDescription);
            // WaitForJoystickButton is cleared once WaitAny returns.
            WaitForJoystickButton = true;

            Utils.ReportProgress(string.Format(Resources.F1_Press_the_x_button_to_proceed,
                CustomEnumTypeConverter<JoystickButtons>.GetDescription(theJoystickButtonWeAreWaitingFor)));
            SystemSounds.Beep.Play();

            // The order of this list defines the switch indices below: 0 button, 1 motion abort, 2
            // abort requested, 3 cancel wait, 4 disposing. The token handle is appended as 5.
            // Reordering changes which exception each signal raises.
            var allhandles = new List<EventWaitHandle>
            {
                joystickButtonPressedEvent,
                motionAbortEvent,
                abortRequestedEvent,
                abortWaitJoystickEvent,
                eventDisposing
            };

            // Resetting first keeps signals left over from earlier operations from ending the wait
            // immediately; the token's handle is not reset.
            foreach (var h in allhandles) h.Reset();
            var handlesToWaitFor = new List<WaitHandle>(allhandles)
            {
                cancellationToken.WaitHandle
            };

            // Remembered so a wrong button is logged only when it differs from the previous wrong
            // press.
            var previousButtonPressed = lastVirtualJoystickBtnsPressed;
            while (true)
            {
                // The timeout, in seconds, applies to each wake-up, so every wrong press restarts
                // the full timeout.
                var index = WaitHandle.WaitAny(handlesToWaitFor.ToArray(), TimeSpan.FromSeconds(timeOut));
                WaitForJoystickButton = false;

                switch (index)
                {
                    // The button event fires for any press. The last pressed virtual buttons are
                    // compared with the target mapped to virtual buttons. A wrong press
                    // re-prompts, beeps, resets the event and waits again.
                    case 0:
                        if (lastVirtualJoystickBtnsPressed == PhysicalJoystickButtons2VirtualJoystickButtons(theJoystickButtonWeAreWaitingFor))
                        {
                            Trace.WriteLine(string.Format("Correct joystick button {0} pressed, ending wait for button",
                                theJoystickButtonWeAreWaitingFor));
                            return;
                        }

                        if (previousButtonPressed != lastVirtualJoystickBtnsPressed)
                        {
                            Trace.WriteLine(string.Format("{0} pressed, while waiting for {1}",
                                lastVirtualJoystickBtnsPressed, theJoystickButtonWeAreWaitingFor));
                            previousButtonPressed = lastVirtualJoystickBtnsPressed;
                        }

                        Utils.ReportProgress(string.Format(Resources.F1_Press_the_x_button_to_proceed,
                            CustomEnumTypeConverter<JoystickButtons>.GetDescription(theJoystickButtonWeAreWaitingFor)));
                        SystemSounds.Beep.Play();
                        joystickButtonPressedEvent.Reset();
                        break;
                    case 1:
                        // Every abort, dispose, cancel or timeout signal ends the wait by
                        // throwing, so callers distinguish success only by a normal return.
                        throw new AbortedException("Motion aborted while executing " + functionCallDescription,
                            SharedClassesApplicationErrors.AbortedException);
                    case 2:
                        throw new AbortedException("Aborted while executing " + functionCallDescription,
                            SharedClassesApplicationErrors.AbortedException);
                    case 3:
                        throw new AbortedException(functionCallDescription + ": abortWaitJoystickEvent received",
                            SharedClassesApplicationErrors.AbortedException);
                    case 4:
                        throw new DisposingException("Disposed while executing " + functionCallDescription);
                    case 5:
                        throw new DisposingException("Cancellation token fired " + functionCallDescription);
                    // No signal within timeOut seconds since the last wake-up raises
                    // ApplicationTimeoutException.
                    case WaitHandle.WaitTimeout:
                    {
                        throw new ApplicationTimeoutException("Timeout while executing " + functionCallDescription);
                    }
                    default:
                        Trace.WriteLine(string.Format("event with id {0} causes this function to continue", index));
                        return;
                }
            }
        }

        public void StopMotion()
        {
            // Firmware above version_5_3_stopMotion supports stopping all axes and then signals
            // the motion-aborted event; older firmware falls back to a full AbortMotion.
            if (VersionFirmware > version_5_3_stopMotion)
            {
                SendCommandMotionStop(MotionAxes.All);
                SetMotionAbortedEvent("Stop of all motion requested");
            }
            else
            {
                AbortMotion();
            }

            // Cleared so a later Abort is not skipped by its AbortInProgress guard.
            AbortInProgress = false;
        }

        /// <summary>
        /// Cancels prepared moves, sends the abort, then signals the motion-aborted event with a
        /// user-abort or generic message. Errors are logged, not thrown, so Abort goes on to abort
        /// the measurement unit and cancel tokens.
        /// </summary>
        private void AbortMotion(bool userAbort = false)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                SendCommandMotionPrepareMoves(false);
                SendCommandMotionAbort();
                if (userAbort)
                    SetMotionAbortedEvent(AbortedException.UserAbort);
                else
                    SetMotionAbortedEvent("Abort of all motion requested");
            }
            catch (Exception e)
            {
                e.HandleException(false);
            }
        }

        /// <summary>
        /// Registered token sources are cancelled by Abort; Unregister removes one so it no longer
        /// is.
        /// </summary>
        internal void Register(CancellationTokenSource cancellationTokenSource)
        {
            cancellationTokenSources.Add(cancellationTokenSource);
        }

        internal void Unregister(CancellationTokenSource cancellationTokenSource)
        {
            cancellationTokenSources.Remove(cancellationTokenSource);
        }

        /// <summary>
        /// Re-entry is blocked by AbortInProgress until a busy wrapper, StopMotion or joystick
        /// enabling clears it. The joystick wait is cancelled first, so a thread blocked on a
        /// button wakes up. Errors aborting motion or the measurement unit are logged, and the
        /// registered token sources are cancelled even then.
        /// </summary>
        public virtual void Abort(bool userAbort = false)
        {
            Utils45.LogFunctionCall(this);

            if (AbortInProgress) return;
            CancelWaitJoystickButtonPressed();
            AbortInProgress = true;

            try
            {
                AbortMotion(userAbort);
                MeasurementUnit?.Abort();
            }
            catch (Exception e)
            {
                e.HandleException(false);
            }

            foreach (var cts in cancellationTokenSources) cts.Cancel();
        }

        /// <summary>
        /// expectResistance=true: for a sensor with a TD sensor, touchdown detection and Z tool
        /// protection are disabled, then the limit is set to the assembly's MaxValue. Otherwise
        /// CollisionDetectForce is used in Z and the test direction. The step counter numbers the
        /// log lines; e.g. a TD sensor gives steps 1 and 2, another sensor only step 1.
        /// </summary>
        public void SetToolProtectionLimits(bool expectResistance, bool wait, string message)
        {
            Trace.WriteLine(
                $"{Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this)}(expectResistance={expectResistance}, '{message}')");
            var step = 0;
            // Returns without changes when there is no measurement unit, no active sensor
            // assembly, or the assembly is disabled.
            if (MeasurementUnit == null)
                return;

            var sensorAssembly = MeasurementUnit.ActiveSensorAssembly;
            if (sensorAssembly == null)
                return;

            if (sensorAssembly.Disabled)
            {
                Trace.WriteLine("Ignored (sensor assembly has been disabled)");
                return;
            }

            var sensor = sensorAssembly.Sensor;
            if (expectResistance)
            {
                if (sensor is IHasTDSensor)
                {
                    Trace.WriteLine("Set tool protection limits " + $"step {++step}: disable toolprotection in Z-direction");
                    MeasurementUnit.EnableTouchdownDetection(false);
                    MeasurementUnit.EnableToolprotection(false);
                }

                Trace.WriteLine("Set tool protection limits " + $"step {++step}: set tool protection in test direction");
                SetForceLimit(sensorAssembly.MaxValue);
            }
            else
            {
                var forceLimitDuringTest = sensorAssembly.CollisionDetectForce;

                if (sensor is IHasTDSensor)
                {
                    // While touchdown or a TD tool-protection error is active, the Z limit is left
                    // unchanged and an error is reported, not thrown. The test-direction limit is
                    // still set.
                    if (TDDetectedTDSensor || ToolProtectionErrorTDSensor)
                    {
                        Utils.ReportError(new CoreCondorSigmaException(
                            $"Not changing collision detect force in Z-direction because touchdown is active",
                            ApplicationErrors.ToolTouchingTestPieceException));
                    }
                    else
                    {
                        Trace.WriteLine("Set tool protection limits " +
                                        $"step {++step}: set collision detect force in Z-direction");
                        MeasurementUnit.SetToolprotectForceLimit(forceLimitDuringTest, wait);
                    }
                }

                Trace.WriteLine("Set tool protection limits " + $"step {++step}: set collision detect force in test direction");
                SetForceLimit(forceLimitDuringTest);
            }
        }

        private bool MayEnableJoystickEvenIfNotHomed()
        {
            // Engineer level or higher may enable joysticks before homing.
            if (MachineParameters.OperatorLevel >= EnOperatorLevel.Engineer)
                return true;
            return false;
        }

        public bool JoystickControlAllowed(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel)
        {
            return JoystickControlAllowed(MachineParameters.OperatorJoystickSpeedLevel,
                operatorJoystickSpeedRequestLevel);
        }

        /// <summary>
        /// Low, Normal, Full and Limited requests need at least JoystickDisabled level; SuperSpeed
        /// needs at least LimitedSpeed. Any other request value gives false. The comparisons rely
        /// on the enum declaration order.
        /// </summary>
        private static bool JoystickControlAllowed(OperatorJoystickSpeedLevel operatorJoystickSpeedLevel,
            OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel)
        {
            switch (operatorJoystickSpeedRequestLevel)
            {
                case OperatorJoystickSpeedRequestLevel.LowSpeed:
                case OperatorJoystickSpeedRequestLevel.NormalSpeed:
                case OperatorJoystickSpeedRequestLevel.FullSpeed:
                case OperatorJoystickSpeedRequestLevel.LimitedSpeed:
                    if (operatorJoystickSpeedLevel >= OperatorJoystickSpeedLevel.JoystickDisabled)
                        return true;
                    break;
                case OperatorJoystickSpeedRequestLevel.SuperSpeed:
                    if (operatorJoystickSpeedLevel >= OperatorJoystickSpeedLevel.LimitedSpeed)
                        return true;
                    break;
            }

            return false;
        }


        public void EnableJoystickAsyncEvenWhenRunningUserRemoteControl(
            OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel)
        {

            // Checks rights for the requested speed, then calls EnableJoysticksLessConditions
            // directly, bypassing the online-remote check in EnableJoysticks, without waiting.
            if (!JoystickControlAllowed(operatorJoystickSpeedRequestLevel))
                throw new JoystickControlException(string.Format("User ({0}) does not have sufficient joystick rights ({1})",
                    MachineParameters.OperatorJoystickSpeedLevel, operatorJoystickSpeedRequestLevel),
                    SigmaInterfaceApplicationErrors.JoystickControlException);

            EnableJoysticksLessConditions(true, false);
        }


        internal void EnableJoystickUnconditionally()
        {
            // Sends the mapping command directly, skipping the rights, homing, tool-protection and
            // already-enabled checks.
            SendCommandConfigurationEnableJoystickMapping(true);
        }

     
        public void EnableJoysticks(bool enable, bool wait = false)
        {
            // Only enabling from the off state is refused while online remote; disabling, or
            // enabling when already on, passes through.
            if (enable && !JoysticksEnabled && OnlineRemote)
                throw new JoystickCannotBeEnabledWhenOnlineRemoteException("Joysticks cannot be enabled when online remote",
                    SigmaInterfaceApplicationErrors.JoystickCannotBeEnabledWhenOnlineRemoteException);
            EnableJoysticksLessConditions(enable, wait);
        }

        /// <summary>
        /// Enabling order: rights check (skipped if MachineParameters is null), AbortInProgress
        /// cleared, early return if already on, homing check, collision-detect limits set, then the
        /// mapping command. Disabling returns early if already off. The caller's name is taken for
        /// the log message here.
        /// </summary>
        protected void EnableJoysticksLessConditions(bool enable, bool wait)
        {
            var message = string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enable);
            if (enable)
            {
                if (MachineParameters != null && MachineParameters.OperatorJoystickSpeedLevel <
                    OperatorJoystickSpeedLevel.JoystickDisabled)
                    throw new JoystickControlException(string.Format(
                        "User '{0}' ({1}) does not have sufficient joystick rights", MachineParameters?.CurrentUser?.Name,
                        MachineParameters.OperatorJoystickSpeedLevel),
                        SigmaInterfaceApplicationErrors.JoystickControlException);

                // Cleared before the early return, so even a request on already-enabled joysticks
                // re-arms Abort.
                AbortInProgress = false;
                if (JoysticksEnabled)
                    return;

                Trace.WriteLine(message);

                AbortInProgress = false;

                if (MustBeHomed && !MayEnableJoystickEvenIfNotHomed())
                    throw new MustBeHomedException("Joysticks cannot be enabled before homing has completed successfully");

                // With tool protection disabled, joysticks are enabled without setting the
                // collision-detect force limits.
                if (ToolProtectionDisabled)
                    Trace.WriteLine($"ToolProtectionDisabled = {ToolProtectionDisabled}");
                else
                    SetToolProtectionLimits(false, wait, $"because joysticks are enabled");
            }
            else
            {
                if (!JoysticksEnabled)
                    return;

                Trace.WriteLine(message);
            }

            // With an external motion platform, the calling thread is blocked for one second
            // before the mapping command is sent, for both enable and disable.
            if (HasExternalMotionPlatform()) Thread.Sleep(TimeSpan.FromSeconds(1.0));

            // wait selects the synchronous variant of the mapping command.
            if (wait)
                SendCommandConfigurationEnableJoystickMappingSync(enable);
            else
                SendCommandConfigurationEnableJoystickMapping(enable);
        }

        /// <summary>
        /// Sets each axis's joystick top speed from the operator level and the request. Returns the
        /// previous speeds in LinearAxes order for the overload below to restore; null when there
        /// are no axes.
        /// </summary>
        public IList<double> AssignProperJoystickSpeeds(
            OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel)
        {
            if (LinearAxes == null)
                return null;

            var oldSpeeds = new List<double>();
            foreach (var axis in LinearAxes)
            {
                oldSpeeds.Add(axis.MaxSpeedJoystickCurrentlyActive);
                var newMaxSpeedJoystick = axis.GetMaxJoystickSpeed(MachineParameters.OperatorJoystickSpeedLevel,
                    operatorJoystickSpeedRequestLevel);
                SetMaxJoyStickSpeed(axis, newMaxSpeedJoystick);
            }

            return oldSpeeds;
        }

        public void AssignProperJoystickSpeeds(IList<double> previousSpeeds)
        {
            if (previousSpeeds == null)
                return;

            if (LinearAxes == null)
                return;

            var i = 0;
            // Restores by position, so previousSpeeds must come from the overload above with the
            // same axis list, holding at least one entry per axis.
            foreach (var axis in LinearAxes) SetMaxJoyStickSpeed(axis, previousSpeeds[i++]);
        }

        public virtual void SetForceLimit(double forceLimit)
        {
            // Converted to ADC counts first. CurrentForceLimit is recorded and the limit is sent
            // only if the firmware reaches minimumVersionNonDestructivePidWithADCCounts; otherwise
            // neither changes.
            var forceInADCCounts = GetForceInADCCounts(forceLimit);
            if (CheckSoftwareVersion(minimumVersionNonDestructivePidWithADCCounts, true, true,
                nameof(SetForceLimit)))
            {
                CurrentForceLimit = forceLimit;
                SendCommandForceMeasurementsSetForceLimitADCCounts(forceInADCCounts);
            }
        }

        public void ClampTool(bool clamp)
        {
            MeasurementUnit?.ClampTool(clamp);
        }

        // ReSharper disable once InconsistentNaming
        public Position GetPosition(bool updateNowAndWait = false, bool applyConcentricityCorrection = true)
        {
            // Reads the raw position and clips X, Y and Z to each axis's range.
            return Clip(GetPositionRaw(updateNowAndWait, applyConcentricityCorrection));
        }

        // ReSharper disable once InconsistentNaming
        public Position GetPositionRaw(bool updateNowAndWait = false, bool applyConcentricityCorrection = true)
        {
            // Throws a configuration error when LinearAxes is null or empty.
            if (LinearAxes.IsNullOrEmpty())
                throw new CoreCondorSigmaException("No LinearAxes defined. Please initialize the Sigma's configuration correctly",
                    ApplicationErrors.ConfigurationError);
            // p stays 0 when there is no control for the Phi rotational axis.
            double rotatorPosition = 0;
            var rotatingAxisControl = GetRotationalAxisControl(RotationalAxis.Phi);
            if (rotatingAxisControl != null) rotatorPosition = rotatingAxisControl.GetPositionRotational(RotationalAxis.Phi, updateNowAndWait);

            var pos = new Position
            {
                x = LinearAxisGetPosition(MotionAxes.X, updateNowAndWait),
                y = LinearAxisGetPosition(MotionAxes.Y, updateNowAndWait),
                z = LinearAxisGetPosition(MotionAxes.Z, updateNowAndWait),
                p = rotatorPosition
            };
            if (updateNowAndWait) Trace.WriteLine(string.Format("Position = {0}", pos));

            // The reverse concentricity correction is applied only in the test area and when the
            // active sensor has a P axis.
            if (applyConcentricityCorrection && CurrentStagePosition == StagePosition.TestArea &&
                CurrentlyActiveSensorAssembly?.Sensor is IHasPAxis sensorWithPAxis)
                pos = ConcentricityCorrection.ApplyReverse(pos, sensorWithPAxis);

            return pos;
        }

        /// <summary>
        /// Clips x, y, z with LinearAxes 0, 1 and 2, so at least three linear axes are needed; p
        /// passes through unclipped.
        /// </summary>
        private Position Clip(Position positionUnclipped)
        {
            var pos = new Position
            {
                x = LinearAxes[0].ClipPosition(positionUnclipped.x),
                y = LinearAxes[1].ClipPosition(positionUnclipped.y),
                z = LinearAxes[2].ClipPosition(positionUnclipped.z),
                p = positionUnclipped.p
            };
            return pos;
        }
    }
}
