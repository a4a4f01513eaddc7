/*
 * Mirrors the PLC system state word and turns flag changes into calls on an
 * ISystemMasterEventHandler. Update casts the raw uint, stores it as Value and compares each of
 * five flags with the previous value, forwarding only those that changed. Two flags are inverted,
 * so the handler receives emergency-active and unsafe rather than the OK bits.
 * UpdateCurrentStatusToEventHandler pushes all five flags unconditionally, for a handler that
 * needs the full current picture.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public class SigmaTekObjectSystemState : SigmaTekObject
    {
        private readonly ISystemMasterEventHandler systemMasterEventHandler;

        #region properties

        private tSystemState _value;

        public tSystemState Value
        {
            get { return _value; }
            set { if (_value != value) { _value = value; OnPropertyChanged(nameof(Value)); } }
        }
        #endregion
        #region ctor
        public SigmaTekObjectSystemState(in ISystemMasterEventHandler _systemMasterEventHandler)
        {
            systemMasterEventHandler = _systemMasterEventHandler;
            this.Type = typeof(tSystemState);
            // Starts with only SystemSafe set, so on the first PLC update SystemSafe is forwarded
            // only if it is now clear, while the other four are forwarded only if they are now
            // set.
            Value = tSystemState.SystemSafe;
        }
        #endregion
        /// <summary>
        /// Sends all five flags regardless of change, with the same inversions as
        /// HandlePLCEventData; every call is skipped when no handler was given.
        /// </summary>
        internal void UpdateCurrentStatusToEventHandler()
        {
            systemMasterEventHandler?.HandleEventEmergencyActive(!Value.HasFlag(tSystemState.EmergencyOk));
            systemMasterEventHandler?.HandleEventGuardsOpenRequest(Value.HasFlag(tSystemState.GuardsOpenRequest));
            systemMasterEventHandler?.HandleEventGuardsOk(Value.HasFlag(tSystemState.GuardsOk));
            systemMasterEventHandler?.HandleEventUnsafe(!Value.HasFlag(tSystemState.SystemSafe));
            systemMasterEventHandler?.HandleEventSlowSpeedModeActive(Value.HasFlag(tSystemState.SlowSpeedKeyEnabled));
        }

        #region overrides
        public override void Update(uint value)
        {
            HandlePLCEventData((tSystemState)value);
        }

        /// <summary>
        /// Returns the value of the underlying SigmaTek system variable as a string that
        /// the SigmaTek library will use to write it to the PLC.
        /// </summary>
        /// <returns>the value</returns>
        public override string ToString()
        {
            return String.Format("0x{0:X08} (= {1})", (uint)Value, Value);
        }
        #endregion

        void HandlePLCEventData(tSystemState systemState)
        {
            // The previous value must be captured before the assignment, otherwise every
            // comparison below would see identical values and nothing would be forwarded.
            tSystemState previous = Value;

            Value = systemState;

            // Example: the previous value has EmergencyOk and the new one lacks it, so
            // HandleEventEmergencyActive(true) is called; an unchanged bit produces no call.
            if (systemState.HasFlag(tSystemState.EmergencyOk) != previous.HasFlag(tSystemState.EmergencyOk))
            {
                systemMasterEventHandler?.HandleEventEmergencyActive(!systemState.HasFlag(tSystemState.EmergencyOk));
            }

            if (systemState.HasFlag(tSystemState.GuardsOpenRequest) != previous.HasFlag(tSystemState.GuardsOpenRequest))
            {
                systemMasterEventHandler?.HandleEventGuardsOpenRequest(systemState.HasFlag(tSystemState.GuardsOpenRequest));
            }

            if (systemState.HasFlag(tSystemState.GuardsOk) != previous.HasFlag(tSystemState.GuardsOk))
            {
                systemMasterEventHandler?.HandleEventGuardsOk(systemState.HasFlag(tSystemState.GuardsOk));
            }

            if (systemState.HasFlag(tSystemState.SystemSafe) != previous.HasFlag(tSystemState.SystemSafe))
            {
                systemMasterEventHandler?.HandleEventUnsafe(!systemState.HasFlag(tSystemState.SystemSafe));
            }

            if (systemState.HasFlag(tSystemState.SlowSpeedKeyEnabled) != previous.HasFlag(tSystemState.SlowSpeedKeyEnabled))
            {
                systemMasterEventHandler?.HandleEventSlowSpeedModeActive(systemState.HasFlag(tSystemState.SlowSpeedKeyEnabled));
            }
        }
    }
}
