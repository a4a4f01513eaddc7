/*
 * Drives a servo axis that sets the leadframe width through a SigmaTek controller. Commands,
 * target positions and work-area limits are written as raw uint values through the shared
 * SigmaTekBase, while continuously monitored objects such as ServoState, ServoActPos and
 * ActionStep report the axis state back. Moves and homing send a command and then block in
 * WaitServoState, which polls the monitored status flags every half second until a flag reaches
 * the expected value, the deadline passes or the cancellation token fires. Widths are converted
 * from metres to internal units with a factor of 1e8. If the first homing attempt times out,
 * homing is retried once after switching the controller off and on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaTek.Base;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public class ServoController : SigmaTekServer
    {
        #region attributes
        private readonly SigmaTekBase sigmaTek;
        /// <summary>
        /// Scales metres to internal units; for example, a width of 0.05 m becomes 5,000,000 IUs.
        /// </summary>
        internal const double MetersToInternalUnits = 1e8;
        private ServoControllerViewModel _viewModel;
        private readonly double maxWaitTimeHoming;
        #endregion

        #region properties
        public SigmaTekObjectActionSteps ActionStep { get; private set; }
        public SigmaTekObjectServoControllerCommand Command { get; private set; }
        public SigmaTekObjectBoolean ActionBusy { get; private set; }
        public SigmaTekObjectBoolean CommandBusy { get; private set; }
        public SigmaTekObjectInt SwMinPosWorkarea { get; private set; }
        public SigmaTekObjectInt SwMaxPosWorkarea { get; private set; }
        public SigmaTekObjectInt NewPosition { get; private set; }
        public SigmaTekObjectInt ServoActPos { get; private set; }
        public SigmaTekObjectInt InpositionMargin { get; private set; }
        public SigmaTekObjectServoState ServoState { get; private set; }



        #endregion

        public ServoController(SigmaTekBase sigmaTek, in IMustBeHomedEventHandler mustBeHomedEventHandler)
        {
            this.sigmaTek = sigmaTek;
            // Seconds allowed for each referencing attempt. With the single retry in StartHoming,
            // homing can wait up to about 120 s, plus the short delays between commands.
            maxWaitTimeHoming = 60;
            // ServoState is built here because it needs the handler that is told, after every
            // status update, whether the axis still has to be homed. Continuous monitoring keeps
            // its Value current for the wait loop.
            ServoState = new SigmaTekObjectServoState(mustBeHomedEventHandler) { ObjectName = nameof(ServoState), MonitorContinuously = true };
            ServoActPos.MonitorContinuously = true;
            ActionStep.MonitorContinuously = true;
        }

        #region sigmatek
        /// <summary>
        /// Holds the last servo command value read back from the controller; the setter raises
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        public class SigmaTekObjectServoControllerCommand : SigmaTekObject
        {
            private tServoCommands _value = tServoCommands.Sc_ControllerOff;

            public tServoCommands Value
            {
                get { return _value; }
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged(nameof(Value));
                    }
                 }
            }

            public SigmaTekObjectServoControllerCommand()
            {
                Type = typeof(tServoCommands);
            }

            public override void Update(uint uiData)
            {
                Value = (tServoCommands)uiData;
            }

            /// <summary>
            /// 0x%08X (= %s)
            /// 
            /// Returns the SigmaTek data type in a human readable form.
            /// </summary>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "0x{0:X08} (= {1})", (uint)Value, Value);
            }
        }
        /// <summary>
        /// Step numbers of the controller's action sequence as reported through ActionStep. The raw
        /// uint is cast straight to this enum, so an unlisted number yields an unnamed value.
        /// </summary>
        public enum tServoSteps : uint
        {
            Ss_Undefined = 0,
            Ss_PowerOn = 1,
            Ss_PowerOff = 2,
            Ss_WaitPowerChange = 3,
            Ss_StartReference = 4,
            Ss_WaitReference = 5,
            Ss_StartMove = 6,
            Ss_Move = 7,
            Ss_WaitMoveReady = 8,
            Ss_Ready = 9,
        }
        public class SigmaTekObjectActionSteps : SigmaTekObject
        {
            private tServoSteps _value = tServoSteps.Ss_Undefined;

            public tServoSteps Value
            {
                get { return _value; }
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged(nameof(Value));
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

            /// <summary>
            /// 0x%08X (= %s)
            /// 
            /// Returns the SigmaTek data type in a human readable form.
            /// </summary>
            public override string ToString()
            {
                // For example, a raw value of 9 prints as 0x00000009 (= Ss_Ready).
                return string.Format(CultureInfo.InvariantCulture, "0x{0:X08} (= {1})", (uint)Value, Value);
            }
        }
        /// <summary>
        /// Wraps the axis status bit flags; besides storing them, every update reports to the
        /// homed-state handler.
        /// </summary>
        public class SigmaTekObjectServoState : SigmaTekObject
        {
            private readonly IMustBeHomedEventHandler mustBeHomedEventHandler;
            private _LMCAXIS_STATUS _value;

            public _LMCAXIS_STATUS Value
            {
                get { return _value; }
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged(nameof(Value));
                    }
                }
            }

            public SigmaTekObjectServoState(IMustBeHomedEventHandler mustBeHomedEventHandler)
            {
                Type = typeof(_LMCAXIS_STATUS);
                this.mustBeHomedEventHandler = mustBeHomedEventHandler;
            }

            public override void Update(uint value)
            {
                Value = (_LMCAXIS_STATUS)value;
                // Called on every update, even when Value did not change, with true whenever the
                // IsReferenced bit is clear, meaning the axis must be homed.
                mustBeHomedEventHandler.HandleMustBeHomedStateChanged(!Value.HasFlag(_LMCAXIS_STATUS.IsReferenced));
            }

            /// <summary>
            /// 0x%08X (= %s)
            /// 
            /// Returns the SigmaTek data type in a human readable form.
            /// </summary>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "0x{0:X08} (= {1})", (uint)Value, Value);
            }
        }
        #endregion
        #region public
        /// <summary>
        /// Calls the <see cref="SigmaTekServer"/> specific function "Parse".
        /// </summary>
        /// <param name="format"></param>
        /// <param name="variableName"></param>
        /// <param name="objectName"></param>
        /// <param name="uiData"></param>
        public override void Parse(string format, string variableName, string objectName, uint uiData)
        {

        }

        internal void SetWorkArea(int workAreaMinIUnits, int workAreaMaxIUnits)
        {
            Utils45.LogFunctionCall($"{workAreaMinIUnits} [IUs], {workAreaMaxIUnits} [IUs])");

            // Negative limits are written as their two's-complement bit pattern; for example, -5
            // becomes 0xFFFFFFFB.
            sigmaTek.Write(SwMinPosWorkarea, (uint)workAreaMinIUnits);
            sigmaTek.Write(SwMaxPosWorkarea, (uint)workAreaMaxIUnits);
        }

        internal void SetWorkAreaLimitsInPositionUnits(double workAreaMinUnits, double workAreaMaxUnits)
        {
            Utils45.LogFunctionCall(string.Format(CultureInfo.InvariantCulture, "workAreaMinUnits: {0}, workAreaMaxUnits: {1}", workAreaMinUnits, workAreaMaxUnits));

            // The double is first truncated toward zero to an int, so 12.7 becomes 12 and -1.5
            // becomes -1, and is then reinterpreted as a uint.
            sigmaTek.Write(SwMinPosWorkarea, (uint)(int)workAreaMinUnits);
            sigmaTek.Write(SwMaxPosWorkarea, (uint)(int)workAreaMaxUnits);
        }

        internal void CheckLeadframeWidth(double width, out bool mustBeChanged)
        {
            // Check Position
            int desiredPos = (int)Math.Round(MetersToInternalUnits * width);
            int curretPos = ServoActPos.Value;

            // This is an exact integer comparison. A width of 0.05 m needs the actual position to
            // be exactly 5,000,000 IUs, and a difference of a single unit reports a change.
            mustBeChanged = curretPos != desiredPos;
        }

        /// <summary>
        /// Sets the new leadframe width
        /// </summary>
        /// <param name="width">the leadframe width in [m]</param>
        /// <param name="cancellationToken">Used to break out of the wait loop</param>
        internal void SetLeadframeWidth(double width, CancellationToken cancellationToken)
        {
            // Switches the controller on before the move, because GotoAbsPosition itself does not
            // do so.
            SendCommand(tServoCommands.Sc_ControllerOn);
            GotoAbsPosition(position: (int)Math.Round(MetersToInternalUnits * width), cancellationToken);
        }

        internal void GotoAbsPosition(int position, CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall($"{position} [IUs]");

            // Write busy flag;
            WriteBusyFlag(true);

            // The busy flag is read back to confirm the write. If it is not set, the method only
            // traces and waits 50 ms, then continues with the move regardless.
            bool busyFlag = ReadBusyFlag(sigmaTek);
            if (!busyFlag)
            {
                Trace.WriteLine("Busy flag was not read back correctly");
                Trace.Flush();
                Thread.Sleep(TimeSpan.FromSeconds(0.05));
            }

            sigmaTek.Write(NewPosition, (uint)position);
            SendCommand(tServoCommands.Sc_MoveAbs);
            // Blocks the calling thread for up to 60 s until the InPosition flag is set. A timeout
            // throws LeadframeHandlingModuleTimeoutException, and cancellation throws
            // OperationCanceledException.
            WaitServoState(_LMCAXIS_STATUS.InPosition, true, maxWaitTime: 60, cancellationToken);
        }
        internal void StartHoming(CancellationToken cancellationToken)
        {
            //Starting the first try of referencing
            SendCommand(tServoCommands.Sc_ControllerOn);
            Thread.Sleep(TimeSpan.FromSeconds(0.1));

            SendCommand(tServoCommands.Sc_Reference);

            // Only timeouts trigger the retry; a cancellation during the first wait is not caught
            // here and ends homing at once.
            try
            {
                //Waiting for finishing the first try
                WaitServoState(_LMCAXIS_STATUS.IsReferenced, true, maxWaitTimeHoming, cancellationToken);
            }
            catch (LeadframeHandlingModuleTimeoutException e)
            {
                Utils.HandleException(e);     // without this, the exception is lost

                // Second attempt: the controller is switched off and on with 100 ms pauses before
                // referencing again. If this wait also times out, the exception propagates to the
                // caller.
                Trace.WriteLine("Retry referencing");
                SendCommand(tServoCommands.Sc_ControllerOff);
                Thread.Sleep(TimeSpan.FromSeconds(0.1));

                SendCommand(tServoCommands.Sc_ControllerOn);
                Thread.Sleep(TimeSpan.FromSeconds(0.1));

                SendCommand(tServoCommands.Sc_Reference);

                WaitServoState(_LMCAXIS_STATUS.IsReferenced, true, maxWaitTimeHoming, cancellationToken);
            }
        }

        internal void Stop()
        {
            SendCommand(tServoCommands.Sc_StopMovement);
        }

        internal void ControllerOn()
        {
            // Writes the command without the name argument that SendCommand passes, unlike
            // ControllerOff and the other command methods.
            sigmaTek.Write(Command, (uint)tServoCommands.Sc_ControllerOn);
        }

        internal void ControllerOff()
        {
            SendCommand(tServoCommands.Sc_ControllerOff);
        }

        internal bool ReadBusyFlag(SigmaTekBase server)
        {
            CommandBusy.Update(server, false);

            return CommandBusy.Value;
        }

        internal void WriteBusyFlag(bool setActive)
        {
            sigmaTek.Write(CommandBusy, (uint)(setActive ? 1 : 0));
        }
        #endregion

        #region private
        void SendCommand(tServoCommands servoCommand)
        {
            // Passes the enum member's name text along with the raw value.
            sigmaTek.Write(Command, (uint)servoCommand, servoCommand.ToString());
        }

        /// <summary>
        /// Maps the two flags the class waits on to operator-facing text; any other flag falls back
        /// to the form "&lt;flag&gt; = &lt;expected&gt;".
        /// </summary>
        static string GetHumanReadableCondition(_LMCAXIS_STATUS axisState, bool expectedValue)
        {
            switch (axisState)
            {
                case _LMCAXIS_STATUS.IsReferenced:
                    return "homing of the leadframe handling module to finish (waffle tray?)";

                case _LMCAXIS_STATUS.InPosition:
                    return "positioning the leadframe handling module";

                default:
                    return $"{axisState} = {expectedValue}";
            }
        }
        void WaitServoState(_LMCAXIS_STATUS axisState, bool expectedValue, double maxWaitTime, CancellationToken cancellationToken)
        {
            // Returns at once when the flag already has the expected value, without reporting
            // progress or checking cancellation.
            if (ServoState.Value.HasFlag(axisState) == expectedValue)
                return;

            // enter loop to wait for the desired condition
            DateTime EndWait = DateTime.Now + TimeSpan.FromSeconds(maxWaitTime);
            string humanReadableCondition = GetHumanReadableCondition(axisState, expectedValue);

            while (!(ServoState.Value.HasFlag(axisState) == expectedValue))
            {
                // Remaining time until the deadline. With maxWaitTime 60, after 10 s this is about
                // 50 s and is shown as "Waiting max 50 [s] ...". Once it goes negative, the
                // timeout is thrown with the full wait time formatted as 60.0.
                TimeSpan maxWaitingTime = EndWait - DateTime.Now;
                if (maxWaitingTime < TimeSpan.FromSeconds(0))
                    throw new LeadframeHandlingModuleTimeoutException(
                    string.Format(CultureInfo.InvariantCulture, "{0}: Timeout while waiting {1:F1} [s] for {2}", nameof(OptionalExtensions), maxWaitTime, humanReadableCondition),
                        ApplicationErrors.TimeoutWhileWaitingForServoStateFlag);

                Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Waiting max {0:F0} [s] for {1}", maxWaitingTime.TotalSeconds, humanReadableCondition));

                // Waits half a second but wakes early when the token is cancelled, and the next
                // line then throws OperationCanceledException. ServoState is updated by its
                // monitoring while this thread waits.
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
        #endregion

    }
}
