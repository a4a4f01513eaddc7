/*
 * Tracks equipment performance state for each module. The tool reports idle, busy or blocked
 * transitions, and each one is sent to the host as a request with a fresh data id; only an
 * acknowledged reply persists the new state under the module identifier. Host messages arrive as
 * XML, and only a Request named GetEPTTrackerInfo is acted on. For each requested tracker it loads
 * the saved state, may let a registered synchronize handler overwrite and re-save it, and replies
 * with the list. The persisted EptData records are the state shared between the outgoing
 * transition calls and the incoming info request.
 */
namespace PRIDALIN.FabLink.API.Internal;

using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking;
using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications;
using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Requests;
using PRIDALIN.FabLink.API.Internal.Messages;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using PRIDALIN.FabLink.VFLCommunication.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

internal class EptManager: ManagerBase<ToolToEptManagerMessage, EptManagerToToolMessage>, IEptManager
{
    /// <summary>
    /// Optional backend callback set by RegisterSynchronizeTracker. While it is null, info requests
    /// report the stored state unchanged.
    /// </summary>
    Func<SynchronizeTrackerRequest, CancellationToken, Task<SynchronizeTrackerResponse>> synchronizeHandler;

    public EptManager(IMessageProvider messageProvider, ILoggingMessages loggingMessages, IPersistentStorage persistentStorage) : base(messageProvider, loggingMessages, persistentStorage)
    {
    }

    protected override void OnMessageFromHostInterface(IMessageReceived<EptManagerToToolMessage> messageHandle)
    {
        using var stringReader = new StringReader(messageHandle.Message.Message);
        using var xmlReader = XmlReader.Create(stringReader);
        // Only the first node read is examined. When its name is not Request, the message is
        // dropped without any reply.
        xmlReader.Read();
        if (xmlReader.Name != "Request")
        {
            return;
        }

        // The async handler runs synchronously up to its first await, and deserialization happens
        // before that await. The reader is therefore fully consumed before the using declarations
        // dispose it, even though the task may still be running when it is handed to
        // UpdateTaskMonitor.
        UpdateTaskMonitor(HandleRequestFromHostInterfaceAsync(xmlReader));
    }

    private async Task HandleRequestFromHostInterfaceAsync(XmlReader xmlReader)
    {
        if (xmlReader.GetAttribute("Name") == "GetEPTTrackerInfo")
        {
            // Deserializes from the reader's current position, which is the Request element
            // checked above.
            var request = GetXmlSerializer<EptTracker_GetEPTTrackerInfo_Request>("Request").Deserialize(xmlReader);
            await ProcessGetTrackerInfoFromHostAsync(request);
        }
    }

    public async Task<ModuleIdleResult> ModuleIdleAsync(ModuleIdleArguments arguments, CancellationToken cancellationToken)
    {
        var request = new EptTracker_EPTStateIdle_Request
        {
            DATAID = GetNextDataId(),
            Object = new EptTracker_SimpleEptTracker
            {
                ID = arguments.ModuleIdentifier
            }
        };

        var reply = await RequestAsync<EptTracker_EPTStateIdle_Request, EptTracker_EPTStateIdle_Reply>(request, cancellationToken);
        // Acknowledge comes from IsSucceeded on the reply, while any reply errors are copied onto
        // the result whether or not it succeeded.
        var result = new ModuleIdleResult(reply.IsSucceeded());
        result.AddErrors(reply);

        // The state is persisted only on acknowledgement, so the stored record matches what the
        // host accepted.
        if (result.Acknowledge)
        {
            UpdateTrackerState(arguments.ModuleIdentifier, TrackingState.Idle);
        }

        return result;
    }

    public async Task<ModuleBusyResult> ModuleBusyAsync(ModuleBusyArguments arguments, CancellationToken cancellationToken)
    {
        var request = new EptTracker_EPTStateBusy_Request
        {
            DATAID = GetNextDataId(),
            Object = new EptTracker_BusyEptTracker
            {
                ID = arguments.ModuleIdentifier,
                TaskName = arguments.TaskName,
                TaskType = arguments.TaskType.ToByte(),
                EquipmentTaskName = arguments.EquipmentTaskName
            }
        };

        // The Specified flag marks the optional field as present. Without it, the value would not
        // be treated as set in the outgoing request.
        if (arguments.EquipmentTaskType != null)
        {
            request.Object.EquipmentTaskType = arguments.EquipmentTaskType.Value.ToByte();
            request.Object.EquipmentTaskTypeSpecified = true;
        }

        var reply = await RequestAsync<EptTracker_EPTStateBusy_Request, EptTracker_EPTStateBusy_Reply>(request, cancellationToken);
        var result = new ModuleBusyResult(reply.IsSucceeded());
        result.AddErrors(reply);

        if (result.Acknowledge)
        {
            // The saved record carries only the task fields. Because UpdateTrackerState builds a
            // new EptData, any earlier blocked reason is cleared.
            UpdateTrackerState(arguments.ModuleIdentifier, TrackingState.Busy, taskName: arguments.TaskName, taskType: arguments.TaskType);
        }

        return result;
    }

    public async Task<ModuleBlockedResult> ModuleBlockedAsync(ModuleBlockedArguments arguments, CancellationToken cancellationToken)
    {
        var request = new EptTracker_EPTStateBlocked_Request
        {
            DATAID = GetNextDataId(),
            Object = new EptTracker_BlockedEptTracker
            {
                ID = arguments.ModuleIdentifier,
                Reason = arguments.Reason.ToByte(),
                ReasonText = arguments.ReasonText,
                EquipmentReasonText = arguments.EquipmentReasonText
            }
        };

        if (arguments.EquipmentReason != null)
        {
            request.Object.EquipmentReasonCode = arguments.EquipmentReason.Value.ToByte();
            request.Object.EquipmentReasonCodeSpecified = true;
        }

        var reply = await RequestAsync<EptTracker_EPTStateBlocked_Request, EptTracker_EPTStateBlocked_Reply>(request, cancellationToken);
        var result = new ModuleBlockedResult(reply.IsSucceeded());
        result.AddErrors(reply);

        if (result.Acknowledge)
        {
            // The reason fields are saved while the task fields become null, which replaces any
            // earlier busy task.
            UpdateTrackerState(arguments.ModuleIdentifier, TrackingState.Blocked, arguments.Reason, arguments.ReasonText);
        }

        return result;
    }

    public void RegisterSynchronizeTracker(Func<SynchronizeTrackerRequest, CancellationToken, Task<SynchronizeTrackerResponse>> handler)
    {
        synchronizeHandler = handler;
    }

    /// <summary>
    /// A fresh record is built on every call, so any parameter not passed is saved as null rather
    /// than kept from the previous state.
    /// </summary>
    private void UpdateTrackerState(string moduleIdentifier, TrackingState state, BlockedReason? blockedReason = null, string reasonText = null,
        string taskName = null, TaskType? taskType = null)
    {
        var data = new EptData
        {
            State = state,
            BlockedReason = blockedReason,
            ReasonText = reasonText,
            TaskName = taskName,
            TaskType = taskType
        };
        PersistentStorage.Save(moduleIdentifier, data);
    }

    private async Task ProcessGetTrackerInfoFromHostAsync(EptTracker_GetEPTTrackerInfo_Request request)
    {
        var trackers = new List<EptTracker_ComplexEptTracker>();
        foreach (var requestedTracker in request.EPTTrackerList)
        {
            EptData state = PersistentStorage.Load<EptData>(requestedTracker.ID);
            // The state is re-saved only when the handler acknowledged and overwrote its fields;
            // otherwise the loaded state is reported as is.
            if (await SynchronizeBackendWithHostAsync(requestedTracker.ID, state))
            {
                PersistentStorage.Save(requestedTracker.ID, state);
            }

            trackers.Add(new EptTracker_ComplexEptTracker
            {
                ID = requestedTracker.ID,
                State = (byte)state.State,
                Reason = (byte?)state.BlockedReason ?? 0,
                ReasonSpecified = state.BlockedReason != null,
                ReasonText = state.ReasonText,
                TaskName = state.TaskName,
                TaskType = (byte?)state.TaskType ?? 0,
                TaskTypeSpecified = state.TaskType != null
            });
        }

        var reply = new EptTracker_GetEPTTrackerInfo_Reply
        {
            DATAID = request.DATAID,
            AckCode = 0,
            EPTTrackerList = trackers.ToArray()
        };
        await SendReplyAsync(reply);
    }

    private async Task<bool> SynchronizeBackendWithHostAsync(string trackerId, EptData state)
    {
        if (synchronizeHandler == null)
        {
            return false;
        }

        // The handler receives the same EptData instance that is overwritten below.
        // CancellationToken.None means the synchronization cannot be cancelled from here.
        var response = await synchronizeHandler(new SynchronizeTrackerRequest(trackerId, state), CancellationToken.None);
        if (!response.Acknowledge)
        {
            return false;
        }

        // All five fields are taken from the response, including null values, so the backend's
        // view fully replaces the stored one.
        state.State = response.State;
        state.BlockedReason = response.BlockedReason;
        state.ReasonText = response.BlockedReasonText;
        state.TaskName = response.TaskName;
        state.TaskType = response.TaskType;
        return true;
    }
}
