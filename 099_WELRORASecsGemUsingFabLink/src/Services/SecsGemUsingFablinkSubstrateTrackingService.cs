/*
 * Reports to the FabLink substrate manager how a substrate moves from one carrier slot through two
 * measurement locations and back, and answers host and FabLink callbacks about substrates and
 * locations. InitializeSecsGemUsingFablinkSubstrateTrackingService must run first: it keeps the
 * shared SecsGemImplUsingFabLink and registers five callback handlers. SubstrateIdReadAsync stores
 * the current slot and read id in fields that the three movement methods reuse. The expected order
 * is ID read, carrier to equipment, equipment to equipment, then equipment to carrier, with
 * RemoveSubstrateAsync later walking every slot. The per-slot host identifiers held by
 * SecsGemImplUsingFabLink decide whether a substrate is reported by its id or by carrier and slot.
 */
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests;
using PRIDALIN.FabLink.VFLCommunication;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    using PRIDALIN.FabLink.API.GEM300.Common;
    using System.Diagnostics;
    using System.Linq;
    using WELRORA.SecsGemUsingFabLink.Helper;
    using WELRORA.SecsGemUsingFabLink.Models;
    using WELRORA.UtilsManaged;

    public class SecsGemUsingFablinkSubstrateTrackingService :
        ISecsGemUsingFablinkSubstrateTrackingService
    {
        #region Private Fields
        /// <summary>
        /// Byte copy of the slot last passed to SubstrateIdReadAsync, which the movement factories
        /// take. The cast keeps only the low eight bits, so slot 257 would become 1.
        /// </summary>
        private byte _slot;
        /// <summary>
        /// Int form of the same slot. It is the key into HostSubstrateIdentifiersPerSlot for every
        /// movement method, and it is passed to ProcessingComplete in the carrier-and-slot case.
        /// </summary>
        private int _slotNumber;
        /// <summary>
        /// Id reported by the reader in SubstrateIdReadAsync. It is compared against the host id
        /// only through SubstrateIdReadSucceededArguments; elsewhere it appears only in log text.
        /// </summary>
        private string _substrateId = string.Empty;
        /// <summary>
        /// The batch location names are used only by GetBatchLocations when answering a batch
        /// synchronization with an empty request.
        /// </summary>
        private const string BatchFrontMeasurement = @"Processing/BatchFrontMeasurement";
        private const string BatchBackMeasurement = @"Processing/BatchBackMeasurement";
        /// <summary>
        /// The two substrate locations a substrate passes through: front measurement first, then
        /// back measurement, before returning to the carrier.
        /// </summary>
        private const string SubstrateFrontMeasurement = @"Processing/SubstrateFrontMeasurement";
        private const string SubstrateBackMeasurement = @"Processing/SubstrateBackMeasurement";
        /// <summary>
        /// Both FabLink entry points are null until initialization assigns them, so every public
        /// method depends on initialization having run.
        /// </summary>
        private ISubstrateManager _substrateManager;
        private ISubstrateServices _substrateServices;
        /// <summary>
        /// Shared equipment state supplying the slot count, host ids per slot, carrier ids,
        /// processing location and persistent storage.
        /// </summary>
        private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;
        #endregion Private Fields

        #region Public Methods
        /// <summary>
        /// hostInterfaceCommunication must not be null. The null-conditional calls would leave both
        /// fields null, and the Register calls below would then throw.
        /// </summary>
        public void InitializeSecsGemUsingFablinkSubstrateTrackingService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink)
        {
            _secsGemImplUsingFabLink = secsGemImplUsingFabLink;
            // entry point for basic fabLink substrate-specific services
            _substrateManager = hostInterfaceCommunication?.GetSubstrateManager();
            _substrateServices = hostInterfaceCommunication?.GetSubstrateServices();

            // Host-initiated cancel and proceed requests arrive through the services object, while
            // synchronization requests arrive through the manager. Each handler is active only
            // from its registration on.
            _substrateServices.RegisterCancelSubstrate(OnCancelSubstrateFromHostAsync);
            _substrateServices.RegisterProceedWithSubstrate(OnProceedWithSubstrateFromHostAsync);
            _substrateManager.RegisterSynchronizeSubstrates(OnSynchronizeSubstratesFromFabLinkAsync);
            _substrateManager.RegisterSynchronizeSubstrateLocation(OnSynchronizeSubstrateLocationsFromFabLink);
            _substrateManager.RegisterSynchronizeBatchLocation(OnSynchronizeBatchLocationsFromFabLink);
        }

        /// <summary>
        /// Accepts every cancel request with Ok and echoes back the substrate and location ids from
        /// the request. It stops, moves or changes nothing on the equipment.
        /// </summary>
        private async Task<CancelSubstrateResponse> OnCancelSubstrateFromHostAsync(CancelSubstrateRequest request, CancellationToken cancellationToken)
        {
            var performCancelSubstratesActionResponse = new CancelSubstrateResponse(ServiceAcknowledge.Ok, request.SubstrateIdentifier,
                            request.SubstrateLocationIdentifier);
            if (performCancelSubstratesActionResponse.Acknowledge != ServiceAcknowledge.Ok)
            {
                performCancelSubstratesActionResponse.ErrorList.Add(new ReplyError(123,
                    "Cancel substrate cannot be performed now."));
            }
            return await Task.FromResult(performCancelSubstratesActionResponse);
        }

        /// <summary>
        /// Same shape as the cancel handler: every proceed request is acknowledged Ok with the
        /// request's ids echoed back, and no equipment action follows.
        /// </summary>
        private async Task<ProceedWithSubstrateResponse> OnProceedWithSubstrateFromHostAsync(ProceedWithSubstrateRequest request, CancellationToken cancellationToken)
        {
            var proceedWithSubstrateResponse = new ProceedWithSubstrateResponse(ServiceAcknowledge.Ok, request.SubstrateIdentifier,
                            request.SubstrateLocationIdentifier);
            if (proceedWithSubstrateResponse.Acknowledge != ServiceAcknowledge.Ok)
            {
                proceedWithSubstrateResponse.ErrorList.Add(new ReplyError(123,
                    "Proceed with substrate cannot be performed now."));
            }

            return await Task.FromResult(proceedWithSubstrateResponse);
        }

        /// <summary>
        /// When FabLink sends any batch locations, they are returned unchanged as accepted. When
        /// the list is empty, the reply is the two batch measurement locations, each marked
        /// OccupiedCorrectly.
        /// </summary>
        private Task<SynchronizeBatchLocationsResponse> OnSynchronizeBatchLocationsFromFabLink(
            SynchronizeBatchLocationsRequest synchronizeBatchLocationsRequest, CancellationToken cancellationToken)
        {
            return synchronizeBatchLocationsRequest.BatchLocations.Any()
                ? Task.FromResult(new SynchronizeBatchLocationsResponse(true,
                    synchronizeBatchLocationsRequest.BatchLocations))
                : Task.FromResult(new SynchronizeBatchLocationsResponse(true, GetBatchLocations()));
        }

        /// <summary>
        /// Mirrors the batch handler. A non-empty request is echoed back, and an empty one is
        /// answered with the front and back substrate measurement locations, both
        /// OccupiedCorrectly.
        /// </summary>
        private Task<SynchronizeSubstrateLocationsResponse> OnSynchronizeSubstrateLocationsFromFabLink(
            SynchronizeSubstrateLocationsRequest synchronizeSubstrateLocationsRequest,
            CancellationToken cancellationToken)
        {
            return synchronizeSubstrateLocationsRequest.SubstrateLocations.Any()
                ? Task.FromResult(new SynchronizeSubstrateLocationsResponse(true,
                    synchronizeSubstrateLocationsRequest.SubstrateLocations))
                : Task.FromResult(new SynchronizeSubstrateLocationsResponse(true, GetSubstrateLocations()));
        }

        /// <summary>
        /// Builds the response directly from the request, so FabLink's own substrate list is
        /// accepted as sent.
        /// </summary>
        private Task<SynchronizeSubstratesResponse> OnSynchronizeSubstratesFromFabLinkAsync(SynchronizeSubstratesRequest synchronizeSubstratesRequest, CancellationToken cancellationToken)
        {
            return Task.FromResult(SynchronizeSubstratesResponse.FromRequest(synchronizeSubstratesRequest));
        }
        /// <summary>
        /// Sends one RemoveSubstrateRequest for each slot from 1 to MagazineSlotCount that has a
        /// host id, naming the unload port carrier. It stops at the first rejection and returns
        /// false, leaving the carrier id and the dictionary untouched. For example, with 25 slots
        /// and ids in slots 1 and 3, two requests go out; if slot 3 is rejected, both entries stay
        /// in the dictionary. Local state is cleared only after every request succeeds.
        /// </summary>
        public async Task<bool> RemoveSubstrateAsync(CancellationToken cancellationToken)
        {
            for (int slot = 1; slot <= _secsGemImplUsingFabLink.MagazineSlotCount; slot++)
            {
                // A missing key leaves substrateIdentifier null, so empty slots and slots the host
                // never named are both skipped by the check below.
                _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot.TryGetValue(slot, out string substrateIdentifier);
                if (!string.IsNullOrEmpty(substrateIdentifier))
                {
                    var removeSubstrateRequest = new RemoveSubstrateRequest(substrateIdentifier, _secsGemImplUsingFabLink.UnloadPortCarrierIdentifier, (byte)slot);
                    var removeSubstrateResponse = await _substrateManager.RemoveSubstrateAsync(removeSubstrateRequest, cancellationToken).ConfigureAwait(false);
                    if (!removeSubstrateResponse.Acknowledge)
                    {
                        string errors = string.Join(",", removeSubstrateResponse.ErrorList.Select(error => error.Text));
                        Utils.ReportProgress("An error occured while calling RemoveSubstrateAsync!");
                        Trace.WriteLine(Utils.Timestamp + " Errors : " + errors);
                        return removeSubstrateResponse.Acknowledge;
                    }
                }
            }
            // The state is reset only after the loop. The cleared dictionary is then saved under
            // the same key, so the stored copy matches the empty in-memory one.
            _secsGemImplUsingFabLink.UnloadPortCarrierIdentifier = null;
            _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot.Clear();
            _secsGemImplUsingFabLink.PersistentStorage.Save("HostSubstrateIdentifiersPerSlot", _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot);
            return true;
        }

        /// <summary>
        /// Stores the slot and read id in fields before any check, so later movement calls target
        /// this slot even when this method returns false. It returns true only when FabLink
        /// acknowledges and reports a Match.
        /// </summary>
        public async Task<bool> SubstrateIdReadAsync(string substrateId, int slotNumber, CancellationToken cancellationToken)
        {
            _slot = (byte)slotNumber;
            _slotNumber = slotNumber;
            _substrateId = substrateId;
            _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot.TryGetValue(slotNumber, out string substrateIdentifier);
            // With no host id for the slot, there is nothing to compare against. The read is
            // therefore reported as failed, identified by carrier, slot and processing location.
            if (string.IsNullOrEmpty(substrateIdentifier))
            {
                var substrateIdReadFailedArguments =
                    SubstrateIdReadFailedArguments.FromCarrierSlot(_secsGemImplUsingFabLink.CarrierIdentifier, _slotNumber, _secsGemImplUsingFabLink.CarrierProcessingLocation);
                var substrateReadFailedResult = await _substrateManager.SubstrateIdReadFailedAsync(substrateIdReadFailedArguments, cancellationToken).ConfigureAwait(false);
                if (!substrateReadFailedResult.Acknowledge)
                {
                    var errors = string.Join(",", substrateReadFailedResult.ErrorList.Select(error => error.Text));
                    Utils.ReportProgress("An error occured while calling SubstrateIdReadFailedAsync!");
                    Trace.WriteLine(Utils.Timestamp + " Errors : " + errors);
                }
                else
                {
                    Utils.ReportProgress("SubstrateId : " + _substrateId + " read failed...");
                }
                // Returns false after a failed-read report, whether or not FabLink acknowledged
                // that report.
                return false;
            }

            // Pairs the host's expected id with the id actually read, so FabLink decides whether
            // they match.
            var substrateIdReadSucceededArguments = new SubstrateIdReadSucceededArguments(substrateIdentifier,
                _substrateId, _secsGemImplUsingFabLink.CarrierProcessingLocation);

            var substrateIdReadSucceededResponse = await _substrateManager
               .SubstrateIdReadSucceededAsync(substrateIdReadSucceededArguments, cancellationToken).ConfigureAwait(false);
            if (substrateIdReadSucceededResponse.Acknowledge)
            {
                Utils.ReportProgress("SubstrateId read succeeded...");
                // A missing reading state counts as Failed, so it takes the mismatch branch below
                // and the method returns false.
                var state = substrateIdReadSucceededResponse.IdReadingState ?? SubstrateIdReadingState.Failed;
                if (state == SubstrateIdReadingState.Match)
                {
                    Utils.ReportProgress(string.Format("Substrate id : {0} reading state is {1}...", _substrateId, state));
                }
                else
                {
                    Utils.ReportProgress("Substrate id : " + _substrateId + " does not match with the slot map's substrate id : " + substrateIdentifier + "...");
                    // Acknowledged but not a Match returns false here. An unacknowledged call
                    // falls through and also returns false through the acknowledge flag.
                    return false;
                }
            }
            else
            {
                var errors = string.Join(",", substrateIdReadSucceededResponse.ErrorList.Select(error => error.Text));
                Utils.ReportProgress("An error occured while calling SubstrateIdReadSucceededAsync!");
                Trace.WriteLine(Utils.Timestamp + " Errors : " + errors);

            }
            return substrateIdReadSucceededResponse.Acknowledge;
        }

        /// <summary>
        /// Reports a ToEquipment transport into the front measurement location, then marks the
        /// substrate InProcess. The result is the processing-state acknowledge when the transport
        /// was acknowledged; otherwise it is the transport's false.
        /// </summary>
        public async Task<bool> SubstrateMovesFromCarrierToEquipmentAsync(CancellationToken cancellationToken)
        {
            // Looks up the slot set by the last SubstrateIdReadAsync. With a host id, the movement
            // is keyed by that id; without one, the other overload takes the carrier id and slot,
            // given twice.
            var substrateIdentifierFromHost = _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot.TryGetValue(_slotNumber,
                        out string substrateIdentifier);
            var substrateMovement = substrateIdentifierFromHost
                ? SubstrateMovement.FromCarrierToEquipment(substrateIdentifier, _secsGemImplUsingFabLink.CarrierIdentifier, _slot,
                    SubstrateFrontMeasurement)
                : SubstrateMovement.FromCarrierToEquipment(_secsGemImplUsingFabLink.CarrierIdentifier, _slot, _secsGemImplUsingFabLink.CarrierIdentifier,
                    _slot, SubstrateFrontMeasurement);
            var substrateTransportStateChangeResult = await _substrateManager.SubstrateTransportStateChangeAsync(
                    new SubstrateTransportStateChangeArguments(TransportStateTransitionType.ToEquipment,
                        new[] { substrateMovement }), cancellationToken)
                .ConfigureAwait(false);
            if (substrateTransportStateChangeResult.Acknowledge)
            {
                // The processing state is changed only after FabLink has accepted the transport
                // change. A rejected transport skips InProcess entirely.
                var substrateProcessingStateChangeArguments = substrateIdentifierFromHost
                    ? SubstrateProcessingStateChangeArguments.InProcess(substrateIdentifier)
                    : SubstrateProcessingStateChangeArguments.InProcess(_secsGemImplUsingFabLink.CarrierIdentifier, _slot);
                var substrateProcessingStateChangeResult = await _substrateManager.SubstrateProcessingStateChangeAsync(
                        substrateProcessingStateChangeArguments,
                        cancellationToken)
                    .ConfigureAwait(false);
                if (substrateProcessingStateChangeResult.Acknowledge)
                {
                    // The trace text has no separator after the timestamp.
                    Trace.WriteLine(Utils.Timestamp + $"Substrate slotNumber : {_slotNumber} and substrate id : {_substrateId} is processed at {SubstrateFrontMeasurement}");
                }
                else
                {
                    var errors = string.Join(",", substrateProcessingStateChangeResult.ErrorList.Select(error => error.Text));
                    Utils.ReportProgress("An error occured while calling SubstrateProcessingStateChangeAsync!");
                    Trace.WriteLine(Utils.Timestamp + " Errors : " + errors);
                }

                return substrateProcessingStateChangeResult.Acknowledge;
            }
            else
            {
                var errors = string.Join(",", substrateTransportStateChangeResult.ErrorList.Select(error => error.Text));
                Utils.ReportProgress("An error occured while calling SubstrateMovesFromCarrierToEquipmentAsync!");
                Trace.WriteLine(Utils.Timestamp + " Errors : " + errors);
            }

            return substrateTransportStateChangeResult.Acknowledge;
        }

        /// <summary>
        /// Reports a ToAnotherEquipment move from front to back measurement, keyed by host id when
        /// one exists, otherwise by carrier and slot. Unlike the other two movements, it sends no
        /// processing-state change.
        /// </summary>
        public async Task<bool> SubstrateMovesFromEquipmentToEquipmentAsync(CancellationToken cancellationToken)
        {
            //Here we need a SubstrateMovement
            var substrateMovement = _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot.TryGetValue(_slotNumber, out string substrateIdentifier)
                ? SubstrateMovement.FromEquipmentToEquipment(substrateIdentifier, SubstrateFrontMeasurement, SubstrateBackMeasurement)
                : SubstrateMovement.FromEquipmentToEquipment(_secsGemImplUsingFabLink.CarrierIdentifier, _slot, SubstrateFrontMeasurement, SubstrateBackMeasurement);
            var substrateTransportStateChangeResult = await _substrateManager.SubstrateTransportStateChangeAsync(
                     new SubstrateTransportStateChangeArguments(TransportStateTransitionType.ToAnotherEquipment,
                         new[] { substrateMovement }), cancellationToken)
                 .ConfigureAwait(false);
            if (substrateTransportStateChangeResult.Acknowledge)
            {
                Trace.WriteLine(Utils.Timestamp + $"Substrate slotNumber : {_slotNumber} and substrate id : {_substrateId} is processed at {SubstrateBackMeasurement}");
                return true;
            }
            else
            {
                var errors = string.Join(",", substrateTransportStateChangeResult.ErrorList.Select(error => error.Text));
                Utils.ReportProgress("An error occured while calling SubstrateMovesFromEquipmentToEquipment!");
                Trace.WriteLine(Utils.Timestamp + " Errors : " + errors);
            }

            return substrateTransportStateChangeResult.Acknowledge;
        }

        /// <summary>
        /// Reports a ToCarrier move from back measurement into the same carrier and slot. After an
        /// acknowledged transport, it marks processing as ProcessingCompleted. Its result follows
        /// the same rule as the carrier-to-equipment method.
        /// </summary>
        public async Task<bool> SubstrateMovesFromEquipmentToCarrierAsync(CancellationToken cancellationToken)
        {
            var substrateIdentifierFromHost = _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot.TryGetValue(_slotNumber,
                        out string substrateIdentifier);
            var substrateMovement = substrateIdentifierFromHost
                ? SubstrateMovement.FromEquipmentToCarrier(substrateIdentifier, SubstrateBackMeasurement, _secsGemImplUsingFabLink.CarrierIdentifier, _slot)
                : SubstrateMovement.FromEquipmentToCarrier(_secsGemImplUsingFabLink.CarrierIdentifier, _slot, SubstrateBackMeasurement, _secsGemImplUsingFabLink.CarrierIdentifier,
                    _slot);
            var substrateTransportStateChangeResult = await _substrateManager.SubstrateTransportStateChangeAsync(
                    new SubstrateTransportStateChangeArguments(TransportStateTransitionType.ToCarrier,
                        new[] { substrateMovement }), cancellationToken)
                .ConfigureAwait(false);
            if (substrateTransportStateChangeResult.Acknowledge)
            {
                // The carrier-and-slot fallback passes the int _slotNumber here, whereas the
                // movement above passes the byte _slot.
                var substrateProcessingStateChangeArguments = substrateIdentifierFromHost
                    ? SubstrateProcessingStateChangeArguments.ProcessingComplete(substrateIdentifier,
                        SubstrateProcessingCompleteState.ProcessingCompleted)
                    : SubstrateProcessingStateChangeArguments.ProcessingComplete(
                        _secsGemImplUsingFabLink.CarrierIdentifier, _slotNumber, SubstrateProcessingCompleteState.ProcessingCompleted);
                var substrateProcessingStateChangeResult = await _substrateManager.SubstrateProcessingStateChangeAsync(
                        substrateProcessingStateChangeArguments,
                        cancellationToken)
                    .ConfigureAwait(false);
                if (substrateProcessingStateChangeResult.Acknowledge)
                {
                    Utils.ReportProgress($"Substrate slotNumber : {_slotNumber} and substrate id : {_substrateId} has been processed and is moved back to carrier");
                }
                else
                {
                    var errors = string.Join(",", substrateProcessingStateChangeResult.ErrorList.Select(error => error.Text));
                    Utils.ReportProgress("An error occured while calling SubstrateProcessingStateChangeAsync!");
                    Trace.WriteLine(Utils.Timestamp + " Errors : " + errors);
                }

                return substrateProcessingStateChangeResult.Acknowledge;
            }
            else
            {
                var errors = string.Join(",", substrateTransportStateChangeResult.ErrorList.Select(error => error.Text));
                Utils.ReportProgress("An error occured while calling SubstrateMovesFromEquipmentToCarrierAsync!");
                Trace.WriteLine(Utils.Timestamp + " Errors : " + errors);
            }

            return substrateTransportStateChangeResult.Acknowledge;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Builds a new list on each call and marks both substrate measurement locations
        /// OccupiedCorrectly without consulting any equipment state.
        /// </summary>
        private List<SubstrateLocation> GetSubstrateLocations()
        {
            var substrateLocations = new List<SubstrateLocation>
            {
                new SubstrateLocation(SubstrateFrontMeasurement,
                    SubstrateLocationOccupationState.OccupiedCorrectly),
                new SubstrateLocation(SubstrateBackMeasurement,
                    SubstrateLocationOccupationState.OccupiedCorrectly)
            };

            return substrateLocations;
        }

        /// <summary>
        /// Builds a new list on each call with both batch measurement locations marked
        /// OccupiedCorrectly, independent of actual occupancy.
        /// </summary>
        private List<BatchLocation> GetBatchLocations()
        {
            var batchLocations = new List<BatchLocation>
            {
                new BatchLocation(BatchFrontMeasurement,
                    BatchLocationOccupationState.OccupiedCorrectly),
                new BatchLocation(BatchBackMeasurement,
                    BatchLocationOccupationState.OccupiedCorrectly)
            };

            return batchLocations;
        }
        #endregion Private Methods
    }
}
