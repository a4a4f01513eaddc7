/*
 * Tracks the working state of three equipment modules (loading, testing and unloading) by sending
 * blocked, busy and idle notifications through a FabLink EPT manager. Each acknowledged change is
 * copied into a state dictionary held on the shared SecsGemImplUsingFabLink object. Initialization
 * must run first, because it sets every module to Idle and obtains the manager. Each state-change
 * method maps its local enums to FabLink types and awaits the manager. It writes the new state
 * only on acknowledgement, otherwise logs the reply errors, and returns the acknowledge flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking;
using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications;
using PRIDALIN.FabLink.VFLCommunication;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.UtilsManaged;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    public class SecsGemUsingFablinkEquipmentPerformanceTrackingService : ISecsGemUsingFablinkEquipmentPerformanceTrackingService
    {
        /// <summary>
        /// Left null when initialization gets no host communication object; the three state-change
        /// methods dereference it, so they need a prior initialization with a non-null
        /// communication.
        /// </summary>
        private IEptManager _eptManager;

        /// <summary>
        /// Shared object whose EptTrackerModuleStateList is the local record of module states that
        /// this service writes.
        /// </summary>
        private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;

        public void InitializeSecsGemUsingFablinkEquipmentPerformanceTrackingService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink)
        {
            _secsGemImplUsingFabLink = secsGemImplUsingFabLink;
            // Assigning a new dictionary means that calling initialization again resets every
            // module back to Idle, even when the communication object is null.
            _secsGemImplUsingFabLink.EptTrackerModuleStateList = new Dictionary<EPTTrackerModule, EPTTrackerModuleState>
            {
                {
                    EPTTrackerModule.LoadingModuleEPTTracker,
                    EPTTrackerModuleState.Idle
                },
                {
                    EPTTrackerModule.TestingModuleEPTTracker,
                    EPTTrackerModuleState.Idle
                },
                {
                    EPTTrackerModule.UnloadingModuleEPTTracker,
                    EPTTrackerModuleState.Idle
                }
            };
            // The null-conditional call leaves _eptManager null when hostInterfaceCommunication is
            // null, while the state list above is still assigned.
            _eptManager = hostInterfaceCommunication?.GetEquipmentPerformanceTrackingManager();
        }

        private void FablinkResponseModelErrorHandler(IList<ReplyError> replyErrors, string commandName)
        {
            // Joins only the error texts with commas, e.g. errors with texts "A" and "B" give
            // "A,B"; an empty list gives an empty string.
            string errorDetails = string.Join(",", replyErrors.Select((ReplyError error) => error.Text));
            // The progress message leaves out the details, which go only to the trace output
            // together with a timestamp.
            Utils.ReportProgress("An error occured while calling Secs gem " + commandName + "!");
            Trace.WriteLine(Utils.Timestamp + "An error occured while calling " + commandName + " ! \n Error details: " + errorDetails);
        }

        public async Task<bool> ChangeModuleStatusBlockedAsync(EPTTrackerModule eptTrackerModule, EPTTrackerModuleBlockedReason blockedReason, string reasonText, CancellationToken cancellationToken)
        {
            // FabLink identifies the module by its enum member name, e.g. LoadingModuleEPTTracker
            // becomes the string "LoadingModuleEPTTracker". ConfigureAwait(false) lets the rest of
            // the method, including the dictionary write, continue on a thread-pool thread.
            ModuleBlockedResult moduleBlockedResult = await _eptManager.ModuleBlockedAsync(new ModuleBlockedArguments(eptTrackerModule.ToString(), GetBlockedReason(blockedReason), reasonText), cancellationToken).ConfigureAwait(false);
            // Local state changes only after FabLink acknowledges, so a rejected request leaves
            // the module's previous state in the dictionary.
            if (moduleBlockedResult.Acknowledge)
            {
                _secsGemImplUsingFabLink.EptTrackerModuleStateList[eptTrackerModule] = EPTTrackerModuleState.Blocked;
            }
            else
            {
                FablinkResponseModelErrorHandler(moduleBlockedResult.ErrorList, "ModuleBlockedAsync");
            }
            return moduleBlockedResult.Acknowledge;
        }

        public async Task<bool> ChangeModuleStatusBusyAsync(EPTTrackerModule eptTrackerModule, string taskName, EPTTrackerModuleTaskType taskType, CancellationToken cancellationToken)
        {
            // The task name and the mapped task type travel with the busy notification; the module
            // name again comes from the enum's ToString.
            ModuleBusyResult moduleBusyResult = await _eptManager.ModuleBusyAsync(new ModuleBusyArguments(eptTrackerModule.ToString(), taskName, GetTaskType(taskType)), cancellationToken).ConfigureAwait(false);
            if (moduleBusyResult.Acknowledge)
            {
                _secsGemImplUsingFabLink.EptTrackerModuleStateList[eptTrackerModule] = EPTTrackerModuleState.Busy;
            }
            else
            {
                FablinkResponseModelErrorHandler(moduleBusyResult.ErrorList, "ModuleBusyAsync");
            }
            return moduleBusyResult.Acknowledge;
        }

        public async Task<bool> ChangeModuleStatusIdleAsync(EPTTrackerModule eptTrackerModule, CancellationToken cancellationToken)
        {
            // An idle notification carries only the module name, with no reason or task.
            ModuleIdleResult moduleIdleResult = await _eptManager.ModuleIdleAsync(new ModuleIdleArguments(eptTrackerModule.ToString()), cancellationToken).ConfigureAwait(false);
            if (moduleIdleResult.Acknowledge)
            {
                _secsGemImplUsingFabLink.EptTrackerModuleStateList[eptTrackerModule] = EPTTrackerModuleState.Idle;
            }
            else
            {
                FablinkResponseModelErrorHandler(moduleIdleResult.ErrorList, "ModuleIdleAsync");
            }
            return moduleIdleResult.Acknowledge;
        }

        private BlockedReason GetBlockedReason(EPTTrackerModuleBlockedReason ePTTrackerModuleBlockedReason)
        {
            // Defaulting to Unspecified means Unknown and any value not listed below map to it,
            // e.g. Unknown gives BlockedReason.Unspecified while Paused gives
            // BlockedReason.Paused.
            BlockedReason result = BlockedReason.Unspecified;
            switch (ePTTrackerModuleBlockedReason)
            {
                case EPTTrackerModuleBlockedReason.SafetyThreshold:
                    result = BlockedReason.SafetyThreshold;
                    break;
                case EPTTrackerModuleBlockedReason.ErrorCondition:
                    result = BlockedReason.ErrorCondition;
                    break;
                case EPTTrackerModuleBlockedReason.ParametricException:
                    result = BlockedReason.ParametricException;
                    break;
                case EPTTrackerModuleBlockedReason.Aborted:
                    result = BlockedReason.Aborted;
                    break;
                case EPTTrackerModuleBlockedReason.Paused:
                    result = BlockedReason.Paused;
                    break;
                case EPTTrackerModuleBlockedReason.Unknown:
                    break;
            }
            return result;
        }

        private TaskType GetTaskType(EPTTrackerModuleTaskType eptTrackerModuleTaskType)
        {
            // Same default pattern: EPTTrackerModuleTaskType.Unspecified and any unlisted value
            // give TaskType.Unspecified, while Process gives TaskType.Process.
            TaskType result = TaskType.Unspecified;
            switch (eptTrackerModuleTaskType)
            {
                case EPTTrackerModuleTaskType.Process:
                    result = TaskType.Process;
                    break;
                case EPTTrackerModuleTaskType.Support:
                    result = TaskType.Support;
                    break;
                case EPTTrackerModuleTaskType.Maintenance:
                    result = TaskType.Maintenance;
                    break;
                case EPTTrackerModuleTaskType.Equipment:
                    result = TaskType.Equipment;
                    break;
                case EPTTrackerModuleTaskType.Waiting:
                    result = TaskType.Waiting;
                    break;
                case EPTTrackerModuleTaskType.Unspecified:
                    break;
            }
            return result;
        }
    }
}
