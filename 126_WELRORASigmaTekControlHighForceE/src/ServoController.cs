/*
 * Drives one servo axis on a SigmaTek controller by reading and writing named server objects and
 * reacting to their change callbacks. The constructor builds the monitored objects (axis state,
 * busy flag, latch flag, blocked direction, command), hands each of them this instance as the
 * event handler, and registers every object in allServerObjects. A move scales SI values to
 * controller integers with axisSIUnitsToInternalPositionUnits, writes target and speed, raises the
 * busy flag and then writes a command code. When the busy flag falls, an in-position event follows
 * unless a latch event came first. Absolute moves throw until the referenced callback has set
 * isReferenced, and AxisOffAndLock sets a lock that makes AxisOn refuse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Each instance serves one axis, named by MotionAxis, and implements the event handler
    /// interface itself so that its nested objects report back to it.
    /// </summary>
    public class ServoController : SigmaTekServer, IServoControllerEventHandler
    {
        /// <summary>
        /// Mirrors the controller's command register; every update converts the raw value to
        /// ServoControllerCommand and forwards it to the handler, which lets command changes made
        /// on the controller side, such as joystick mode, reach this class.
        /// </summary>
        public class SigmaTekObjectServoControllerCommand : SigmaTekObject
        {
            /// <summary>
            /// May be null; Update then only stores the value.
            /// </summary>
            private readonly IServoControllerEventHandler servoControllerEventHandler;

            private ServoControllerCommand _value;

            public ServoControllerCommand Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    // PropertyChanged fires only on a real change, so repeated identical updates
                    // stay silent for bindings.
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged("Value");
                    }
                }
            }

            public SigmaTekObjectServoControllerCommand(in IServoControllerEventHandler servoControllerEventHandler)
            {
                this.servoControllerEventHandler = servoControllerEventHandler;
                Type = typeof(ServoControllerCommand);
            }

            /// <summary>
            /// The handler is called on every update, even an unchanged one, while PropertyChanged
            /// fires only on change; the handler therefore does its own edge detection.
            /// </summary>
            public override void Update(uint uiData)
            {
                // The int cast reinterprets the bits, so a raw value above int.MaxValue becomes a
                // negative enum value instead of failing.
                Value = (ServoControllerCommand)(int)uiData;
                if (servoControllerEventHandler != null)
                {
                    servoControllerEventHandler.OnServoControllerCommandStatusChanged(Value);
                }
            }

            public override string ToString()
            {
                // For a raw value of 5 this prints 0x00000005 followed by the enum member's name,
                // or the number itself if no member matches.
                return string.Format("0x{0:X08} (= {1})", (uint)Value, Value);
            }
        }

        /// <summary>
        /// Mirrors the controller's step number with no event handler; only PropertyChanged reports
        /// changes.
        /// </summary>
        public class SigmaTekObjectActionSteps : SigmaTekObject
        {
            private tServoSteps _value;

            public tServoSteps Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged("Value");
                    }
                }
            }

            public SigmaTekObjectActionSteps()
            {
                Type = typeof(tServoSteps);
            }

            public override void Update(uint uiData)
            {
                Value = (tServoSteps)uiData;
            }

            public override string ToString()
            {
                return string.Format("0x{0:X08} (= {1})", (uint)Value, Value);
            }
        }

        /// <summary>
        /// Members take the values 0 (Ss_Undefined) to 9 (Ss_Ready) in declaration order, matching
        /// the raw step number; a value outside that range casts without error and prints as a bare
        /// number.
        /// </summary>
        public enum tServoSteps : uint
        {
            Ss_Undefined,
            Ss_PowerOn,
            Ss_PowerOff,
            Ss_WaitPowerChange,
            Ss_StartReference,
            Ss_WaitReference,
            Ss_StartMove,
            Ss_Move,
            Ss_WaitMoveReady,
            Ss_Ready
        }

        /// <summary>
        /// Connection used for every read and write made by this class.
        /// </summary>
        private readonly SigmaTekBase sigmaTek;

        private readonly IServoControllerStatusEventHandler servoControllerStatusEventHandler;

        private readonly LMCAxis lmcAxis;

        private readonly bool rotational;

        private readonly IPositionEventHandler2 positionEventHandler;

        /// <summary>
        /// Multiplier from SI units to controller integer units; with 100000, 0.25 becomes 25000. A
        /// value of zero makes GetLatchedPosition return 0.0.
        /// </summary>
        internal double axisSIUnitsToInternalPositionUnits;

        /// <summary>
        /// Changed only by HandleEventIsReferenced; every absolute-move method throws while it is
        /// false.
        /// </summary>
        private bool isReferenced;

        /// <summary>
        /// Local copy of the controller busy flag, set by WriteBusyFlag and by the busy callback,
        /// cleared only by that callback.
        /// </summary>
        private bool isBusyFlagSet;

        /// <summary>
        /// Marks that a latch event has already been reported, so the busy-flag clear that follows
        /// it does not also report in-position.
        /// </summary>
        private bool isLatchedPositionChangedSet;

        private ServoControllerViewModel _viewModel;

        private const double _defaultHomePositionMargin = 0.002;

        /// <summary>
        /// Set only by AxisOffAndLock and never cleared in this class, so AxisOn stays refused for
        /// the rest of the instance's life.
        /// </summary>
        private bool isStoppedAndLocked;

        public SigmaTekObjectServoControllerCommand Command { get; private set; }

        /// <summary>
        /// Continuous monitoring pushes step changes without polling.
        /// </summary>
        public SigmaTekObjectActionSteps ActionStep { get; private set; } = new SigmaTekObjectActionSteps
        {
            ObjectName = "ActionStep",
            MonitorContinuously = true
        };

        /// <summary>
        /// Not continuously monitored, so its Value is only as fresh as the last explicit read.
        /// </summary>
        public SigmaTekObjectInt ServoActPos { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "ServoActPos"
        };

        /// <summary>
        /// Created in the constructor, because this object needs this instance as its handler.
        /// </summary>
        public SigmaTekObjectControlAxisState ServoState { get; private set; }

        public SigmaTekObjectServoControllerCommandBusy CommandBusy { get; private set; }

        public SigmaTekObjectServoControllerLatchPositionChanged LatchPositionChanged { get; private set; }

        public SigmaTekObjectServoControllerBlockedDirection BlockedDirection { get; private set; }

        public SigmaTekObjectInt ResetAll { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "ResetAll"
        };

        public SigmaTekObjectInt SwMinPosWorkarea { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "SwMinPosWorkarea"
        };

        public SigmaTekObjectInt SwMaxPosWorkarea { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "SwMaxPosWorkarea"
        };

        public SigmaTekObjectInt SwMinPosLMC { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "SwMinPosLMC"
        };

        public SigmaTekObjectInt SwMaxPosLMC { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "SwMaxPosLMC"
        };

        public SigmaTekObjectInt NewPosition { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "NewPosition"
        };

        public SigmaTekObjectInt MoveSpeed { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "MoveSpeed"
        };

        public SigmaTekObjectInt RefPosition { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "RefPosition"
        };

        public SigmaTekObjectInt RefFirstMove { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "RefFirstMove"
        };

        public SigmaTekObjectInt ServoAvailable { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "ServoAvailable"
        };

        public SigmaTekObjectInt DisableServo { get; private set; } = new SigmaTekObjectInt
        {
            ObjectName = "DisableServo"
        };

        /// <summary>
        /// Rotational axes have no length unit, so a generic unit is shown.
        /// </summary>
        public string DistanceUnit
        {
            get
            {
                if (!rotational)
                {
                    return "[mm]";
                }
                return "[unit]";
            }
        }

        public string SpeedUnit
        {
            get
            {
                if (!rotational)
                {
                    return "[mm/s]";
                }
                return "[unit/s]";
            }
        }

        /// <summary>
        /// Reads the cached ServoState; RefreshState must run first to get a fresh value from the
        /// server.
        /// </summary>
        internal bool IsAxisPoweredOn
        {
            get
            {
                return ServoState.IsPoweredOn;
            }
        }

        public ExternalMotionPlatformMotionAxes MotionAxis { get; private set; }

        /// <summary>
        /// Same value as the constant; it is both the clamp limit for the home offset and the base
        /// of the first reference move.
        /// </summary>
        public double DefaultHomePositionMargin
        {
            get
            {
                return 0.002;
            }
        }

        /// <summary>
        /// Holds the clamped offset from the last SetHomePositionOffset call.
        /// </summary>
        public double HomePositionOffset { get; set; }

        /// <summary>
        /// Remembers joystick mode, so the status handler hears only the switches on and off.
        /// </summary>
        private bool IsJoystickOn { get; set; }

        /// <summary>
        /// The handler goes through a local variable because an explicit in argument needs a
        /// variable, not an expression.
        /// </summary>
        public ServoController(in SigmaTekBase sigmaTek, IServoControllerStatusEventHandler servoControllerStatusEventHandler, IPositionEventHandler2 positionEventHandler, ExternalMotionPlatformMotionAxes motionAxis, in LMCAxis lmcAxis, bool rotational, double axisSIUnitsToInternalPositionUnits)
        {
            this.sigmaTek = sigmaTek;
            this.positionEventHandler = positionEventHandler;
            this.servoControllerStatusEventHandler = servoControllerStatusEventHandler;
            MotionAxis = motionAxis;
            this.lmcAxis = lmcAxis;
            this.rotational = rotational;
            this.axisSIUnitsToInternalPositionUnits = axisSIUnitsToInternalPositionUnits;
            IServoControllerEventHandler eventHandler = this;
            ServoState = new SigmaTekObjectControlAxisState(in eventHandler)
            {
                ObjectName = "ServoState",
                MonitorContinuously = true
            };
            eventHandler = this;
            CommandBusy = new SigmaTekObjectServoControllerCommandBusy(in eventHandler)
            {
                ObjectName = "CommandBusy",
                MonitorContinuously = true
            };
            eventHandler = this;
            BlockedDirection = new SigmaTekObjectServoControllerBlockedDirection(in eventHandler)
            {
                ObjectName = "BlockedDirection",
                MonitorContinuously = true
            };
            eventHandler = this;
            LatchPositionChanged = new SigmaTekObjectServoControllerLatchPositionChanged(in eventHandler)
            {
                ObjectName = "LatchPositionChanged",
                MonitorContinuously = true
            };
            eventHandler = this;
            Command = new SigmaTekObjectServoControllerCommand(in eventHandler)
            {
                ObjectName = "Command",
                MonitorContinuously = true
            };
            // Every object property of the class is listed, eighteen in all, whether or not it is
            // continuously monitored.
            allServerObjects = new List<SigmaTekObject>
            {
                ActionStep,
                Command,
                ServoState,
                ServoActPos,
                LatchPositionChanged,
                CommandBusy,
                BlockedDirection,
                ResetAll,
                SwMinPosWorkarea,
                SwMaxPosWorkarea,
                SwMinPosLMC,
                SwMaxPosLMC,
                NewPosition,
                MoveSpeed,
                RefPosition,
                RefFirstMove,
                ServoAvailable,
                DisableServo
            };
        }

        /// <summary>
        /// Empty override: nothing is parsed for this server.
        /// </summary>
        public override void Parse(string format, string variableName, string objectName, uint value)
        {
        }

        /// <summary>
        /// Updating ServoState can fire the handler callbacks, for instance the powered-on
        /// callback, synchronously.
        /// </summary>
        internal void RefreshState(SigmaTekBase server)
        {
            ServoState.Update(server);
        }

        /// <summary>
        /// The result is the cached field, which changes only through WriteBusyFlag or
        /// OnServoControllerBusyFlag, so it reflects this read only if the update reaches that
        /// callback.
        /// </summary>
        internal bool ReadBusyFlag(SigmaTekBase server)
        {
            CommandBusy.Update(server);
            return isBusyFlagSet;
        }

        /// <summary>
        /// The cache is set before the write, so ReadBusyFlag reports true until a callback clears
        /// it.
        /// </summary>
        internal void WriteBusyFlag(SigmaTekBase server, bool setActive)
        {
            isBusyFlagSet = setActive;
            CommandBusy.Write(server, setActive);
        }

        /// <summary>
        /// The old value is kept to log only transitions; the method returns true only when the raw
        /// value is exactly 1.
        /// </summary>
        public bool IsServoAvailable()
        {
            int value = ServoAvailable.Value;
            ServoAvailable.Update(sigmaTek);
            if (value != ServoAvailable.Value)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}-axis: {3}.", Utils.Timestamp, Utils45.GetNameOfCallingFunction(), MotionAxis, (ServoAvailable.Value == 0) ? "false" : "true"));
            }
            return ServoAvailable.Value == 1;
        }

        /// <summary>
        /// As with the busy flag, the cache is set before the write goes out.
        /// </summary>
        internal void WriteLatchedPositionChangedFlag(bool setActive)
        {
            isLatchedPositionChangedSet = setActive;
            LatchPositionChanged.Write(sigmaTek, setActive);
        }

        /// <summary>
        /// Expects values already scaled to internal units; the caller does the SI conversion.
        /// </summary>
        private void SetWorkAreaLimitsInPositionUnits(double workAreaMinUnits, double workAreaMaxUnits)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}: Writing workarea limits, min: {2}, max: {3}.", Utils.Timestamp, Utils45.GetNameOfCallingFunction(), workAreaMinUnits, workAreaMaxUnits));
            // The same cast applies to both limits, so a negative limit is written as its signed
            // bit pattern.
            sigmaTek.Write(SwMinPosWorkarea, (uint)(int)workAreaMinUnits, null);
            sigmaTek.Write(SwMaxPosWorkarea, (uint)(int)workAreaMaxUnits, null);
        }

        /// <summary>
        /// forceUpdate resends the referenced event even when the axis was already referenced; an
        /// unreferenced axis only has its flag cleared.
        /// </summary>
        public void UpdateCurrentStatusToEventHandler()
        {
            HandleEventIsReferenced(isReferenced, forceUpdate: true);
        }

        /// <summary>
        /// A set flag is only recorded; the work happens on the falling edge. When a latch was
        /// reported first, that flag is consumed instead of reporting in-position: latch true, then
        /// busy clear, gives one latch event and no in-position event. A clear while already clear
        /// does nothing, and without a position handler the latch flag stays set.
        /// </summary>
        public void OnServoControllerBusyFlag(bool busyFlagIsSet)
        {
            if (busyFlagIsSet)
            {
                isBusyFlagSet = true;
                return;
            }
            if (isBusyFlagSet)
            {
                sigmaTek.LogReceive(string.Format("{0} {1}-axis, IsBusyFlagSet is cleared.", Utils45.GetNameOfCallingFunction(), MotionAxis));
                isBusyFlagSet = false;
                if (positionEventHandler != null)
                {
                    if (isLatchedPositionChangedSet)
                    {
                        isLatchedPositionChangedSet = false;
                    }
                    else
                    {
                        positionEventHandler.HandleEventInPosition(MotionAxis);
                    }
                }
            }
        }

        /// <summary>
        /// Reports a latch only on the rising edge; a false report resets the flag so the next true
        /// is reported again.
        /// </summary>
        public void OnServoControllerLatchedPositionChanged(bool latchPosChanged)
        {
            LogReceiveSmartWithParams(string.Format("{0}: {1} ({2})", "latchPosChanged", latchPosChanged, MotionAxis));
            if (latchPosChanged)
            {
                if (!isLatchedPositionChangedSet)
                {
                    if (positionEventHandler != null)
                    {
                        positionEventHandler.HandleEventPositionLatched(MotionAxis);
                    }
                    isLatchedPositionChangedSet = true;
                }
            }
            else
            {
                isLatchedPositionChangedSet = false;
            }
        }

        /// <summary>
        /// The raw uint is cast to int to recover the sign before scaling: raw 25000 with factor
        /// 100000 gives 0.25. A zero factor returns 0.0 instead of infinity or NaN.
        /// </summary>
        public double GetLatchedPosition()
        {
            if (axisSIUnitsToInternalPositionUnits != 0.0)
            {
                return (double)(int)sigmaTek.ServerRead(ServerName + ".LatchedPosition") / axisSIUnitsToInternalPositionUnits;
            }
            return 0.0;
        }

        public void OnServoControllerIsReferenced(bool isReferenced)
        {
            HandleEventIsReferenced(isReferenced, forceUpdate: false);
        }

        /// <summary>
        /// Reports only the false-to-true edge unless forced. The one-second sleep blocks the
        /// calling thread, and isReferenced stays false during it, so a move started in that second
        /// still throws MustBeHomedException. The non-short-circuit | gives the same result here as
        /// || because both operands are plain bools.
        /// </summary>
        private void HandleEventIsReferenced(bool isReferenced, bool forceUpdate)
        {
            if (isReferenced)
            {
                if (!this.isReferenced | forceUpdate)
                {
                    Utils45.LogFunctionCall(string.Format("{0}: {1} ({2})", "isReferenced", isReferenced, MotionAxis));
                    Thread.Sleep(TimeSpan.FromSeconds(1.0));
                    this.isReferenced = true;
                    if (positionEventHandler != null)
                    {
                        positionEventHandler.HandleEventIsReferenced(MotionAxis);
                    }
                }
            }
            else
            {
                this.isReferenced = false;
            }
        }

        /// <summary>
        /// Forwards every report, with no edge detection, to the status handler.
        /// </summary>
        public void OnServoControllerAxisPoweredOn(bool poweredOn)
        {
            Trace.WriteLine(string.Format("{0} {1} {2}: {3} ({4})", Utils.Timestamp, Utils45.GetNameOfCallingFunction(), "poweredOn", poweredOn, MotionAxis));
            servoControllerStatusEventHandler.AxisOnStatusChanged(MotionAxis, poweredOn);
        }

        /// <summary>
        /// Forwards every blocked-direction report, also with no edge detection.
        /// </summary>
        public void OnServoControllerAxisBlockedInDirection(ExternalMotionPlatformMotionDirection blockedDirection)
        {
            Trace.WriteLine(string.Format("{0} {1} {2}: {3} ({4})", Utils.Timestamp, Utils45.GetNameOfCallingFunction(), "blockedDirection", blockedDirection, MotionAxis));
            if (positionEventHandler != null)
            {
                positionEventHandler.HandleEventAxisBlockedInDirection(MotionAxis, blockedDirection);
            }
        }

        /// <summary>
        /// Only joystick transitions are forwarded: entering Sc_Joystick turns it on, and any other
        /// command while on turns it off.
        /// </summary>
        public void OnServoControllerCommandStatusChanged(ServoControllerCommand servoControllerCommandStatus)
        {
            Trace.WriteLine(string.Format("{0} {1} {2}: {3} ({4})", Utils.Timestamp, Utils45.GetNameOfCallingFunction(), "servoControllerCommandStatus", servoControllerCommandStatus, MotionAxis));
            if (servoControllerCommandStatus == ServoControllerCommand.Sc_Joystick)
            {
                if (!IsJoystickOn)
                {
                    IsJoystickOn = true;
                    servoControllerStatusEventHandler.AxisJoystickStatusChanged(MotionAxis, on: true);
                }
            }
            else if (IsJoystickOn)
            {
                IsJoystickOn = false;
                servoControllerStatusEventHandler.AxisJoystickStatusChanged(MotionAxis, on: false);
            }
        }

        /// <summary>
        /// The range check uses the unscaled limits against the axis position. A position outside
        /// them is passed to HandleExpectedException, and if that call returns, the limits are
        /// still written: min -0.1 and max 0.1 with factor 100000 become -10000 and 10000.
        /// </summary>
        internal void SetWorkArea(double workAreaMin, double workAreaMax)
        {
            Utils45.LogFunctionCall(string.Format(CultureInfo.InvariantCulture, "{0} [-], {1} [-] ({2})", workAreaMin, workAreaMax, MotionAxis));
            if (!(workAreaMin <= lmcAxis.ActualPosition && lmcAxis.ActualPosition <= workAreaMax))
            {
                Utils.HandleExpectedException(new ExternalMotionPlatformGen2Exception(string.Format(CultureInfo.InvariantCulture, "{0}-axis: position {1} [-] is beyond workarea, should be within [{2} [-] - {3} [-]]", MotionAxis, lmcAxis.ActualPosition, workAreaMin, workAreaMax), ApplicationErrors.InitializationError));
            }
            SetWorkAreaLimitsInPositionUnits(workAreaMin * axisSIUnitsToInternalPositionUnits, workAreaMax * axisSIUnitsToInternalPositionUnits);
        }

        /// <summary>
        /// Rotational targets and speeds pass through unscaled, while linear ones are scaled: 0.05
        /// at 0.01 per second with factor 100000 becomes 5000 and 1000.
        /// </summary>
        internal void GotoAbsPosition(double position, double speed)
        {
            if (!isReferenced)
            {
                throw new MustBeHomedException(string.Format("{0}-axis must be homed", MotionAxis));
            }
            if (rotational)
            {
                PrepareMoveAbsPosition(position, speed);
            }
            else
            {
                PrepareMoveAbsPosition(axisSIUnitsToInternalPositionUnits * position, axisSIUnitsToInternalPositionUnits * speed);
            }
            ExecuteMoveAbsPosition();
        }

        /// <summary>
        /// Both values must already be in controller units; the speed cast drops its fraction.
        /// </summary>
        internal void PrepareMoveAbsPosition(double targetPositionInUnits, double speedInUnitsPerSec)
        {
            if (!isReferenced)
            {
                throw new MustBeHomedException(string.Format("{0}-axis must be homed", MotionAxis));
            }
            // The target is truncated to int and sent as its signed bit pattern; fractions are
            // dropped.
            sigmaTek.Write(NewPosition, (uint)(int)targetPositionInUnits, null);
            sigmaTek.Write(MoveSpeed, (uint)speedInUnitsPerSec, null);
        }

        /// <summary>
        /// The busy flag is raised before the command, so its later falling edge marks the end of
        /// this move in OnServoControllerBusyFlag. A failed readback only logs and waits 50 ms; the
        /// command is sent anyway, and the last read refreshes the cache.
        /// </summary>
        internal void ExecuteMoveAbsPosition()
        {
            if (!isReferenced)
            {
                throw new MustBeHomedException(string.Format("{0}-axis must be homed", MotionAxis));
            }
            WriteBusyFlag(sigmaTek, setActive: true);
            if (!ReadBusyFlag(sigmaTek))
            {
                Trace.WriteLine("Busy flag was not read back correctly");
                Trace.Flush();
                Thread.Sleep(TimeSpan.FromSeconds(0.05));
            }
            WriteCommand(ServoControllerCommand.Sc_MoveAbs);
            ReadBusyFlag(sigmaTek);
        }

        internal void PrepareMoveRelPosition(double distance, double speed)
        {
            Utils.ReportError(new ExternalMotionPlatformGen2Exception("High Force machine, command not supported", ApplicationErrors.SigmaCommunicationError));
            if (!isReferenced)
            {
                throw new MustBeHomedException(string.Format("{0}-axis must be homed", MotionAxis));
            }
        }

        internal void ExecuteMoveRelPosition()
        {
            Utils.ReportError(new ExternalMotionPlatformGen2Exception("High Force machine, command not supported", ApplicationErrors.CommandNotSupported));
            if (!isReferenced)
            {
                throw new MustBeHomedException(string.Format("{0}-axis must be homed", MotionAxis));
            }
            RefreshState(sigmaTek);
        }

        /// <summary>
        /// Has no referenced check, since homing is what leads to isReferenced being set.
        /// </summary>
        internal void StartHoming()
        {
            WriteCommand(ServoControllerCommand.Sc_Reference);
        }

        /// <summary>
        /// Command.Value is the last value reported by the controller; while it shows a move to the
        /// latched position, stop requests are only logged.
        /// </summary>
        internal void Stop()
        {
            if (Command.Value != ServoControllerCommand.Sc_MoveToLatchedPos)
            {
                WriteCommand(ServoControllerCommand.Sc_StopMovement);
            }
            else
            {
                Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, string.Format(" {0}-command ignored on {1}-axis, because it is moving to latched position.", Utils45.GetNameOfCallingFunction(), MotionAxis)));
            }
        }

        /// <summary>
        /// Offsets beyond the margin are clamped to it: 0.005 becomes 0.002 and -0.005 becomes
        /// -0.002. The first reference move is the factor times (margin plus offset), truncated to
        /// int; with factor 100000 that gives 400 and 0, so it always lies from 0 to twice the
        /// margin in units.
        /// </summary>
        internal void SetHomePositionOffset(double homePosOffset)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}: Writing home position offset: {2} [m].", Utils.Timestamp, Utils45.GetNameOfCallingFunction(), homePosOffset));
            if (Math.Abs(homePosOffset) > DefaultHomePositionMargin)
            {
                homePosOffset = ((homePosOffset < 0.0) ? (0.0 - DefaultHomePositionMargin) : DefaultHomePositionMargin);
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}: Limiting home position offset to the maximum: {2} [m].", Utils.Timestamp, Utils45.GetNameOfCallingFunction(), homePosOffset));
            }
            HomePositionOffset = homePosOffset;
            int firstMoveDistance = (int)(axisSIUnitsToInternalPositionUnits * (DefaultHomePositionMargin + homePosOffset));
            RefFirstMove.Value = firstMoveDistance;
            sigmaTek.Write(RefFirstMove, (uint)firstMoveDistance, null);
        }

        /// <summary>
        /// Disabling stops the controller, waits 500 ms, sets DisableServo, then reports the cached
        /// power state. Enabling clears DisableServo before AxisOn, which is still refused while
        /// the axis is locked.
        /// </summary>
        internal void EnableServoController(bool enable)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1})", Utils45.GetNameOfCallingFunction(), enable));
            if (!enable)
            {
                AxisOff();
                Thread.Sleep(TimeSpan.FromMilliseconds(500.0));
                sigmaTek.Write(DisableServo, 1u, null);
                OnServoControllerAxisPoweredOn(IsAxisPoweredOn);
            }
            else
            {
                sigmaTek.Write(DisableServo, 0u, null);
                AxisOn();
            }
        }

        /// <summary>
        /// A second call only reports progress. Otherwise it stops, waits one second so the stop
        /// can act, switches the controller off and sets the lock.
        /// </summary>
        internal void AxisOffAndLock()
        {
            if (isStoppedAndLocked)
            {
                Utils.ReportProgress(string.Format("{0} ignored: {1}-axis is already locked.", Utils45.GetNameOfCallingFunction(), MotionAxis));
                return;
            }
            Utils.ReportProgress(string.Format("Stopping and locking external motion platform {0}-axis", MotionAxis));
            WriteCommand(ServoControllerCommand.Sc_StopMovement);
            Thread.Sleep(TimeSpan.FromSeconds(1.0));
            WriteCommand(ServoControllerCommand.Sc_ControllerOff);
            isStoppedAndLocked = true;
        }

        /// <summary>
        /// Sets no lock, so a later AxisOn can switch the controller back on.
        /// </summary>
        internal void AxisOff()
        {
            Utils.ReportProgress(string.Format("Stopping external motion platform {0}-axis", MotionAxis));
            WriteCommand(ServoControllerCommand.Sc_ControllerOff);
        }

        /// <summary>
        /// While locked it sends no command and reports AxisIsLocked as an error instead.
        /// </summary>
        internal void AxisOn()
        {
            if (isStoppedAndLocked)
            {
                Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, string.Format(" {0} ignored: {1}-axis is locked", Utils45.GetNameOfCallingFunction(), MotionAxis)));
                Utils.ReportError(new CommandExecutionFailedException(string.Format(CultureInfo.InvariantCulture, string.Format(" {0} failed, {1}-axis is locked", Utils45.GetNameOfCallingFunction(), MotionAxis)), SigmaInterfaceApplicationErrors.AxisIsLocked));
            }
            else
            {
                WriteCommand(ServoControllerCommand.Sc_ControllerOn);
            }
        }

        /// <summary>
        /// The latch flag is cleared on the controller and locally before joystick mode starts, so
        /// a stale latch cannot swallow the next in-position event. Disabling goes through Stop and
        /// so is ignored during a move to the latched position.
        /// </summary>
        internal void EnableJoystickControl(bool enable)
        {
            if (enable)
            {
                WriteLatchedPositionChangedFlag(setActive: false);
                WriteCommand(ServoControllerCommand.Sc_Joystick);
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Writes 1; nothing in this class writes it back to 0.
        /// </summary>
        internal void ClearAlarms()
        {
            sigmaTek.Write(ResetAll, 1u, null);
        }

        /// <summary>
        /// The direction enum's numeric value is written as is.
        /// </summary>
        internal void BlockAxisInDirection(ExternalMotionPlatformMotionDirection motionDirection)
        {
            sigmaTek.Write(BlockedDirection, (uint)motionDirection, null);
        }

        /// <summary>
        /// Reads the controller's last direction and writes it back unchanged as the blocked
        /// direction.
        /// </summary>
        internal void BlockAxisInLastDirection()
        {
            uint lastDirection = sigmaTek.ServerRead(ServerName + ".LastDirection");
            sigmaTek.Write(BlockedDirection, lastDirection, null);
        }

        /// <summary>
        /// Every command goes through this single write to the Command object.
        /// </summary>
        private void WriteCommand(ServoControllerCommand cmd)
        {
            sigmaTek.Write(Command, (uint)cmd, null);
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so lines read timestamp &lt;
        /// device.Method(parameters).
        /// </summary>
        private void LogReceiveSmartWithParams(string parameters, [CallerMemberName] string nameCallingFunction = "")
        {
            Trace.WriteLine(Utils.Timestamp + " < " + sigmaTek.deviceName + "." + nameCallingFunction + "(" + parameters + ")");
        }
    }
}
