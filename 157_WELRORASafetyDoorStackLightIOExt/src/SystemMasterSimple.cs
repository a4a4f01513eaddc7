/*
 * Mirrors the PLC system master's status words over a SigmaTek connection and turns their changes
 * into calls on two handlers. UpdateSystemStateOptionsOnly reads the state word once to set the
 * four option flags. UpdateSystemState then reads state, inputs and outputs together. Later
 * changes arrive through Parse and through the PropertyChanged subscriptions. Output changes go to
 * the inputs-or-outputs handler. State changes go to ReportSafetyState, which calls the safety
 * handler only after one is set and only if the safety option was seen.
 */
using System.ComponentModel;
using System.Diagnostics;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged45;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    /// <summary>
    /// The PLC's system master: which options the PLC has, its inputs and outputs, its safety
    /// state (reported to the safety handler) and the reset and stop requests.
    /// </summary>
    public class SystemMasterSimple : SigmaTekServer
    {
        private readonly SigmaTekBase sigmaTek;
        private readonly ISystemInputsOrOutputsChangedEventHandler systemInputsOrOutputsChangedEventHandler;
        private ISafetyIssuesEventHandler safetyIssuesEventHandler;
        /// <summary>
        /// The last state handed to ReportSafetyState; XOR with it yields the flags that changed.
        /// It starts at None.
        /// </summary>
        private tSystemState reportedState;

        public SigmaTekObjectUInt SystemState { get; private set; }
        public SigmaTekObjectSystemInputs InputStates { get; private set; }
        public SigmaTekObjectSystemOutputs OutputStates { get; private set; }
        public SigmaTekObjectSystemAlarms AlarmNr { get; private set; }
        public SigmaTekObjectInt ResetAll { get; private set; }
        public SigmaTekObjectInt ResetAlarms { get; private set; }
        public SigmaTekObjectUInt ExternalStopButton { get; private set; }

        public bool OptionExtendedIoPresent { get; private set; }
        public bool OptionSafetyPresent { get; private set; }
        public bool OptionLeadframeHandlingModulesPresent { get; private set; }
        public bool OptionBalluffPresent { get; private set; }

        public SystemMasterSimple(SigmaTekBase sigmaTek, in ISystemInputsOrOutputsChangedEventHandler systemInputsOrOutputsChangedEventHandler)
        {
            this.sigmaTek = sigmaTek;
            this.systemInputsOrOutputsChangedEventHandler = systemInputsOrOutputsChangedEventHandler;
            SystemState.MonitorContinuously = true;
            // The handler goes straight to the inputs object; this class itself subscribes only to
            // state and output changes.
            InputStates = new SigmaTekObjectSystemInputs(systemInputsOrOutputsChangedEventHandler) { ObjectName = nameof(InputStates), MonitorContinuously = true };
            OutputStates.MonitorContinuously = true;
            AlarmNr.MonitorContinuously = true;
            ResetAll.Monitor = false;
            ResetAlarms.Monitor = false;
            ExternalStopButton.Monitor = false;
            SystemState.PropertyChanged += SystemState_PropertyChanged;
            OutputStates.PropertyChanged += OutputStates_PropertyChanged;
        }

        /// <summary>
        /// The raw state word read as flags.
        /// </summary>
        private tSystemState State => (tSystemState)SystemState.Value;

        /// <summary>
        /// Reads the state word before the server is initialised, to learn which options the PLC
        /// has.
        /// </summary>
        public void UpdateSystemStateOptionsOnly()
        {
            // The address is resolved here because this runs before the server is initialised.
            SystemState.ResolveObjectAddress(ServerName, sigmaTek);
            SystemState.Update(sigmaTek, readIfNeeded: false);
            // Bits 0 to 3 hold the options. For example, a state of 0x0702 sets only
            // OptionSafetyPresent among them.
            OptionExtendedIoPresent = State.HasFlag(tSystemState.OptionExtendedIoPresent);
            OptionSafetyPresent = State.HasFlag(tSystemState.OptionSafetyPresent);
            OptionLeadframeHandlingModulesPresent = State.HasFlag(tSystemState.OptionLeadframeHandlingModulesPresent);
            OptionBalluffPresent = State.HasFlag(tSystemState.OptionBalluffPresent);
            Trace.WriteLine($"SystemMaster options: {State}");
        }

        /// <summary>
        /// Reads state, inputs and outputs and passes them on, as the refresh list does later on
        /// each change.
        /// </summary>
        public void UpdateSystemState()
        {
            SystemState.Update(sigmaTek, readIfNeeded: false);
            InputStates.Update(sigmaTek, readIfNeeded: false);
            OutputStates.Update(sigmaTek, readIfNeeded: false);
            // Only the outputs are passed to the handler explicitly here.
            systemInputsOrOutputsChangedEventHandler?.HandleSystemOutputsChanged(OutputStates.Value);
            // Forced, so every safety flag is reported once with its current value.
            ReportSafetyState(force: true);
        }

        public void SetSafetyIssuesEventHandler(ISafetyIssuesEventHandler safetyIssuesEventHandler)
        {
            // Reports at once, so a newly set handler learns the current safety state without
            // waiting for a change.
            this.safetyIssuesEventHandler = safetyIssuesEventHandler;
            ReportSafetyState(force: true);
        }

        public void SendExternalStopRequest()
        {
            // A command is a single write of 1 to its command word; the same holds for the two
            // resets below.
            sigmaTek.Write(ExternalStopButton, 1);
        }

        public void ResetAllCommand()
        {
            sigmaTek.Write(ResetAll, 1);
        }

        public void ResetAlarmsCommand()
        {
            sigmaTek.Write(ResetAlarms, 1);
        }

        /// <summary>
        /// Output i (1-based) is bit i-1 of the outputs.
        /// </summary>
        public void WriteDigitalOutput(int i, bool set)
        {
            // For example, i = 12 gives 1u << 11, which is oClampLeadframeWithVacuum. The shift
            // count is taken modulo 32, so i = 0 gives bit 31.
            SetOutput((tSystemOutputs)(1u << (i - 1)), set);
        }

        /// <summary>
        /// Input i (1-based) is bit i-1 of the inputs.
        /// </summary>
        public bool ReadDigitalInput(int i)
        {
            // For example, i = 10 gives 1u << 9, which is iGrippersOpen.
            return InputStates.Value.HasFlag((tSystemInputs)(1u << (i - 1)));
        }

        /// <summary>
        /// Switches the given outputs on or off and leaves the others as they are.
        /// </summary>
        public void SetOutput(tSystemOutputs outputs, bool value)
        {
            // For example, with outputs 0x30 (Output05 and Output06), switching Output06 off gives
            // 0x30 & ~0x20 = 0x10.
            tSystemOutputs newOutputs = value ? OutputStates.Value | outputs : OutputStates.Value & ~outputs;
            sigmaTek.Write(OutputStates, (uint)newOutputs, $"{outputs} = {value}");
            // The local copy is updated after the write, so the next SetOutput builds on the new
            // word.
            OutputStates.Value = newOutputs;
        }

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            UpdateObject(sigmaTek, format, variableName, objectName, value);
        }

        private void OutputStates_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            systemInputsOrOutputsChangedEventHandler?.HandleSystemOutputsChanged(OutputStates.Value);
        }

        private void SystemState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ReportSafetyState(force: false);
        }

        /// <summary>
        /// Tells the safety handler of each safety flag that changed since the last report (all of
        /// them when forced).
        /// </summary>
        private void ReportSafetyState(bool force)
        {
            tSystemState state = State;
            // For example, reported 0x0700 and now 0x0300 gives changed 0x0400, which is GuardsOk
            // alone.
            tSystemState changed = force ? (tSystemState)0xFFFFFFFF : state ^ reportedState;
            // Stored before the handler check, so a change seen while no handler is set is later
            // reported only by a forced call.
            reportedState = state;
            ISafetyIssuesEventHandler handler = safetyIssuesEventHandler;
            if (handler == null || !OptionSafetyPresent)
            {
                return;
            }
            Utils45.LogFunctionCall($"{state}");
            if (changed.HasFlag(tSystemState.EmergencyOk))
            {
                // The flag means OK, so the emergency is active when it is clear.
                handler.HandleEventEmergencyActive(!state.HasFlag(tSystemState.EmergencyOk));
            }
            if (changed.HasFlag(tSystemState.SystemSafe))
            {
                handler.HandleEventUnsafe(!state.HasFlag(tSystemState.SystemSafe));
            }
            // Fires only when the open request turns on, not when it turns off.
            if (changed.HasFlag(tSystemState.GuardsOpenRequest) && state.HasFlag(tSystemState.GuardsOpenRequest))
            {
                handler.HandleEventRequestDoorOpen();
            }
            // The door counts as closed when the guards are OK and no open request is pending,
            // after either of those two flags changed.
            if ((changed & (tSystemState.GuardsOk | tSystemState.GuardsOpenRequest)) != 0
                && state.HasFlag(tSystemState.GuardsOk) && !state.HasFlag(tSystemState.GuardsOpenRequest))
            {
                handler.HandleEventDoorClosed();
            }
        }
    }
}
