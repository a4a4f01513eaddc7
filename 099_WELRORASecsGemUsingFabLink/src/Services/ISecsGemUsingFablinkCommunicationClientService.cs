/*
 * Declares the equipment side of the FabLink connection. It exposes an
 * IHostInterfaceCommunication, the type the other SECS/GEM services take at initialization. It
 * offers control-state changes, alarms, collection events, variables and constants, remote-command
 * acknowledgements, barcode and exception reports, and terminal messages.
 */
using System;
using PRIDALIN.FabLink.VFLCommunication;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.UtilsManaged;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>The FabLink connection: control state, variables, events, alarms, remote commands.</summary>
    public interface ISecsGemUsingFablinkCommunicationClientService
    {
        IHostInterfaceCommunication HostInterfaceCommunication { get; set; }
        void InitializeSecsGemUsingFablinkCommunicationClientService(SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        void Abort();
        void AlarmClear(SecsGemErrorClassification customAlarm);
        /// <summary>
        /// Setting an alarm takes the classification, major and minor numbers and a message;
        /// clearing it needs only the classification.
        /// </summary>
        void AlarmSet(SecsGemErrorClassification customAlarm, int major, int minor, string message);
        void ChangeProcessState(ProcessState processState);
        void GoToOffline();
        void GoToOnlineLocal();
        void GoToOnlineRemote();
        /// <summary>
        /// Two overloads: one takes CustomEvents, the other the named GemCollectionEvent.
        /// </summary>
        void RaiseEvent(CustomEvents @event);
        void RaiseEvent(GemCollectionEvent @event);
        void RegisterCurrentCarrierManagementState(Func<CurrentCarrierManagementStateRequest, CurrentCarrierManagementStateResponse> handler);
        void RegisterCurrentCarrierSlotMapState(Func<CurrentCarrierSlotMapStateRequest, CurrentCarrierSlotMapStateResponse> handler);
        void ReportBarcode(string barcode);
        void ReportException(Exception ex);
        void SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode ackCode);
        void SendControlState(ControlState requestedControlState);
        void SendCustomMessage(string message);
        /// <summary>
        /// Variables are set as strings, while constants take only a bool.
        /// </summary>
        void SetVariable(CustomVariable customVariable, string value);
        void SetConstant(CustomVariable customVariable, bool value);
        void InjectMapVariableNameToFieldNameService(IMapVariableNameToFieldNameServiceUI mapservice);
    }
}
