namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Notifications;
    using PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests;

    /// <summary>Substrate tracking (E90) the tool reports to the host.</summary>
    public interface ISubstrateManager
    {
        Task<SubstrateIdReadSucceededResult> SubstrateIdReadSucceededAsync(SubstrateIdReadSucceededArguments arguments, CancellationToken cancellationToken);
        Task<SubstrateIdReadFailedResult> SubstrateIdReadFailedAsync(SubstrateIdReadFailedArguments arguments, CancellationToken cancellationToken);
        Task<SubstrateTransportStateChangeResult> SubstrateTransportStateChangeAsync(SubstrateTransportStateChangeArguments arguments, CancellationToken cancellationToken);
        Task<SubstrateProcessingStateChangeResult> SubstrateProcessingStateChangeAsync(SubstrateProcessingStateChangeArguments arguments, CancellationToken cancellationToken);
        Task<RemoveSubstrateResponse> RemoveSubstrateAsync(RemoveSubstrateRequest arguments, CancellationToken cancellationToken);
        void RegisterSynchronizeSubstrates(Func<SynchronizeSubstratesRequest, CancellationToken, Task<SynchronizeSubstratesResponse>> handler);
        void RegisterSynchronizeSubstrateLocation(Func<SynchronizeSubstrateLocationsRequest, CancellationToken, Task<SynchronizeSubstrateLocationsResponse>> handler);
        void RegisterSynchronizeBatchLocation(Func<SynchronizeBatchLocationsRequest, CancellationToken, Task<SynchronizeBatchLocationsResponse>> handler);
        void RegisterSynchronizeSubstrate(Func<SynchronizeSubstrateRequest, CancellationToken, Task<SynchronizeSubstrateResponse>> handler);
        void RegisterCreateSubstrates(Func<CreateSubstratesRequest, CancellationToken, Task<CreateSubstratesResponse>> handler);
    }

    /// <summary>Substrate services the host asks the tool for.</summary>
    public interface ISubstrateServices
    {
        void RegisterProceedWithSubstrate(Func<ProceedWithSubstrateRequest, CancellationToken, Task<ProceedWithSubstrateResponse>> handler);
        void RegisterCancelSubstrate(Func<CancelSubstrateRequest, CancellationToken, Task<CancelSubstrateResponse>> handler);
    }

    /// <summary>E90 substrate processing states (SubstProcState values).</summary>
    public enum SubstrateProcessingState
    {
        NeedsProcessing = 0,
        InProcess = 1,
        Processed = 2,
        Aborted = 3,
        Stopped = 4,
        Rejected = 5,
        Lost = 6,
        Skipped = 7,
    }

    /// <summary>The final processing states; each has the value of its SubstrateProcessingState.</summary>
    public enum SubstrateProcessingCompleteState
    {
        ProcessingCompleted = SubstrateProcessingState.Processed,
        Aborted = SubstrateProcessingState.Aborted,
        Stopped = SubstrateProcessingState.Stopped,
        Rejected = SubstrateProcessingState.Rejected,
        Lost = SubstrateProcessingState.Lost,
        Skipped = SubstrateProcessingState.Skipped,
    }

    /// <summary>E90 substrate transport states (SubstState values).</summary>
    public enum SubstrateTransportState
    {
        AtSource = 0,
        AtWork = 1,
        AtDestination = 2,
    }

    /// <summary>E90 substrate ID status (SubstIDStatus values).</summary>
    public enum SubstrateIdReadingState
    {
        NotConfirmed = 0,
        WaitingForHost = 1,
        Match = 2,
        Failed = 3,
    }

    /// <summary>E90 substrate location state (SubstLocState values).</summary>
    public enum SubstrateLocationOccupationState
    {
        Unoccupied = 0,
        OccupiedCorrectly = 1,
    }

    /// <summary>E90 batch location state (BatchLocState values).</summary>
    public enum BatchLocationOccupationState
    {
        Unoccupied = 0,
        OccupiedCorrectly = 1,
    }

    public enum SubstrateLocationType
    {
        SubstrateLocation,
        BatchLocation,
    }

    /// <summary>
    /// The substrate transport transitions the tool reports. The To… names are the ones other
    /// callers use: into the equipment, between its locations, back into the carrier.
    /// </summary>
    public enum TransportStateTransitionType
    {
        AtSourceToAtWork,
        AtWorkToAtWork,
        AtWorkToAtDestination,
        AtWorkToAtSource,
        AtDestinationToAtSource,
        AtDestinationToAtWork,

        ToEquipment = AtSourceToAtWork,
        ToAnotherEquipment = AtWorkToAtWork,
        ToCarrier = AtWorkToAtDestination,
    }
}
