/*
 * Keeps a tool-side copy of GEM300 substrate and location records in persistent storage and links
 * it to a host through XML request and reply messages. Calls made by the tool (ID reads, transport
 * moves, processing changes, removal) first send a request to the host. They then ask the host
 * about each affected substrate or location and overwrite the stored record with the answer.
 * Messages from the host are dispatched by name and answered after consulting optional handlers
 * the tool registers; when a handler is absent, a fixed acknowledge or the stored records are used
 * instead. Two name lists under fixed storage keys index which records exist, and each record is
 * stored under its own identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests;
using PRIDALIN.FabLink.API.Internal.Messages;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using PRIDALIN.FabLink.VFLCommunication.Messaging;

namespace PRIDALIN.FabLink.API.Internal {
    /// <summary>
    /// The base class generic arguments fix the message types: SubstrateManagerToToolMessage comes
    /// from the host and ToolToSubstrateManagerMessage goes to it. All seven handler fields start
    /// null and can be set, replaced or cleared through the Register methods at any time. Every
    /// place that invokes a handler checks it for null first, so registering late only changes
    /// which fallback runs for earlier host requests.
    /// </summary>
    internal class SubstrateManager : ManagerBase<ToolToSubstrateManagerMessage, SubstrateManagerToToolMessage>, ISubstrateManager, ISubstrateServices {
        #region Constants

        /// <summary>
        /// Storage key of the list of substrate identifiers that have a SubstrateData record.
        /// Entries are added when a substrate is refreshed from the host and removed by
        /// CleanupPersistence. ProcessGetAllObjectsFromHostAsync reads the list to decide which
        /// records to report.
        /// </summary>
        private const string SubstratesStorageKey = "Substrates";

        /// <summary>
        /// Storage key of the list of location identifiers that have a LocationData record. It
        /// grows in UpdateLocationStateAsync and in both location-sync persistence updates, and it
        /// shrinks in CleanupPersistence. Batch and substrate locations share this one list and are
        /// told apart by LocationData.Type.
        /// </summary>
        private const string LocationsStorageKey = "Locations";

        #endregion
        #region Private Constants and Fields

        /// <summary>
        /// Bulk handler that answers a host GetAllObjects request in one call for every stored
        /// substrate. When it is null, each substrate is offered to
        /// synchronizeSubstrateRegistration instead.
        /// </summary>
        private Func<SynchronizeSubstratesRequest, CancellationToken, Task<SynchronizeSubstratesResponse>>
            synchronizeSubstratesRegistration;

        /// <summary>
        /// May replace the list of stored substrate locations reported for
        /// GetSubstrateLocationInfo; when null, the stored list is reported as it is.
        /// </summary>
        private Func<SynchronizeSubstrateLocationsRequest, CancellationToken, Task<SynchronizeSubstrateLocationsResponse>>
            synchronizeSubstrateLocationRegistration;

        /// <summary>
        /// May replace the list of stored batch locations reported for GetBatchLocationInfo; when
        /// null, the stored list is reported as it is.
        /// </summary>
        private Func<SynchronizeBatchLocationsRequest, CancellationToken, Task<SynchronizeBatchLocationsResponse>>
            synchronizeBatchLocationRegistration;

        /// <summary>
        /// Per-substrate handler, used only when the bulk handler is null or acknowledges with
        /// something other than Ok, NotImplemented or Later. When it is null, every stored
        /// substrate is reported unchanged.
        /// </summary>
        private Func<SynchronizeSubstrateRequest, CancellationToken, Task<SynchronizeSubstrateResponse>>
            synchronizeSubstrateRegistration;

        /// <summary>
        /// Handler for host CreateSubstrate requests; when it is null, the host gets Success and no
        /// substrate is refreshed.
        /// </summary>
        private Func<CreateSubstratesRequest, CancellationToken, Task<CreateSubstratesResponse>>
            createSubstratesRegistration;

        /// <summary>
        /// Handler for host ProceedWithSubstrate requests; when it is null, the host gets
        /// ServiceDoesNotExist.
        /// </summary>
        private Func<ProceedWithSubstrateRequest, CancellationToken, Task<ProceedWithSubstrateResponse>>
            proceedWithSubstrateRegistration;

        /// <summary>
        /// Handler for host CancelSubstrate requests; when it is null, the host gets
        /// ServiceDoesNotExist.
        /// </summary>
        private Func<CancelSubstrateRequest, CancellationToken, Task<CancelSubstrateResponse>>
            cancelSubstrateRegistration;

        #endregion
        #region Constructor

        /// <summary>
        /// Messaging, logging and storage all go to the base class, and nothing is registered here,
        /// so every handler field starts null.
        /// </summary>
        public SubstrateManager(
            IMessageProvider messageProvider,
            ILoggingMessages logger,
            IPersistentStorage persistentStorage)
            : base(messageProvider, logger, persistentStorage) { }

        #endregion

        #region Overrides of ManagerBase<ToToolMessage,FromToolMessage>

        /// <inheritdoc />
        protected override void OnMessageFromHostInterface(
            IMessageReceived<SubstrateManagerToToolMessage> messageHandle) {
            // A null handle is rejected before the message is touched.
            if (messageHandle == null) {
                throw new ArgumentNullException(nameof(messageHandle));
            }
            // The Name attribute read from the reader selects the request type, and the same
            // reader is then deserialized into that type with Request as the root name.
            using (var reader = CreateXmlReader(messageHandle.Message.Message)) {
                var messageType = reader.XmlReader.GetAttribute("Name");
                switch (messageType) {
                    case "GetAllObjects": {
                        var request = GetXmlSerializer<SubstrateManager_GetAllObjects_SmToTool_Request>("Request")
                            .Deserialize(reader.XmlReader);
                        // The handler task goes to UpdateTaskMonitor and is not awaited here, so
                        // this method returns once the request is deserialized and the task
                        // produces the reply on its own.
                        UpdateTaskMonitor(ProcessGetAllObjectsFromHostAsync(request));
                        break;
                    }
                    case "GetBatchLocationInfo": {
                        var request =
                            GetXmlSerializer<SubstrateManager_GetBatchLocationInfo_SmToTool_Request>(
                                    "Request")
                                .Deserialize(reader.XmlReader);
                        UpdateTaskMonitor(ProcessGetBatchLocationInfoFromHostAsync(request));
                        break;
                    }
                    case "GetSubstrateLocationInfo": {
                        var request =
                            GetXmlSerializer<
                                    SubstrateManager_GetSubstrateLocationInfo_SmToTool_Request>(
                                    "Request")
                                .Deserialize(reader.XmlReader);
                        UpdateTaskMonitor(ProcessGetSubstrateLocationInfoFromHostAsync(request));
                        break;
                    }
                    case "CreateSubstrate": {
                        var request = GetXmlSerializer<SubstrateManager_CreateSubstrate_Request>(
                                "Request")
                            .Deserialize(reader.XmlReader);
                        UpdateTaskMonitor(ProcessCreateSubstrateFromHostAsync(request));
                        break;
                    }
                    case "ProceedWithSubstrate": {
                        var request = GetXmlSerializer<SubstrateManager_ProceedWithSubstrate_SmToTool_Request>(
                                "Request")
                            .Deserialize(reader.XmlReader);
                        UpdateTaskMonitor(ProcessProceedWithSubstrateFromHostAsync(request));
                        break;
                    }
                    case "CancelSubstrate": {
                        var request = GetXmlSerializer<SubstrateManager_CancelSubstrate_SmToTool_Request>(
                                "Request")
                            .Deserialize(reader.XmlReader);
                        UpdateTaskMonitor(ProcessCancelSubstrateFromHostAsync(request));
                        break;
                    }
                    // Any Name other than the six handled ones throws here, including a missing
                    // attribute, which GetAttribute returns as null. The message text reports the
                    // reader's element name, not the attribute value.
                    default: throw new InvalidOperationException($"Unexpected XML message '{reader.XmlReader.Name}' received.");
                }
            }
        }

        /// <summary>
        /// Refreshes one substrate's stored record by asking the host for its attributes. A null,
        /// empty or whitespace identifier returns before any host request, so callers can pass
        /// identifiers that may be unset. The identifier is listed before the reply is examined, so
        /// a substrate the host does not return still gets listed while its record stays as it was.
        /// </summary>
        private async Task UpdateSubstrateStateAsync(string substrateIdentifier, CancellationToken cancellationToken) {
            if (string.IsNullOrWhiteSpace(substrateIdentifier)) {
                return;
            }

            var request = new SubstrateManager_SubstratesInfo_Request {
                DATAID = GetNextDataId(),
                SubstrateList = new[] { new SubstrateManager_SubstrateId { ID = substrateIdentifier } }
            };

            var response =
                await RequestAsync<SubstrateManager_SubstratesInfo_Request, SubstrateManager_SubstratesInfo_Reply>(
                    request, cancellationToken);

            var knownSubstrates = PersistentStorage.Load<List<string>>(SubstratesStorageKey);
            // Membership is tested with Gem300ObjectIdComparer rather than plain string equality;
            // the list is saved only when an identifier is actually added.
            if (!knownSubstrates.Contains(substrateIdentifier,
                HostCommunicationClientExtensions.Gem300ObjectIdComparer)) {
                knownSubstrates.Add(substrateIdentifier);
                PersistentStorage.Save(SubstratesStorageKey, knownSubstrates);
            }

            // Only the first substrate in the reply is read; a null or empty list ends the update
            // here and leaves the record untouched.
            var substrate = response.SubstrateList?.FirstOrDefault();
            if (substrate == null) {
                return;
            }

            // The record is loaded, overwritten field by field from the reply and saved back under
            // the substrate identifier itself, which is the key CleanupPersistence removes.
            var state = PersistentStorage.Load<SubstrateData>(substrateIdentifier);
            state.Destination = substrate.SubstDestination;
            // History entries with a null or empty location ID are dropped, and a null history
            // becomes an empty list, so this path never stores a null History. For example, reply
            // entries with IDs A, empty and B store two entries, A and B.
            state.History = substrate.SubstHistory?.Where(x => !string.IsNullOrEmpty(x.ID)).Select(entry =>
                new SubstrateData.HistoryEntry {
                    LocationIdentifier = entry.ID,
                    TimeIn = entry.TimeIn,
                    TimeOut = entry.TimeOut
                }).ToList() ?? new List<SubstrateData.HistoryEntry>();
            state.Source = substrate.SubstSource;
            state.Type = substrate.SubstType;
            state.Usage = substrate.SubstUsage;
            state.LocationIdentifier = substrate.SubstLocID;
            state.LotId = substrate.LotID;
            state.AcquiredIdentifier = substrate.AcquiredID;
            state.MaterialStatus = substrate.MaterialStatus;
            // Byte codes from the reply are cast straight to the enums with no range check, so an
            // unknown code is stored as an unnamed enum value; SubstIDStatus is cast to a nullable
            // enum.
            state.ProcessingState = (SubstrateProcessingState)substrate.SubstProcState;
            state.TransportState = (SubstrateTransportState)substrate.SubstState;
            state.BatchLocationIdentifier = substrate.BatchLocID;
            state.IdReadingState = (SubstrateIdReadingState?)substrate.SubstIDStatus;
            state.PositionInBatch = substrate.SubstPosInBatch;
            PersistentStorage.Save(substrateIdentifier, state);
        }

        /// <summary>
        /// Location counterpart of UpdateSubstrateStateAsync. It has the same early return for
        /// blank identifiers, lists the identifier before checking the reply, and stores the record
        /// under the location identifier.
        /// </summary>
        private async Task UpdateLocationStateAsync(string locationIdentifier, CancellationToken cancellationToken) {
            if (string.IsNullOrWhiteSpace(locationIdentifier)) {
                return;
            }

            var request = new SubstrateManager_LocationsInfo_Request {
                DATAID = GetNextDataId(),
                LocationList = new[] { new SubstrateManager_SubstrateLocationId { ID = locationIdentifier } }
            };

            var response =
                await RequestAsync<SubstrateManager_LocationsInfo_Request, SubstrateManager_LocationsInfo_Reply>(
                    request, cancellationToken);
            var knownLocations = PersistentStorage.Load<List<string>>(LocationsStorageKey);
            if (!knownLocations.Contains(locationIdentifier,
                HostCommunicationClientExtensions.Gem300ObjectIdComparer)) {
                knownLocations.Add(locationIdentifier);
                PersistentStorage.Save(LocationsStorageKey, knownLocations);
            }

            // An empty or null location list in the reply stops the update here, as SubstrateList
            // does in the substrate update.
            var location = response.LocationList?.FirstOrDefault();
            if (location == null) {
                return;
            }

            var locationData = PersistentStorage.Load<LocationData>(locationIdentifier);
            // Type decides which host query reports this location later:
            // SynchronizeBatchLocationsAsync keeps only BatchLocation records and
            // SynchronizeSubstrateLocationsAsync keeps only SubstrateLocation records.
            locationData.Type = (SubstrateLocationType)location.Type;
            locationData.DisableEvents = location.DisableEvents;
            locationData.BatchLocationState = (BatchLocationOccupationState)location.BatchLocState;
            locationData.SubstrateIdentifier = location.SubstID;
            locationData.SubstrateLocationState = (SubstrateLocationOccupationState)location.SubstLocState;
            // Only the IDs of the map entries are kept; a null map is stored as an empty list.
            locationData.SubstrateIdentifierMap =
                location.SubstIDMap?.Select(entry => entry.ID).ToList() ?? new List<string>();
            PersistentStorage.Save(locationIdentifier, locationData);
        }

        #endregion

        #region Implementation of GEM300.SubstrateManagement.ISubstrateManager

        /// <inheritdoc cref="ISubstrateManager.SubstrateIdReadSucceededAsync" />
        public async Task<SubstrateIdReadSucceededResult> SubstrateIdReadSucceededAsync(
            SubstrateIdReadSucceededArguments arguments, CancellationToken cancellationToken) {
            //Request / Reply with HOST
            SubstrateManager_SubstrateIdRead_Request command =
                new SubstrateManager_SubstrateIdRead_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = new[] {
                        new SubstrateManager_SubstrateIdRead_RequestSubstrate {
                            ID = arguments.SubstrateIdentifier,
                            LocationID = arguments.LocationIdentifier,
                            AcquiredID = arguments.ReadIdentifier
                        }
                    }
                };
            // Only one substrate goes to the host, carrying the identifier the tool holds, its
            // location and the identifier that was read.
            SubstrateManager_SubstrateIdRead_Reply reply =
                await RequestAsync<SubstrateManager_SubstrateIdRead_Request,
                        SubstrateManager_SubstrateIdRead_Reply>(command, cancellationToken);

            // The stored record is refreshed after the reply arrives, whether or not the host
            // accepted the read. If the refresh throws, the exception propagates and no result is
            // returned.
            await UpdateSubstrateStateAsync(arguments.SubstrateIdentifier, cancellationToken);

            // Success and errors come only from the ID-read reply, not from the refresh.
            var commandResult = new SubstrateIdReadSucceededResult(reply.IsSucceeded());
            // Only the first returned substrate's ID status is used; when the reply has no
            // substrates, IdReadingState is not set here.
            if (reply.SubstrateList?.Any() == true) {
                commandResult.IdReadingState = (SubstrateIdReadingState)reply.SubstrateList[0].SubstIDStatus;
            }
            commandResult.AddErrors(reply);

            return commandResult;
        }

        /// <inheritdoc cref="ISubstrateManager.SubstrateIdReadFailedAsync" />
        public async Task<SubstrateIdReadFailedResult> SubstrateIdReadFailedAsync(
            SubstrateIdReadFailedArguments arguments, CancellationToken cancellationToken) {
            //Request / Reply with HOST
            SubstrateManager_SubstrateIdReadFailed_Request command =
                new SubstrateManager_SubstrateIdReadFailed_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = new[] {
                        new SubstrateManager_SubstrateIdReadFailed_RequestSubstrate {
                            ID = arguments.SubstrateIdentifier,
                            LocationID = arguments.LocationIdentifier
                        }
                    }
                };
            // This is the same sequence as SubstrateIdReadSucceededAsync: host request, then
            // refresh, then a result built from the request's reply. This request carries no
            // AcquiredID.
            SubstrateManager_SubstrateIdReadFailed_Reply reply =
                await RequestAsync<SubstrateManager_SubstrateIdReadFailed_Request,
                        SubstrateManager_SubstrateIdReadFailed_Reply>(command, cancellationToken);

            await UpdateSubstrateStateAsync(arguments.SubstrateIdentifier, cancellationToken);

            var commandResult = new SubstrateIdReadFailedResult(reply.IsSucceeded());
            if (reply.SubstrateList?.Any() == true) {
                commandResult.IdReadingState = (SubstrateIdReadingState)reply.SubstrateList[0].SubstIDStatus;
            }
            commandResult.AddErrors(reply);

            return commandResult;
        }

        /// <inheritdoc cref="ISubstrateManager.SubstrateTransportStateChangeAsync" />
        public async Task<SubstrateTransportStateChangeResult> SubstrateTransportStateChangeAsync(
            SubstrateTransportStateChangeArguments arguments, CancellationToken cancellationToken) {
            // Every switch arm returns, so only the first transition in the collection is sent to
            // the host; later entries are neither sent nor refreshed. An empty collection skips
            // the loop and gives a successful result without any host traffic.
            foreach (var substrateTransition in arguments.SubstrateTransitions) {
                switch (substrateTransition.Key) {
                    case TransportStateTransitionType.AtSourceToAtWork:
                        return await ChangeFromAtSourceToAtWork(substrateTransition.Value, cancellationToken);
                    case TransportStateTransitionType.AtWorkToAtWork:
                        return await ChangeFromAtWorkToAtWork(substrateTransition.Value, cancellationToken);
                    case TransportStateTransitionType.AtWorkToAtDestination:
                        return await ChangeFromAtWorkToAtDestination(substrateTransition.Value, cancellationToken);
                    case TransportStateTransitionType.AtWorkToAtSource:
                        return await ChangeFromAtWorkToAtSource(substrateTransition.Value, cancellationToken);
                    case TransportStateTransitionType.AtDestinationToAtSource:
                        return await ChangeFromAtDestinationToAtSource(substrateTransition.Value, cancellationToken);
                    case TransportStateTransitionType.AtDestinationToAtWork:
                        return await ChangeFromAtDestinationToAtWork(substrateTransition.Value, cancellationToken);
                    // An undefined transition type throws before any request is sent.
                    default: throw new ArgumentOutOfRangeException(nameof(substrateTransition.Key));
                }
            }

            return new SubstrateTransportStateChangeResult(true);
        }

        /// <inheritdoc cref="ISubstrateManager.SubstrateProcessingStateChangeAsync" />
        public async Task<SubstrateProcessingStateChangeResult> SubstrateProcessingStateChangeAsync(
            SubstrateProcessingStateChangeArguments arguments, CancellationToken cancellationToken) {
            // Holds whichever of the three reply types arrives, typed as their common base, so
            // success and errors are read the same way after the switch.
            ReplyWithErrorListBase reply;
            switch (arguments.ProcessingState) {
                // NeedsProcessing and InProcess each have their own request that carries only the
                // substrate ID. The six end states share one completion request that also carries
                // the result.
                case SubstrateProcessingState.NeedsProcessing: reply =
                        await RequestAsync<SubstrateManager_SubstNeedsProcessing_Request, SubstrateManager_SubstNeedsProcessing_Reply>(
                            new SubstrateManager_SubstNeedsProcessing_Request {
                                DATAID = GetNextDataId(),
                                SubstrateList = new SubstrateManager_SubstrateId[] {
                                    new SubstrateManager_Substrate {
                                        ID = arguments.SubstrateIdentifier
                                    }
                                }
                            }, cancellationToken);
                    break;
                case SubstrateProcessingState.InProcess: reply =
                        await RequestAsync<SubstrateManager_SubstInProcess_Request, SubstrateManager_SubstInProcess_Reply>(
                            new SubstrateManager_SubstInProcess_Request {
                                DATAID = GetNextDataId(),
                                SubstrateList = new SubstrateManager_SubstrateId[] {
                                    new SubstrateManager_Substrate {
                                        ID = arguments.SubstrateIdentifier
                                    }
                                }
                            }, cancellationToken);
                    break;
                case SubstrateProcessingState.Processed:
                case SubstrateProcessingState.Aborted:
                case SubstrateProcessingState.Rejected:
                case SubstrateProcessingState.Lost:
                case SubstrateProcessingState.Stopped:
                // ResultSpecified is set so that XmlSerializer writes the Result element, which it
                // leaves out while the flag is false.
                case SubstrateProcessingState.Skipped: reply =
                        await RequestAsync<SubstrateManager_SubstProcessingComplete_Request, SubstrateManager_SubstProcessingComplete_Reply>(
                            new SubstrateManager_SubstProcessingComplete_Request {
                                DATAID = GetNextDataId(),
                                SubstrateList = new[] {
                                    new SubstrateManager_ProcessingComplete_Substrate {
                                        ID = arguments.SubstrateIdentifier,
                                        Result = ProcessingStateToProcessingCompleteResult(arguments.ProcessingState),
                                        ResultSpecified = true
                                    }
                                }
                            }, cancellationToken);
                    break;
                // Any other state throws before any host request or refresh.
                default: throw new ArgumentOutOfRangeException(nameof(arguments.ProcessingState),
                    arguments.ProcessingState, null);
            }

            // The refresh runs after the host reply in every handled case, even when the host
            // rejected the change.
            await UpdateSubstrateStateAsync(arguments.SubstrateIdentifier, cancellationToken);
            var commandResult = new SubstrateProcessingStateChangeResult(reply.IsSucceeded());
            commandResult.AddErrors(reply);

            return commandResult;
        }

        /// <summary>
        /// Maps an end state to its completion result, for example Aborted to ABORTED.
        /// NeedsProcessing and InProcess have no completion result and throw.
        /// SubstrateProcessingStateChangeAsync never passes them here because it routes them to
        /// their own requests.
        /// </summary>
        private static SubstrateManager_SubstrateProcessingCompleteResult ProcessingStateToProcessingCompleteResult(
            SubstrateProcessingState processingState) {
            switch (processingState) {
                case SubstrateProcessingState.NeedsProcessing:
                case SubstrateProcessingState.InProcess:
                    throw new ArgumentOutOfRangeException(nameof(processingState), processingState, null);
                case SubstrateProcessingState.Processed:
                    return SubstrateManager_SubstrateProcessingCompleteResult.PROCESSED;
                case SubstrateProcessingState.Aborted: return SubstrateManager_SubstrateProcessingCompleteResult.ABORTED;
                case SubstrateProcessingState.Rejected:
                    return SubstrateManager_SubstrateProcessingCompleteResult.REJECTED;
                case SubstrateProcessingState.Lost: return SubstrateManager_SubstrateProcessingCompleteResult.LOST;
                case SubstrateProcessingState.Stopped:
                    return SubstrateManager_SubstrateProcessingCompleteResult.STOPPED;
                case SubstrateProcessingState.Skipped:
                    return SubstrateManager_SubstrateProcessingCompleteResult.SKIPPED;
                default: throw new ArgumentOutOfRangeException(nameof(processingState), processingState, null);
            }
        }

        /// <inheritdoc cref="ISubstrateManager.RemoveSubstrateAsync" />
        public async Task<RemoveSubstrateResponse> RemoveSubstrateAsync(
            RemoveSubstrateRequest arguments, CancellationToken cancellationToken) {
            //Request / Reply with HOST
            SubstrateManager_SubstratesRemoved_Request request =
                new SubstrateManager_SubstratesRemoved_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = new[] {
                        new SubstrateManager_SubstrateId {
                            ID = arguments.SubstrateObjectSpecifier
                        }
                    }
                };
            // Only SubstrateObjectSpecifier goes to the host; the location identifier is used only
            // for the local cleanup that follows.
            SubstrateManager_SubstratesRemoved_Reply reply =
                await RequestAsync<SubstrateManager_SubstratesRemoved_Request,
                        SubstrateManager_SubstratesRemoved_Reply>(request, cancellationToken);

            // Cleanup runs after the host replies and does not check IsSucceeded, so a rejected
            // removal still clears the substrate and the given location from storage. An exception
            // from the request skips the cleanup.
            CleanupPersistence(
                arguments.SubstrateObjectSpecifier,
                arguments.SubstrateLocationIdentifier);

            var commandResult = new RemoveSubstrateResponse(reply.IsSucceeded());
            commandResult.AddErrors(reply);
            return commandResult;
        }

        /// <summary>
        /// Deletes the substrate record and the given location record, then removes both
        /// identifiers from their name lists. For example, with substrates [S1, S2] and locations
        /// [L1], removing S1 at L1 leaves [S2] and an empty location list. The whole location
        /// record is removed, not just its occupant.
        /// </summary>
        private void CleanupPersistence(
            string substrateIdentifier,
            string substrateLocationIdentifier) {
            PersistentStorage.Remove<SubstrateData>(substrateIdentifier);

            var substratesNames = PersistentStorage.Load<List<string>>(SubstratesStorageKey);
            if (substratesNames.Contains(substrateIdentifier,
                HostCommunicationClientExtensions.Gem300ObjectIdComparer)) {
                // RemoveAll drops every entry the comparer treats as equal, not just the first
                // one.
                substratesNames.RemoveAll(x => HostCommunicationClientExtensions.Gem300ObjectIdComparer.Equals(
                    substrateIdentifier, x));
                PersistentStorage.Save(SubstratesStorageKey, substratesNames);
            }

            PersistentStorage.Remove<LocationData>(substrateLocationIdentifier);

            var locationNames = PersistentStorage.Load<List<string>>(LocationsStorageKey);
            // If the location is not listed, the method returns without saving the list; the
            // record has already been removed above.
            if (!locationNames.Contains(substrateLocationIdentifier,
                HostCommunicationClientExtensions.Gem300ObjectIdComparer)) {
                return;
            }

            locationNames.RemoveAll(x => HostCommunicationClientExtensions.Gem300ObjectIdComparer.Equals(
                substrateLocationIdentifier, x));
            PersistentStorage.Save(LocationsStorageKey, locationNames);
        }

        /// <inheritdoc cref="ISubstrateManager.RegisterSynchronizeSubstrates" />
        void ISubstrateManager.RegisterSynchronizeSubstrates(
            Func<SynchronizeSubstratesRequest, CancellationToken, Task<SynchronizeSubstratesResponse>> handler) {
            // Each registration replaces any earlier handler; passing null restores the fallback
            // that offers each stored substrate to the per-substrate handler.
            synchronizeSubstratesRegistration = handler;
        }

        /// <inheritdoc cref="ISubstrateManager.RegisterSynchronizeSubstrateLocation" />
        void ISubstrateManager.RegisterSynchronizeSubstrateLocation(
            Func<SynchronizeSubstrateLocationsRequest, CancellationToken, Task<
                SynchronizeSubstrateLocationsResponse>> handler) {
            // The next GetSubstrateLocationInfo uses whatever is stored here; null reports the
            // stored substrate locations unchanged.
            synchronizeSubstrateLocationRegistration = handler;
        }

        /// <inheritdoc cref="ISubstrateManager.RegisterSynchronizeBatchLocation" />
        void ISubstrateManager.RegisterSynchronizeBatchLocation(
            Func<SynchronizeBatchLocationsRequest, CancellationToken, Task<
                SynchronizeBatchLocationsResponse>> handler) {
            // The next GetBatchLocationInfo uses whatever is stored here; null reports the stored
            // batch locations unchanged.
            synchronizeBatchLocationRegistration = handler;
        }

        /// <inheritdoc cref="ISubstrateManager.RegisterSynchronizeSubstrate" />
        void ISubstrateManager.RegisterSynchronizeSubstrate(
            Func<SynchronizeSubstrateRequest, CancellationToken, Task<SynchronizeSubstrateResponse>> handler) {
            // With null, SyncSubstrateWithToolAsync accepts every stored substrate unchanged.
            synchronizeSubstrateRegistration = handler;
        }

        /// <inheritdoc cref="ISubstrateManager.RegisterCreateSubstrates" />
        void ISubstrateManager.RegisterCreateSubstrates(
            Func<CreateSubstratesRequest, CancellationToken, Task<CreateSubstratesResponse>> handler) {
            // With null, CreateSubstrate requests are acknowledged with Success and no substrate
            // is refreshed.
            createSubstratesRegistration = handler;
        }

        #endregion

        #region Implementation of GEM300.SubstrateManagement.ISubstrateServices

        /// <inheritdoc cref="ISubstrateServices.RegisterProceedWithSubstrate" />
        void ISubstrateServices.RegisterProceedWithSubstrate(Func<ProceedWithSubstrateRequest, CancellationToken, Task<ProceedWithSubstrateResponse>> handler) {
            // With null, ProceedWithSubstrate is answered with ServiceDoesNotExist, and the
            // substrate is still refreshed from the host afterwards.
            proceedWithSubstrateRegistration = handler;
        }

        /// <inheritdoc cref="ISubstrateServices.RegisterCancelSubstrate" />
        void ISubstrateServices.RegisterCancelSubstrate(Func<CancelSubstrateRequest, CancellationToken, Task<CancelSubstrateResponse>> handler) {
            // With null, CancelSubstrate is answered with ServiceDoesNotExist, and the substrate
            // is still refreshed from the host afterwards.
            cancelSubstrateRegistration = handler;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The six Change methods share one shape and differ only in their request and reply types,
        /// which name the transition to the host. All movements go out in one request. PosInBatch
        /// takes the source batch position, else the target position, else an empty string; for
        /// example, source null and target 3 sends 3.
        /// </summary>
        private async Task<SubstrateTransportStateChangeResult> ChangeFromAtWorkToAtDestination(
            IList<SubstrateMovement> substrateMovements, CancellationToken cancellationToken) {
            SubstrateManager_LocationChangedFromEqToDest_Request request =
                new SubstrateManager_LocationChangedFromEqToDest_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = substrateMovements.Select(substrateMovement =>
                        new SubstrateManager_LocationChanged_Substrate {
                            ID = substrateMovement.SubstrateIdentifier,
                            OldLocID = substrateMovement.SourceLocationIdentifier,
                            NewLocID = substrateMovement.TargetLocationIdentifier,
                            PosInBatch = substrateMovement.PositionInSourceBatchLocation
                                         ?? substrateMovement.PositionInTargetBatchLocation
                                         ?? string.Empty
                        }).ToArray()
                };
            SubstrateManager_LocationChangedFromEqToDest_Reply response = await RequestAsync<
                    SubstrateManager_LocationChangedFromEqToDest_Request,
                    SubstrateManager_LocationChangedFromEqToDest_Reply>(request, cancellationToken);
            return await GenerateSubstrateTransportStateChangeResult(substrateMovements, response, cancellationToken);
        }

        /// <summary>
        /// Same as ChangeFromAtWorkToAtDestination, using the FromEqToSrc request and reply types.
        /// </summary>
        private async Task<SubstrateTransportStateChangeResult> ChangeFromAtWorkToAtSource(
            IList<SubstrateMovement> substrateMovements, CancellationToken cancellationToken) {
            SubstrateManager_LocationChangedFromEqToSrc_Request request =
                new SubstrateManager_LocationChangedFromEqToSrc_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = substrateMovements.Select(substrateMovement =>
                        new SubstrateManager_LocationChanged_Substrate {
                            ID = substrateMovement.SubstrateIdentifier,
                            OldLocID = substrateMovement.SourceLocationIdentifier,
                            NewLocID = substrateMovement.TargetLocationIdentifier,
                            PosInBatch = substrateMovement.PositionInSourceBatchLocation
                                         ?? substrateMovement.PositionInTargetBatchLocation
                                         ?? string.Empty
                        }).ToArray()
                };
            SubstrateManager_LocationChangedFromEqToSrc_Reply response = await RequestAsync<
                    SubstrateManager_LocationChangedFromEqToSrc_Request,
                    SubstrateManager_LocationChangedFromEqToSrc_Reply>(request, cancellationToken);
            return await GenerateSubstrateTransportStateChangeResult(substrateMovements, response, cancellationToken);
        }

        /// <summary>
        /// Same as ChangeFromAtWorkToAtDestination, using the FromEqToEq request and reply types.
        /// </summary>
        private async Task<SubstrateTransportStateChangeResult> ChangeFromAtWorkToAtWork(
            IList<SubstrateMovement> substrateMovements, CancellationToken cancellationToken) {
            SubstrateManager_LocationChangedFromEqToEq_Request request =
                new SubstrateManager_LocationChangedFromEqToEq_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = substrateMovements.Select(substrateMovement =>
                        new SubstrateManager_LocationChanged_Substrate {
                            ID = substrateMovement.SubstrateIdentifier,
                            OldLocID = substrateMovement.SourceLocationIdentifier,
                            NewLocID = substrateMovement.TargetLocationIdentifier,
                            PosInBatch = substrateMovement.PositionInSourceBatchLocation
                                         ?? substrateMovement.PositionInTargetBatchLocation
                                         ?? string.Empty
                        }).ToArray()
                };
            SubstrateManager_LocationChangedFromEqToEq_Reply response = await RequestAsync<
                    SubstrateManager_LocationChangedFromEqToEq_Request,
                    SubstrateManager_LocationChangedFromEqToEq_Reply>(request, cancellationToken);
            return await GenerateSubstrateTransportStateChangeResult(substrateMovements, response, cancellationToken);
        }

        /// <summary>
        /// Same as ChangeFromAtWorkToAtDestination, using the FromDestToSrc request and reply
        /// types.
        /// </summary>
        private async Task<SubstrateTransportStateChangeResult> ChangeFromAtDestinationToAtSource(
            IList<SubstrateMovement> substrateMovements, CancellationToken cancellationToken) {
            SubstrateManager_LocationChangedFromDestToSrc_Request request =
                new SubstrateManager_LocationChangedFromDestToSrc_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = substrateMovements.Select(substrateMovement =>
                        new SubstrateManager_LocationChanged_Substrate {
                            ID = substrateMovement.SubstrateIdentifier,
                            OldLocID = substrateMovement.SourceLocationIdentifier,
                            NewLocID = substrateMovement.TargetLocationIdentifier,
                            PosInBatch = substrateMovement.PositionInSourceBatchLocation
                                         ?? substrateMovement.PositionInTargetBatchLocation
                                         ?? string.Empty
                        }).ToArray()
                };
            SubstrateManager_LocationChangedFromDestToSrc_Reply response = await RequestAsync<
                    SubstrateManager_LocationChangedFromDestToSrc_Request,
                    SubstrateManager_LocationChangedFromDestToSrc_Reply>(request, cancellationToken);
            return await GenerateSubstrateTransportStateChangeResult(substrateMovements, response, cancellationToken);
        }

        /// <summary>
        /// Same as ChangeFromAtWorkToAtDestination, using the FromDestToEq request and reply types.
        /// </summary>
        private async Task<SubstrateTransportStateChangeResult> ChangeFromAtDestinationToAtWork(
            IList<SubstrateMovement> substrateMovements, CancellationToken cancellationToken) {
            SubstrateManager_LocationChangedFromDestToEq_Request request =
                new SubstrateManager_LocationChangedFromDestToEq_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = substrateMovements.Select(substrateMovement =>
                        new SubstrateManager_LocationChanged_Substrate {
                            ID = substrateMovement.SubstrateIdentifier,
                            OldLocID = substrateMovement.SourceLocationIdentifier,
                            NewLocID = substrateMovement.TargetLocationIdentifier,
                            PosInBatch = substrateMovement.PositionInSourceBatchLocation
                                         ?? substrateMovement.PositionInTargetBatchLocation
                                         ?? string.Empty
                        }).ToArray()
                };
            SubstrateManager_LocationChangedFromDestToEq_Reply response = await RequestAsync<
                    SubstrateManager_LocationChangedFromDestToEq_Request,
                    SubstrateManager_LocationChangedFromDestToEq_Reply>(request, cancellationToken);
            return await GenerateSubstrateTransportStateChangeResult(substrateMovements, response, cancellationToken);
        }

        /// <summary>
        /// Same as ChangeFromAtWorkToAtDestination, using the FromSrcToEq request and reply types.
        /// </summary>
        private async Task<SubstrateTransportStateChangeResult> ChangeFromAtSourceToAtWork(
            IList<SubstrateMovement> substrateMovements, CancellationToken cancellationToken) {
            SubstrateManager_LocationChangedFromSrcToEq_Request request =
                new SubstrateManager_LocationChangedFromSrcToEq_Request {
                    DATAID = GetNextDataId(),
                    SubstrateList = substrateMovements.Select(substrateMovement =>
                        new SubstrateManager_LocationChanged_Substrate {
                            ID = substrateMovement.SubstrateIdentifier,
                            OldLocID = substrateMovement.SourceLocationIdentifier,
                            NewLocID = substrateMovement.TargetLocationIdentifier,
                            PosInBatch = substrateMovement.PositionInSourceBatchLocation
                                         ?? substrateMovement.PositionInTargetBatchLocation
                                         ?? string.Empty
                        }).ToArray()
                };
            SubstrateManager_LocationChangedFromSrcToEq_Reply response = await RequestAsync<
                    SubstrateManager_LocationChangedFromSrcToEq_Request,
                    SubstrateManager_LocationChangedFromSrcToEq_Reply>(request, cancellationToken);
            return await GenerateSubstrateTransportStateChangeResult(substrateMovements, response, cancellationToken);
        }

        /// <summary>
        /// For each movement, refreshes the substrate and then its source and target locations,
        /// awaiting one host request at a time, so n movements cost up to 3n extra round trips. The
        /// update methods skip blank identifiers without a request. Success and errors come only
        /// from the transition reply, and a failing refresh throws instead of being reported in the
        /// result.
        /// </summary>
        private async Task<SubstrateTransportStateChangeResult> GenerateSubstrateTransportStateChangeResult(
            IEnumerable<SubstrateMovement> substrateMovements,
            ReplyWithErrorListBase xmlResponse,
            CancellationToken cancellationToken) {
            foreach (var substrateMovement in substrateMovements) {
                await UpdateSubstrateStateAsync(
                    substrateMovement.SubstrateIdentifier,
                    cancellationToken);
                await UpdateLocationStateAsync(
                    substrateMovement.SourceLocationIdentifier,
                    cancellationToken);
                await UpdateLocationStateAsync(
                    substrateMovement.TargetLocationIdentifier,
                    cancellationToken);
            }

            var commandResult = new SubstrateTransportStateChangeResult(xmlResponse.IsSucceeded());
            commandResult.AddErrors(xmlResponse);
            return commandResult;
        }



        /// <summary>
        /// Answers a host GetAllObjects request and echoes its DATAID in the reply. Every listed
        /// substrate's record is loaded up front into a dictionary keyed by the listed names.
        /// ToDictionary uses default string equality and throws if two names are equal under it.
        /// </summary>
        private async Task ProcessGetAllObjectsFromHostAsync(SubstrateManager_GetAllObjects_SmToTool_Request request) {
            var reply = new SubstrateManager_GetAllObjects_SmToTool_Reply {
                DATAID = request.DATAID,
                AckCode = (byte)SynchronizationAcknowledge.Ok
            };

            var knownSubstrates = PersistentStorage.Load<List<string>>(SubstratesStorageKey);
            var substrateDatas = knownSubstrates.ToDictionary(
                substrate => substrate,
                substrate => PersistentStorage.Load<SubstrateData>(substrate));

            // Outcomes are checked in order. NotImplemented sends AckCode 1 with no list, and
            // Later sends the sync-later error. A non-null list from the bulk handler is sent as
            // it is. Anything else falls through to the per-substrate sync, including a missing
            // bulk handler (Ok with a null list) or any other non-Ok acknowledge.
            var (acknowledge, confirmedSubstrates) = await SyncSubstratesWithToolAsync(substrateDatas);

            if (acknowledge == SynchronizationAcknowledge.NotImplemented) {
                reply.AckCode = 1;
                await SendReplyAsync(reply);
                return;
            }

            if (acknowledge == SynchronizationAcknowledge.Later) {
                reply.SetSyncLaterError();
                await SendReplyAsync(reply);
                return;
            }

            var substratesFromTool = confirmedSubstrates?.ToList();
            if (substratesFromTool != null) {
                // The bulk handler's list replaces the stored records entirely: substrates it
                // leaves out are not reported, and its data is not written back to storage.
                reply.SubstrateList = substratesFromTool.ToArray();
                await SendReplyAsync(reply);
                return;
            }

            // Reached when no substrate list came back, so each stored substrate is offered to the
            // per-substrate handler and the reply is sent there.
            await ProcessGetAllObjectsFromHostAsync(substrateDatas, reply);
        }

        /// <summary>
        /// Offers each stored substrate to the per-substrate handler and reports only those it
        /// acknowledges; with no handler, every stored substrate is reported. The handler's changes
        /// update the records in the dictionary and go to the host, but nothing here saves them to
        /// storage.
        /// </summary>
        private async Task ProcessGetAllObjectsFromHostAsync(
            IReadOnlyDictionary<string, SubstrateData> knownSubstrates,
            SubstrateManager_GetAllObjects_SmToTool_Reply reply) {
            var confirmedSubstrates = new List<SubstrateManager_Substrate>();
            foreach (var substrate in knownSubstrates) {
                var state = substrate.Value;
                if (await SyncSubstrateWithToolAsync(
                    substrate.Key,
                    state)) {
                    // Nullable attributes are sent as 0 with their Specified flag cleared, which
                    // XmlSerializer uses to leave the element out. For example, a null Type gives
                    // SubstType 0 and SubstTypeSpecified false. The ID status passes through sbyte
                    // first, so in the default unchecked context a value of -1 arrives as 255.
                    var transportSubstrate = new SubstrateManager_Substrate {
                        ID = substrate.Key,
                        BatchLocID = state.BatchLocationIdentifier,
                        LotID = state.LotId,
                        MaterialStatus = (byte)(state.MaterialStatus ?? 0),
                        MaterialStatusSpecified = state.MaterialStatus.HasValue,
                        SubstDestination = state.Destination,
                        SubstIDStatus = (byte)(sbyte)(state.IdReadingState ?? 0),
                        SubstIDStatusSpecified = state.IdReadingState.HasValue,
                        SubstHistory = state.History.Select(historyEntry =>
                            new SubstrateManager_SubstrateLocation {
                                ID = historyEntry.LocationIdentifier,
                                TimeIn = historyEntry.TimeIn,
                                TimeOut = historyEntry.TimeOut
                            }).ToArray(),
                        SubstType = (byte)(state.Type ?? 0),
                        SubstTypeSpecified = state.Type.HasValue,
                        SubstUsage = (byte)(state.Usage ?? 0),
                        SubstUsageSpecified = state.Usage.HasValue,
                        SubstLocID = state.LocationIdentifier,
                        SubstPosInBatch = state.PositionInBatch,
                        SubstProcState = (byte)state.ProcessingState,
                        SubstState = (byte)state.TransportState,
                        AcquiredID = state.AcquiredIdentifier
                    };
                    confirmedSubstrates.Add(transportSubstrate);
                }
            }

            reply.SubstrateList = confirmedSubstrates.ToArray();
            await SendReplyAsync(reply);
        }

        /// <exception cref="Exception">
        /// A delegate callback throws an exception.
        /// </exception>
        private async Task<(SynchronizationAcknowledge, IEnumerable<SubstrateManager_Substrate>)>
            SyncSubstratesWithToolAsync(IReadOnlyDictionary<string, SubstrateData> substrates) {
            // With no bulk handler this reports Ok with a null list, which the caller takes as the
            // signal to use the per-substrate path.
            if (synchronizeSubstratesRegistration == null) {
                return (SynchronizationAcknowledge.Ok, null);
            }

            // Copies the stored records into the handler's request type, one entry per identifier,
            // including every history entry with its in and out times.
            SynchronizeSubstratesRequest request = new SynchronizeSubstratesRequest(substrates.ToDictionary(
                x => x.Key,
                x => new SynchronizeSubstrateData {
                    BatchLocationIdentifier = x.Value.BatchLocationIdentifier,
                    AcquiredIdentifier = x.Value.AcquiredIdentifier,
                    Destination = x.Value.Destination,
                    History = x.Value.History.Select(h =>
                        new SubstrateHistoryEntry(h.LocationIdentifier, h.TimeIn) {
                            TimeOut = h.TimeOut
                        }).ToList(),
                    IdReadingState = x.Value.IdReadingState,
                    LocationIdentifier = x.Value.LocationIdentifier,
                    LotId = x.Value.LotId,
                    MaterialStatus = x.Value.MaterialStatus,
                    PositionInBatch = x.Value.PositionInBatch,
                    Source = x.Value.Source,
                    TransportState = x.Value.TransportState,
                    Type = x.Value.Type,
                    Usage = x.Value.Usage
                }));
            // Handlers receive CancellationToken.None, as does every handler call in this class,
            // so nothing here can cancel them.
            var response =
                await synchronizeSubstratesRegistration.Invoke(
                    request,
                    CancellationToken.None);

            // A non-Ok acknowledge is passed up with a null list, whatever the handler put in
            // Substrates.
            if (response.Acknowledge != SynchronizationAcknowledge.Ok) {
                return (response.Acknowledge, null);
            }

            var confirmedSubstrates = new List<SubstrateManager_Substrate>();
            // Every substrate in the handler's answer is converted, whether or not it was in the
            // request, and its key becomes the reported ID. A null History is sent as a null
            // SubstHistory.
            foreach (var substrate in response.Substrates) {
                confirmedSubstrates.Add(new SubstrateManager_Substrate {
                    ID = substrate.Key,
                    BatchLocID = substrate.Value.BatchLocationIdentifier,
                    LotID = substrate.Value.LotId,
                    MaterialStatus = (byte)(substrate.Value.MaterialStatus ?? 0),
                    MaterialStatusSpecified = substrate.Value.MaterialStatus.HasValue,
                    SubstDestination = substrate.Value.Destination,
                    SubstIDStatus = (byte)(sbyte)(substrate.Value.IdReadingState ?? 0),
                    SubstIDStatusSpecified = substrate.Value.IdReadingState.HasValue,
                    SubstHistory = substrate.Value.History?.Select(historyEntry =>
                        new SubstrateManager_SubstrateLocation {
                            ID = historyEntry.LocationIdentifier,
                            TimeIn = historyEntry.TimeIn,
                            TimeOut = historyEntry.TimeOut
                        }).ToArray(),
                    SubstType = substrate.Value.Type ?? 0,
                    SubstTypeSpecified = substrate.Value.Type.HasValue,
                    SubstUsage = substrate.Value.Usage ?? 0,
                    SubstUsageSpecified = substrate.Value.Usage.HasValue,
                    SubstLocID = substrate.Value.LocationIdentifier,
                    SubstPosInBatch = substrate.Value.PositionInBatch,
                    SubstProcState = (byte)substrate.Value.ProcessingState,
                    SubstState = (byte)substrate.Value.TransportState,
                    AcquiredID = substrate.Value.AcquiredIdentifier
                });
            }

            return (SynchronizationAcknowledge.Ok, confirmedSubstrates);
        }

        /// <summary>
        /// Returns false to leave the substrate out of the reply. On acknowledgement, every field
        /// of the passed record, including ProcessingState, is overwritten with the handler's
        /// values, so a field the handler leaves null replaces the stored value.
        /// </summary>
        private async Task<bool> SyncSubstrateWithToolAsync(
            string substrateIdentifier,
            SubstrateData state) {
            if (synchronizeSubstrateRegistration == null) {
                return true;
            }

            var response = await synchronizeSubstrateRegistration(
                new SynchronizeSubstrateRequest(substrateIdentifier, state),
                CancellationToken.None);

            if (!response.Acknowledge) {
                return false;
            }

            state.BatchLocationIdentifier = response.BatchLocationIdentifier;
            state.AcquiredIdentifier = response.AcquiredIdentifier;
            state.Destination = response.Destination;
            state.History = response.History.Select(x =>
                new SubstrateData.HistoryEntry {
                    LocationIdentifier = x.LocationIdentifier,
                    TimeIn = x.TimeIn,
                    TimeOut = x.TimeOut
                }).ToList();
            state.IdReadingState = response.IdReadingState;
            state.LocationIdentifier = response.LocationIdentifier;
            state.LotId = response.LotId;
            state.MaterialStatus = response.MaterialStatus;
            state.PositionInBatch = response.PositionInBatch;
            state.ProcessingState = response.ProcessingState;
            state.Source = response.Source;
            state.TransportState = response.TransportState;
            state.Type = response.Type;
            state.Usage = response.Usage;

            return true;
        }


        /// <summary>
        /// AckCode is always Ok here, whatever the handler returns. The reply is serialized with
        /// Reply as the root name and sent through SendAsync.
        /// </summary>
        private async Task ProcessGetBatchLocationInfoFromHostAsync(
            SubstrateManager_GetBatchLocationInfo_SmToTool_Request request) {
            var reply = new SubstrateManager_GetBatchLocationInfo_SmToTool_Reply {
                DATAID = request.DATAID,
                AckCode = (byte)SynchronizationAcknowledge.Ok,
                BatchLocationList = await SynchronizeBatchLocationsAsync()
            };
            string xmlResponse =
                GetXmlSerializer<SubstrateManager_GetBatchLocationInfo_SmToTool_Reply>("Reply")
                    .Serialize(reply);
            await SendAsync(xmlResponse);
        }

        /// <summary>
        /// Builds the batch-location list from storage, lets the handler replace it, records the
        /// outcome in storage and returns only the names.
        /// </summary>
        private async Task<SubstrateManager_GetBatchLocationInfo_SmToTool_ReplyBatchLocation[]>
            SynchronizeBatchLocationsAsync() {
            var allLocations = PersistentStorage.Load<List<string>>(LocationsStorageKey);
            // Select is deferred, so each record is loaded only when the Where below enumerates
            // it, once per listed name.
            var knownLocations = allLocations.Select(
                location => new {
                    ID = location,
                    Data = PersistentStorage.Load<LocationData>(location)
                });

            var batchLocations = knownLocations
                .Where(knownLocation => knownLocation.Data.Type == SubstrateLocationType.BatchLocation)
                .Select(knownLocation => new BatchLocation(
                    knownLocation.ID,
                    knownLocation.Data)).ToList();
            if (synchronizeBatchLocationRegistration != null) {
                var response = await synchronizeBatchLocationRegistration(
                    new SynchronizeBatchLocationsRequest(batchLocations),
                    CancellationToken.None);
                // The handler's list replaces the stored selection completely. It may include
                // identifiers that are not yet known, and the persistence step then adds them to
                // the name list.
                batchLocations = response.BatchLocations.ToList();
            }

            // The name list loaded above is passed in, extended in place and saved.
            UpdateBatchLocationsPersistence(batchLocations, allLocations);

            return batchLocations.Select(batchLocation =>
                new SubstrateManager_GetBatchLocationInfo_SmToTool_ReplyBatchLocation {
                    Name = batchLocation.Identifier
                }).ToArray();
        }

        /// <summary>
        /// Same shape as ProcessGetBatchLocationInfoFromHostAsync: the AckCode is always Ok, and
        /// the serialized reply lists the names of the substrate locations.
        /// </summary>
        private async Task ProcessGetSubstrateLocationInfoFromHostAsync(
            SubstrateManager_GetSubstrateLocationInfo_SmToTool_Request request) {
            var reply = new SubstrateManager_GetSubstrateLocationInfo_SmToTool_Reply {
                DATAID = request.DATAID,
                AckCode = (byte)SynchronizationAcknowledge.Ok,
                SubstrateLocationList = await SynchronizeSubstrateLocationsAsync()
            };
            string xmlResponse
                = GetXmlSerializer<
                        SubstrateManager_GetSubstrateLocationInfo_SmToTool_Reply>("Reply")
                    .Serialize(reply);
            await SendAsync(xmlResponse);
        }

        /// <summary>
        /// Mirror of SynchronizeBatchLocationsAsync for records typed SubstrateLocation, with the
        /// same deferred loading, handler replacement and persistence step.
        /// </summary>
        private async Task<SubstrateManager_GetSubstrateLocationInfo_SmToTool_ReplySubstrateLocation[]>
            SynchronizeSubstrateLocationsAsync() {
            var allLocations = PersistentStorage.Load<List<string>>(LocationsStorageKey);
            var knownLocations = allLocations.Select(
                location => new {
                    ID = location,
                    Data = PersistentStorage.Load<LocationData>(location)
                });

            var substrateLocations = knownLocations
                .Where(knownLocation => knownLocation.Data.Type == SubstrateLocationType.SubstrateLocation)
                .Select(knownLocation => new SubstrateLocation(
                    knownLocation.ID,
                    knownLocation.Data)).ToList();
            if (synchronizeSubstrateLocationRegistration != null) {
                var response = await synchronizeSubstrateLocationRegistration(
                    new SynchronizeSubstrateLocationsRequest(substrateLocations),
                    CancellationToken.None);
                substrateLocations = response.SubstrateLocations.ToList();
            }

            UpdateSubstrateLocationsPersistence(substrateLocations, allLocations);

            return substrateLocations.Select(substrateLocation =>
                new SubstrateManager_GetSubstrateLocationInfo_SmToTool_ReplySubstrateLocation {
                    Name = substrateLocation.Identifier
                }).ToArray();
        }

        /// <summary>
        /// Writes back only each location's occupation state; other stored fields, Type included,
        /// stay as loaded. New identifiers are appended in place to the caller's list, and the list
        /// is saved once at the end even when nothing changed. For example, with stored list [L1]
        /// and a handler returning L1 and L2, the list becomes [L1, L2] and both records are saved.
        /// </summary>
        private void UpdateSubstrateLocationsPersistence(
            IEnumerable<SubstrateLocation> substrateLocations,
            List<string> allLocationNames) {
            foreach (var substrateLocation in substrateLocations) {
                if (!allLocationNames.Contains(substrateLocation.Identifier,
                    HostCommunicationClientExtensions.Gem300ObjectIdComparer)) {
                    allLocationNames.Add(substrateLocation.Identifier);
                }

                var locationData =
                    PersistentStorage.Load<LocationData>(substrateLocation.Identifier);
                locationData.SubstrateLocationState = substrateLocation.OccupationState;
                PersistentStorage.Save(substrateLocation.Identifier, locationData);
            }
            PersistentStorage.Save(LocationsStorageKey, allLocationNames);
        }

        /// <summary>
        /// Batch counterpart of UpdateSubstrateLocationsPersistence, writing BatchLocationState
        /// instead of the substrate occupation state.
        /// </summary>
        private void UpdateBatchLocationsPersistence(
            IEnumerable<BatchLocation> batchLocations,
            List<string> allLocationNames) {
            foreach (var batchLocation in batchLocations) {
                if (!allLocationNames.Contains(batchLocation.Identifier,
                    HostCommunicationClientExtensions.Gem300ObjectIdComparer)) {
                    allLocationNames.Add(batchLocation.Identifier);
                }

                var locationData =
                    PersistentStorage.Load<LocationData>(batchLocation.Identifier);
                locationData.BatchLocationState = batchLocation.OccupationState;
                PersistentStorage.Save(batchLocation.Identifier, locationData);
            }
            PersistentStorage.Save(LocationsStorageKey, allLocationNames);
        }

        /// <summary>
        /// Passes a host CreateSubstrate request to the tool handler, then refreshes each requested
        /// substrate from the host so its record is stored and listed. Without a handler nothing is
        /// refreshed and the host gets Success. A handler that returns null also yields Success,
        /// because the null-conditional cast gives null and the fallback applies.
        /// </summary>
        private async Task ProcessCreateSubstrateFromHostAsync(SubstrateManager_CreateSubstrate_Request request) {
            var response = default(CreateSubstratesResponse);
            if (createSubstratesRegistration != null) {
                response = await createSubstratesRegistration.Invoke(request.ToToolRequest(), CancellationToken.None);
                // The refresh runs whatever acknowledge the handler returned, with one host
                // request per substrate in the request's list.
                foreach (var substrate in request.SubstrateList) {
                    await UpdateSubstrateStateAsync(substrate.ID, CancellationToken.None);
                }
            }

            var reply = new SubstrateManager_CreateSubstrate_Reply {
                DATAID = request.DATAID,
                AckCode = (byte?)response?.Acknowledge ?? (byte)ServiceAcknowledge.Success
            };
            await SendReplyAsync(reply);
        }

        /// <summary>
        /// Passes the host's cancel request to the tool handler with an empty third argument,
        /// answers the host, then refreshes the substrate. Without a handler the reply carries
        /// ServiceDoesNotExist and no error list; with one, the handler's acknowledge and errors
        /// are copied into the reply.
        /// </summary>
        private async Task ProcessCancelSubstrateFromHostAsync(
            SubstrateManager_CancelSubstrate_SmToTool_Request request) {
            var response = default(CancelSubstrateResponse);
            if (cancelSubstrateRegistration != null) {
                var cancelRequest = new CancelSubstrateRequest(
                    request.Substrate.ID,
                    request.Substrate.LocationID,
                    string.Empty);
                response = await cancelSubstrateRegistration(cancelRequest, CancellationToken.None);
            }
            var errorsList = response?.ErrorList.Select(error => new ReplyErrorListError {
                Code = error.Code,
                Text = error.Text
            });
            var reply = new SubstrateManager_CancelSubstrate_SmToTool_Reply {
                DATAID = request.DATAID,
                AckCode = (byte?)response?.Acknowledge ?? (byte)ServiceAcknowledge.ServiceDoesNotExist,
                ErrorList = errorsList?.ToArray()
            };
            // The reply goes out before the refresh, so the host's answer does not wait on the
            // follow-up SubstratesInfo request; the refresh runs even when no handler is
            // registered.
            await SendReplyAsync(reply);
            await UpdateSubstrateStateAsync(request.Substrate.ID, CancellationToken.None);

        }

        /// <summary>
        /// Same flow as ProcessCancelSubstrateFromHostAsync, using the proceed request, reply and
        /// handler.
        /// </summary>
        private async Task ProcessProceedWithSubstrateFromHostAsync(
            SubstrateManager_ProceedWithSubstrate_SmToTool_Request request) {
            var response = default(ProceedWithSubstrateResponse);
            if (proceedWithSubstrateRegistration != null) {
                var proceedRequest = new ProceedWithSubstrateRequest(
                    request.Substrate.ID,
                    request.Substrate.LocationID,
                    string.Empty);
                response = await proceedWithSubstrateRegistration(proceedRequest, CancellationToken.None);
            }
            var errorsList = response?.ErrorList.Select(error => new ReplyErrorListError {
                Code = error.Code,
                Text = error.Text
            });
            var reply = new SubstrateManager_ProceedWithSubstrate_SmToTool_Reply {
                DATAID = request.DATAID,
                AckCode = (byte?)response?.Acknowledge ?? (byte)ServiceAcknowledge.ServiceDoesNotExist,
                ErrorList = errorsList?.ToArray()
            };
            // As with cancel, the host is answered first and the substrate is refreshed
            // afterwards, with or without a handler.
            await SendReplyAsync(reply);
            await UpdateSubstrateStateAsync(request.Substrate.ID, CancellationToken.None);

        }
        #endregion
    }
}
