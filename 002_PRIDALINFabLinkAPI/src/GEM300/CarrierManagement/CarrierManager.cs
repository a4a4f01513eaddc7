/*
 * Declares the carrier-management contract. ICarrierManager offers calls that each take a request
 * or arguments object plus a CancellationToken and return a Task, and Register methods that accept
 * caller-supplied async delegates. ICarrierServices consists only of such Register methods. Every
 * enum here starts with a member at zero, and that is the value an unset field of the type holds.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications;
    using PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests;

    public interface ICarrierManager
    {
        void SetPrefix(string newPrefix);

        Task<GetCarrierInfoResponse> GetCarrierInfoAsync(
            GetCarrierInfoRequest request, CancellationToken cancellationToken);

        Task<GetLoadPortInfoResponse> GetLoadPortInfoAsync(
            GetLoadPortInfoRequest request, CancellationToken cancellationToken);

        Task<ProceedWithCarrierResponse> ProceedWithCarrierAsync(
            ProceedWithCarrierRequest request, CancellationToken cancellationToken);

        Task<BindResponse> BindAsync(BindRequest request, CancellationToken cancellationToken);

        Task<CancelBindResponse> CancelBindAsync(CancelBindRequest request, CancellationToken cancellationToken);

        Task<CarrierReCreateResponse> CarrierReCreateAsync(
            CarrierReCreateRequest request, CancellationToken cancellationToken);

        Task<CancelCarrierResponse> CancelCarrierAsync(
            CancelCarrierRequest request, CancellationToken cancellationToken);

        Task<CancelCarrierAtPortResponse> CancelCarrierAtPortAsync(
            CancelCarrierAtPortRequest request, CancellationToken cancellationToken);

        Task<CarrierOutResponse> CarrierOutAsync(CarrierOutRequest request, CancellationToken cancellationToken);

        Task<CarrierInResponse> CarrierInAsync(CarrierInRequest request, CancellationToken cancellationToken);

        Task<ChangeAccessResponse> ChangeAccessAsync(ChangeAccessRequest request, CancellationToken cancellationToken);

        Task<ChangeServiceStatusResponse> ChangeServiceStatusAsync(
            ChangeServiceStatusRequest request, CancellationToken cancellationToken);

        Task<CancelReservationAtPortResponse> CancelReservationAtPortAsync(
            CancelReservationAtPortRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// From here to ReadyToUnloadAsync, members take an Arguments object and return a Result,
        /// unlike the Request/Response pairs above. None of these Arguments or Result types appears
        /// in ICarrierServices.
        /// </summary>
        Task<CarrierIdReaderAvailableResult> CarrierIdReaderAvailabilityChangedAsync(
            CarrierIdReaderAvailableArguments arguments, CancellationToken cancellationToken);

        Task<CarrierIdReadResult> CarrierIdReadAsync(CarrierIdReadArguments arguments, CancellationToken cancellationToken);

        Task<SlotMapReadResult> SlotMapReadAsync(SlotMapReadArguments arguments, CancellationToken cancellationToken);

        Task<CarrierRemovedResult> CarrierRemovedAsync(CarrierRemovedArguments arguments, CancellationToken cancellationToken);

        Task<CarrierLocationChangeResult> CarrierLocationChangedAsync(
            CarrierLocationChangeArguments arguments, CancellationToken cancellationToken);

        Task<LoadPortSensorsChangedResult> LoadPortSensorsChangedAsync(
            LoadPortSensorsChangedArguments arguments, CancellationToken cancellationToken);

        Task<CarrierClampedResult> CarrierClampedAsync(CarrierClampedArguments arguments, CancellationToken cancellationToken);

        Task<CarrierDoorStatusResult> CarrierDoorStatusAsync(CarrierDoorStatusArguments arguments, CancellationToken cancellationToken);

        Task<CarrierReleaseResult> CarrierReleaseAsync(CarrierReleaseArguments arguments, CancellationToken cancellationToken);

        Task<MaterialAvailabilityChangedResult> MaterialAvailabilityChangedAsync(
            MaterialAvailabilityChangedArguments arguments, CancellationToken cancellationToken);

        Task<CarrierProcessingResult> CarrierProcessingAsync(CarrierProcessingArguments arguments, CancellationToken cancellationToken);

        Task<LoadPortTransferStateResult> LoadPortTransferStateAsync(
            LoadPortTransferStateArguments arguments, CancellationToken cancellationToken);

        /// <summary>
        /// ObsoleteAttribute with only a message makes each call site compile with a warning, not
        /// an error, so existing callers still build.
        /// </summary>
        [Obsolete("Please use LoadPortTransferStateAsync instead.")]
        Task<LoadPortReadyToUnloadResult> ReadyToUnloadAsync(
            LoadPortReadyToUnloadArguments arguments, CancellationToken cancellationToken);

        /// <summary>
        /// This and RegisterProceedWithCarrierSlotMap take the same delegate type, which also
        /// matches ProceedWithCarrierAsync. Passing a handler to the wrong one of the two still
        /// compiles.
        /// </summary>
        void RegisterProceedWithCarrierId(Func<ProceedWithCarrierRequest, CancellationToken, Task<ProceedWithCarrierResponse>> handler);

        void RegisterProceedWithCarrierSlotMap(
            Func<ProceedWithCarrierRequest, CancellationToken, Task<ProceedWithCarrierResponse>> handler);

        void RegisterAlarmNotification(Func<AlarmNotification, CancellationToken, Task> handler);

        void RegisterSynchronizeLoadPort(
            Func<SynchronizeLoadPortRequest, CancellationToken, Task<SynchronizeLoadPortResponse>> handler);

        void RegisterSynchronizeCarriers(
            Func<SynchronizeCarriersRequest, CancellationToken, Task<SynchronizeCarriersResponse>> handler);

        /// <summary>
        /// The obsolete form uses the singular SynchronizeCarrierRequest and
        /// SynchronizeCarrierResponse types. A handler written for it must have its parameter and
        /// return types adapted before RegisterSynchronizeCarriers accepts it.
        /// </summary>
        [Obsolete("Please use RegisterSynchronizeCarriers instead.")]
        void RegisterSynchronizeCarrier(
            Func<SynchronizeCarrierRequest, CancellationToken, Task<SynchronizeCarrierResponse>> handler);
    }

    /// <summary>
    /// Ten of its sixteen registrations use the same request and response types as the matching
    /// ICarrierManager Async method: Bind, CancelBind, CancelCarrier, CancelCarrierAtPort,
    /// CarrierIn, CarrierOut, CarrierReCreate, ChangeAccess, ChangeServiceStatus and
    /// CancelReservationAtPort. For these, a method group such as manager.BindAsync converts
    /// directly to the delegate that RegisterBind takes.
    /// </summary>
    public interface ICarrierServices
    {
        void RegisterChangeServiceStatus(
            Func<ChangeServiceStatusRequest, CancellationToken, Task<ChangeServiceStatusResponse>> handler);

        void RegisterCancelBind(Func<CancelBindRequest, CancellationToken, Task<CancelBindResponse>> handler);

        void RegisterCancelCarrierNotification(
            Func<CancelCarrierNotificationRequest, CancellationToken, Task<CancelCarrierNotificationResponse>> handler);

        void RegisterChangeAccess(Func<ChangeAccessRequest, CancellationToken, Task<ChangeAccessResponse>> handler);

        void RegisterCarrierOut(Func<CarrierOutRequest, CancellationToken, Task<CarrierOutResponse>> handler);

        void RegisterCarrierIn(Func<CarrierInRequest, CancellationToken, Task<CarrierInResponse>> handler);

        void RegisterCancelReservationAtPort(
            Func<CancelReservationAtPortRequest, CancellationToken, Task<CancelReservationAtPortResponse>> handler);

        void RegisterReserveAtPort(Func<ReserveAtPortRequest, CancellationToken, Task<ReserveAtPortResponse>> handler);

        void RegisterCarrierReCreate(Func<CarrierReCreateRequest, CancellationToken, Task<CarrierReCreateResponse>> handler);

        /// <summary>
        /// CarrierReleaseAsync on ICarrierManager takes CarrierReleaseArguments and returns
        /// CarrierReleaseResult, but this delegate uses CarrierReleaseRequest and
        /// CarrierReleaseResponse, so neither member's method group fits the other.
        /// </summary>
        void RegisterCarrierRelease(Func<CarrierReleaseRequest, CancellationToken, Task<CarrierReleaseResponse>> handler);

        void RegisterCancelCarrierAtPort(Func<CancelCarrierAtPortRequest, CancellationToken, Task<CancelCarrierAtPortResponse>> handler);

        void RegisterCarrierNotification(Func<CarrierNotificationRequest, CancellationToken, Task<CarrierNotificationResponse>> handler);

        void RegisterBind(Func<BindRequest, CancellationToken, Task<BindResponse>> handler);

        void RegisterCancelCarrier(Func<CancelCarrierRequest, CancellationToken, Task<CancelCarrierResponse>> handler);

        void RegisterCarrierTagWriteData(
            Func<CarrierTagWriteDataRequest, CancellationToken, Task<CarrierTagWriteDataResponse>> handler);

        void RegisterCarrierTagReadData(
            Func<CarrierTagReadDataRequest, CancellationToken, Task<CarrierTagReadDataResponse>> handler);
    }

    /// <summary>
    /// Values are Undefined 0, TransferBlocked 1, ReadyToLoad 2 and ReadyToUnload 3, then a jump to
    /// InService at 100, with TransferReady taking the next value, 101.
    /// </summary>
    public enum InServiceState
    {
        Undefined,

        TransferBlocked,

        ReadyToLoad,

        ReadyToUnload,

        /// <summary>
        /// ServiceState.InService is 1, not 100, so casting it by number to this enum gives
        /// TransferBlocked.
        /// </summary>
        InService = 100,

        TransferReady,
    }

    /// <summary>
    /// Manual is 0, so a field of this type that was never set reads as Manual. NotAssociated and
    /// NotReserved play the same part in the next two enums.
    /// </summary>
    public enum LoadPortAccessMode
    {
        Manual,

        Auto,
    }

    public enum LoadPortAssociationState
    {
        NotAssociated,

        Associated,
    }

    public enum LoadPortReservationState
    {
        NotReserved,

        Reserved,
    }

    /// <summary>
    /// TransferBlocked, ReadyToLoad and ReadyToUnload have the same numbers (1 to 3) as in
    /// InServiceState. Here 0 is OutOfService rather than Undefined, and 100 and 101 have no name.
    /// </summary>
    public enum LoadPortTransferState
    {
        OutOfService,

        TransferBlocked,

        ReadyToLoad,

        ReadyToUnload,
    }

    public enum ServiceState
    {
        OutOfService,

        InService,
    }

    /// <summary>
    /// Values run from Undefined 0 through CrossSlotted 5.
    /// </summary>
    public enum SlotState
    {
        Undefined,

        Empty,

        NotEmpty,

        /// <summary>
        /// CorrectlyOccupied is 3, and the alias Correctly shares that value. Both names compare
        /// equal and Enum.Parse accepts either spelling, but one switch cannot list both as case
        /// labels without a duplicate-label compile error.
        /// </summary>
        CorrectlyOccupied,

        DoubleSlotted,

        CrossSlotted,

        // Name in newer FabLink versions.
        Correctly = CorrectlyOccupied,
    }
}
