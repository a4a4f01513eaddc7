/*
 * Acts as the PLC system-master server, owning the SigmaTek objects for system state, outputs,
 * alarms and buttons, and sits between the PLC state and an external safety handler.
 * SigmaTekObjectSystemState calls back into this class on flag changes. Each handler drops the
 * event while the SigmaTek link is offline, and otherwise forwards it to safetyIssuesEventHandler,
 * which is set through SetExternalMotionPlatformEventHandlerEventHandler. Guard flags are cached
 * so a door-closed notification can be derived, and the handler's slow-speed answers are written
 * back to the PLC.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public class SystemMaster : SigmaTekServer, ISystemMasterEventHandler, INeedsExternalMotionPlatformEventHandlerEventHandler
    {
        private readonly SigmaTekBase sigmaTek;
        /// <summary>
        /// Receives every forwarded safety event; while it is null, events are traced as having no
        /// subscriber and dropped.
        /// </summary>
        private ISafetyIssuesEventHandler safetyIssuesEventHandler;
        /// <summary>
        /// Cached guard flags, updated only while online and combined by CheckDoorClosedStatus.
        /// </summary>
        private bool guardsOk;
        private bool guardsOpenRequest;
        /// <summary>
        /// Set in CreateAllServers only for an EMPv2 configuration whose revision supports
        /// slow-speed door open; it gates HandleEventSlowSpeedModeActive.
        /// </summary>
        private bool supportsSlowSpeedDoorOpen;
        private SystemMasterViewModel _viewModel;
        private bool _disposed = false;

        #region server objects
        public SigmaTekObjectInt ResetAll { get; private set; }
        public SigmaTekObjectInt ResetAlarms { get; private set; }
        public SigmaTekObjectSystemState SystemState { get; private set; }
        public SigmaTekObjectSystemOutputs OutputStates { get; private set; }
        public SigmaTekObjectSystemOutputs IgnoreMaskOutputs { get; private set; }
        public SigmaTekObjectSystemAlarms AlarmNr { get; private set; }
        public SigmaTekObjectUInt ExternalStartButton { get; private set; }
        public SigmaTekObjectUInt ExternalStopButton { get; private set; }
        public SigmaTekObjectUInt ExternalResetButton { get; private set; }
        public SigmaTekObjectUInt SystemSafe { get; private set; }
        public SigmaTekObjectUInt EmergencyStopsOk { get; private set; }
        public SigmaTekObjectUInt SafetyGuardsOk { get; private set; }
        public SigmaTekObjectBoolean SlowSpeedConfirmed { get; private set; }

        public SystemMaster(SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
            ISystemMasterEventHandler systemMasterEventHandler = this;
            // Passes this instance as the event handler, so state changes read from the PLC flow
            // into the HandleEvent methods below.
            SystemState = new SigmaTekObjectSystemState(in systemMasterEventHandler) { ObjectName = nameof(SystemState), MonitorContinuously = true };
            AlarmNr.MonitorContinuously = true;
        }

        /// <summary>
        /// Builds the object list the server works with; SlowSpeedConfirmed is added only when the
        /// configuration is EMPv2 and its revision reaches the slow-speed threshold, so older
        /// projects never include that variable.
        /// </summary>
        protected override void CreateAllServers(SigmaTecServerConfigurationInfoBase configInfo)
        {
            allServerObjects =
                new List<SigmaTekObject>()
                    {
                        SystemState,
                        OutputStates,
                        IgnoreMaskOutputs,
                        AlarmNr,
                        ResetAll,
                        ResetAlarms,
                        ExternalStartButton,
                        ExternalStopButton,
                        ExternalResetButton,
                        SystemSafe,
                        EmergencyStopsOk,
                        SafetyGuardsOk
                    };
            if (configInfo is SigmaTecServerConfigurationInfoEMPv2 infoEMPv2)
            {
                if (infoEMPv2.SupportsSlowSpeedDoorOpen)
                {
                    supportsSlowSpeedDoorOpen = true;
                    allServerObjects.Add(SlowSpeedConfirmed);
                }
            }
        }
        #endregion

        /// <summary>
        /// Base disposal runs only while not yet disposed; _disposed is set only when disposing is
        /// true, and afterwards only HandleEventGuardsOpenRequest checks it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    _disposed = true;
                }
            }
        }
        #region ISystemMasterEventHandler Members               

        /// <summary>
        /// Stores the handler and immediately replays all five current state flags to it, so a
        /// newly attached handler starts in step with the PLC.
        /// </summary>
        public void SetExternalMotionPlatformEventHandlerEventHandler(in IExternalMotionPlatformEventHandler motionPlatformEventHandler)
        {
            safetyIssuesEventHandler = motionPlatformEventHandler;
            SystemState.UpdateCurrentStatusToEventHandler();
        }

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
        }

        public void HandleEventGuardsOpenRequest(bool flagIsSet)
        {
            if (_disposed)
            {
                LogReceiveSmartWithParams($"{nameof(flagIsSet)}: {flagIsSet} - disposed - ignore");
                return;
            }
            if (!sigmaTek.Online)
            {
                LogReceiveSmartWithParams($"{nameof(flagIsSet)}: {flagIsSet} - sigmatek not online, ignore");
                return;
            }

            // Cached before the door check so CheckDoorClosedStatus sees the new request state;
            // only a raised request is forwarded, while a cleared one just feeds the door check.
            guardsOpenRequest = flagIsSet;

            if (flagIsSet)
            {
                if (safetyIssuesEventHandler != null)
                {
                    safetyIssuesEventHandler.HandleEventRequestDoorOpen();
                }
                else
                {
                    Trace.WriteLine("  no subscriber ..");
                }
            }

            CheckDoorClosedStatus();
        }

        public void HandleEventGuardsOk(bool flagIsSet)
        {
            LogReceiveSmartWithParams($"{nameof(flagIsSet)}: {flagIsSet}");
            if (!sigmaTek.Online) { return; }
            guardsOk = flagIsSet;

            CheckDoorClosedStatus();
        }

        public void HandleEventEmergencyActive(bool flagIsSet)
        {
            LogReceiveSmartWithParams($"{nameof(flagIsSet)}: {flagIsSet}");
            if (!sigmaTek.Online) { return; }
            
            if (safetyIssuesEventHandler != null)
            {
                safetyIssuesEventHandler.HandleEventEmergencyActive(flagIsSet);
            }
            else
            {
                Trace.WriteLine("  no subscriber ..");
            }
        }

        /// <summary>
        /// Returns whether the handler confirmed slow-speed mode and writes that answer to the
        /// PLC's SlowSpeedConfirmed. It returns false without logging when unsupported, and false
        /// when offline or when no handler is attached.
        /// </summary>
        public bool HandleEventSlowSpeedModeActive(bool flagIsSet)
        {
            if (!supportsSlowSpeedDoorOpen) { return false; }

            LogReceiveSmartWithParams($"{nameof(flagIsSet)}: {flagIsSet}");

            if (!sigmaTek.Online) { return false; }

            if (safetyIssuesEventHandler != null)
            {
                bool slowSpeedConfirmed = safetyIssuesEventHandler.HandleEventSlowSpeedModeActive(flagIsSet);
                ConfirmSlowSpeed(slowSpeedConfirmed);
                return slowSpeedConfirmed;
            }
            Trace.WriteLine("  no subscriber ..");
            return false;
        }

        public void HandleEventUnsafe(bool @unsafe)
        {
            LogReceiveSmartWithParams($"{nameof(@unsafe)}: {@unsafe}");
            if (!sigmaTek.Online) { return; }

            if (safetyIssuesEventHandler != null)
            {
                safetyIssuesEventHandler.HandleEventUnsafe(@unsafe);
            }
            else
            {
                Trace.WriteLine("  no subscriber ..");
            }
        }

        #endregion

        /// <summary>
        /// Reports the door as closed whenever guards are OK and no open request is pending, after
        /// each update to either flag, so repeated updates in that state notify again. Example:
        /// guardsOk is true and guardsOpenRequest goes false, so HandleEventDoorClosed is called.
        /// </summary>
        private void CheckDoorClosedStatus()
        {
            if (guardsOk && !guardsOpenRequest)
            {
                if (safetyIssuesEventHandler != null)
                {
                    safetyIssuesEventHandler.HandleEventDoorClosed();
                }
                else
                {
                    Trace.WriteLine(" HandleEventDoorClosed: no subscriber ...");
                }
            }
        }

        internal void ClearAlarm()
        {
            // Writes 1 to ExternalResetButton and then blocks the calling thread for 0.7 s before
            // returning.
            sigmaTek.Write(ExternalResetButton, 1);
            Thread.Sleep(TimeSpan.FromSeconds(0.7));
        }

        internal void ConfirmSlowSpeed(bool confirm)
        {
            // Convert.ToUInt32 maps true to 1 and false to 0.
            sigmaTek.Write(SlowSpeedConfirmed, Convert.ToUInt32(confirm));
        }

        static void LogReceiveSmartNoParams([CallerMemberName] string nameCallingFunction = "")
        {
            Trace.WriteLine(Utils.Timestamp + " < SigmaTek." + nameCallingFunction + "()");
        }

        /// <summary>
        /// CallerMemberName fills in the caller, so HandleEventGuardsOk logs the timestamp, then
        /// "&lt; SigmaTek.HandleEventGuardsOk(flagIsSet: True)".
        /// </summary>
        static void LogReceiveSmartWithParams(string parameters,[CallerMemberName] string nameCallingFunction = "")
        {
            Trace.WriteLine(Utils.Timestamp + " < SigmaTek." + nameCallingFunction + "(" + parameters + ")");
        }

        /// <summary>
        /// Explicit interface implementation that delegates to the public method, so both routes
        /// store the handler and replay the state.
        /// </summary>
        void INeedsExternalMotionPlatformEventHandlerEventHandler.SetExternalMotionPlatformEventHandlerEventHandler(in IExternalMotionPlatformEventHandler externalMotionPlatformEventHandler)
        {
            SetExternalMotionPlatformEventHandlerEventHandler(in externalMotionPlatformEventHandler);
        }
    }
}
