/*
 * Connects the tool's E87 carrier handling to FabLink's carrier manager through XML request and
 * reply messages. Reports from the tool are built as CarrierManager_Request objects by small
 * helpers. SendAsync gives each one a fresh DATAID, and the typed reply is turned into a response
 * or result that carries the ack and the errors. Requests from the host are deserialized in
 * OnMessageFromHostInterface and dispatched by name through the hostRequests table, most of them
 * to ServeAsync, which calls the handler registered for that service. Many acknowledged changes,
 * in both directions, update load port and carrier records in the persistent storage, and the
 * host's synchronization requests read those records back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.Internal.Messages;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using PRIDALIN.FabLink.VFLCommunication.Messaging;

namespace PRIDALIN.FabLink.API.Internal
{
    /// <summary>
    /// Carrier management (E87) through FabLink's carrier manager. The tool reports what happens at
    /// its load ports (ID read, slot map, clamping, transfer states ...) as requests; the host's
    /// carrier services (Bind, ProceedWithCarrier ...) arrive as requests and are answered with
    /// what the registered handlers return, or as not implemented when none is registered. The
    /// states of load ports and carriers are kept in the persistent storage, for the host's
    /// synchronization requests.
    /// </summary>
    internal class CarrierManager : ManagerBase<ToolToCarrierManagerMessage, CarrierManagerToToolMessage>, ICarrierManager, ICarrierServices
    {
        /// <summary>
        /// Storage key of the list of known load port numbers. SaveLoadPort adds each port it saves
        /// to this list.
        /// </summary>
        private const string LoadPortsStorageKey = "LoadPorts";
        /// <summary>
        /// Storage key of the list of known carrier IDs. UpdateCarrier adds to it, RemoveCarrier
        /// removes from it, and the host's GetAllObjects request reads it.
        /// </summary>
        private const string CarriersStorageKey = "Carriers";

        /// <summary>
        /// Holds the sensor tuple of each port (transfer, load, clamp). The sensor reports read the
        /// current tuple and replace only the parts they report.
        /// </summary>
        private readonly ILoadPortSensors loadPortSensors;
        /// <summary>
        /// Keyed by the Name of a host request. A name that is not in this table gets an
        /// unsupported-service reply instead.
        /// </summary>
        private readonly Dictionary<string, Func<CarrierManager_Request, Task>> hostRequests;
        /// <summary>
        /// Put in front of the port number to form a carrier's Location when its ID is read. It is
        /// empty until SetPrefix is called.
        /// </summary>
        private string prefix = string.Empty;

        /// <summary>
        /// Each handler field is null until its Register method sets it, and a later call replaces
        /// the earlier handler. The host-request lambdas read these fields when a request arrives,
        /// not when the table is built, so handlers can be registered after construction.
        /// </summary>
        private Func<ProceedWithCarrierRequest, CancellationToken, Task<ProceedWithCarrierResponse>> proceedWithCarrierIdRegistration;
        private Func<ProceedWithCarrierRequest, CancellationToken, Task<ProceedWithCarrierResponse>> proceedWithCarrierSlotMapRegistration;
        private Func<AlarmNotification, CancellationToken, Task> alarmRegistration;
        private Func<SynchronizeLoadPortRequest, CancellationToken, Task<SynchronizeLoadPortResponse>> synchronizeLoadPortRegistration;
        private Func<SynchronizeCarriersRequest, CancellationToken, Task<SynchronizeCarriersResponse>> synchronizeCarriersRegistration;
        private Func<SynchronizeCarrierRequest, CancellationToken, Task<SynchronizeCarrierResponse>> synchronizeCarrierRegistration;
        private Func<ChangeServiceStatusRequest, CancellationToken, Task<ChangeServiceStatusResponse>> changeServiceStatusRegistration;
        private Func<CancelBindRequest, CancellationToken, Task<CancelBindResponse>> cancelBindRegistration;
        private Func<CancelCarrierNotificationRequest, CancellationToken, Task<CancelCarrierNotificationResponse>> cancelCarrierNotificationRegistration;
        private Func<ChangeAccessRequest, CancellationToken, Task<ChangeAccessResponse>> changeAccessRegistration;
        private Func<CarrierOutRequest, CancellationToken, Task<CarrierOutResponse>> carrierOutRegistration;
        private Func<CarrierInRequest, CancellationToken, Task<CarrierInResponse>> carrierInRegistration;
        private Func<CancelReservationAtPortRequest, CancellationToken, Task<CancelReservationAtPortResponse>> cancelReservationAtPortRegistration;
        private Func<ReserveAtPortRequest, CancellationToken, Task<ReserveAtPortResponse>> reserveAtPortRegistration;
        private Func<CarrierReCreateRequest, CancellationToken, Task<CarrierReCreateResponse>> carrierReCreateRegistration;
        private Func<CarrierReleaseRequest, CancellationToken, Task<CarrierReleaseResponse>> carrierReleaseRegistration;
        private Func<CancelCarrierAtPortRequest, CancellationToken, Task<CancelCarrierAtPortResponse>> cancelCarrierAtPortRegistration;
        private Func<CarrierNotificationRequest, CancellationToken, Task<CarrierNotificationResponse>> carrierNotificationRegistration;
        private Func<BindRequest, CancellationToken, Task<BindResponse>> bindRegistration;
        private Func<CancelCarrierRequest, CancellationToken, Task<CancelCarrierResponse>> cancelCarrierRegistration;
        private Func<CarrierTagWriteDataRequest, CancellationToken, Task<CarrierTagWriteDataResponse>> carrierTagWriteDataRegistration;
        private Func<CarrierTagReadDataRequest, CancellationToken, Task<CarrierTagReadDataResponse>> carrierTagReadDataRegistration;

        /// <summary>
        /// Builds the table of host requests. Each ServeAsync entry gives three things: a new reply
        /// object, a factory for the API request, and an optional action that updates storage once
        /// the handler acknowledges. A null action means nothing is stored for that service. The
        /// reply is created inside the lambda, so each request gets its own.
        /// </summary>
        public CarrierManager(IMessageProvider messageProvider, ILoadPortSensors loadPortSensors, ILoggingMessages loggingMessages, IPersistentStorage persistentStorage)
            : base(messageProvider, loggingMessages, persistentStorage)
        {
            this.loadPortSensors = loadPortSensors;
            // GetLoadPortInfo and GetAllObjects are the host's synchronization requests and are
            // answered from storage. CarrierTagReadData has its own method because its reply also
            // carries the tag data. CarrierRelease names the port when the host specified one and
            // the carrier otherwise. CancelBind turns a null carrier ID into an empty string.
            hostRequests = new Dictionary<string, Func<CarrierManager_Request, Task>>
            {
                ["ProceedWithCarrierID"] = r => ProceedWithCarrierFromHostAsync(r, proceedWithCarrierIdRegistration, new CarrierManager_ProceedWithCarrierID_CmToTool_Reply()),
                ["ProceedWithCarrierSlotMap"] = r => ProceedWithCarrierFromHostAsync(r, proceedWithCarrierSlotMapRegistration, new CarrierManager_ProceedWithCarrierSlotMap_CmToTool_Reply()),
                ["Alarm"] = AlarmFromHostAsync,
                ["GetLoadPortInfo"] = SynchronizeLoadPortFromHostAsync,
                ["GetAllObjects"] = SynchronizeCarriersFromHostAsync,
                ["ChangeServiceStatus"] = r => ServeAsync(r, changeServiceStatusRegistration, new CarrierManager_ChangeServiceStatus_Reply(),
                    () => new ChangeServiceStatusRequest(r.PortID, (ServiceState)r.State), () => UpdateServiceState(r.PortID, (ServiceState)r.State)),
                ["CancelBind"] = r => ServeAsync(r, cancelBindRegistration, new CarrierManager_CancelBind_CmToTool_Reply(),
                    () => new CancelBindRequest(r.CarrierID ?? string.Empty, r.PortID), () => UpdateLoadPort(r.PortID, p => { p.AssociationState = LoadPortAssociationState.NotAssociated; p.ReservationState = LoadPortReservationState.NotReserved; })),
                ["CancelCarrierNotification"] = r => ServeAsync(r, cancelCarrierNotificationRegistration, new CarrierManager_CancelCarrierNotification_CmToTool_Reply(),
                    () => new CancelCarrierNotificationRequest(r.CarrierID), () => RemoveCarrier(r.CarrierID)),
                ["ChangeAccess"] = r => ServeAsync(r, changeAccessRegistration, new CarrierManager_ChangeAccess_Reply(),
                    () => new ChangeAccessRequest(r.PortID, (LoadPortAccessMode)r.State), () => UpdateLoadPort(r.PortID, p => p.AccessMode = (LoadPortAccessMode)r.State)),
                ["CarrierOut"] = r => ServeAsync(r, carrierOutRegistration, new CarrierManager_CarrierOut_CmToTool_Reply(),
                    () => new CarrierOutRequest(r.CarrierID, r.PortID), null),
                ["CarrierIn"] = r => ServeAsync(r, carrierInRegistration, new CarrierManager_CarrierIn_CmToTool_Reply(),
                    () => new CarrierInRequest(r.CarrierID), null),
                ["CancelReservationAtPort"] = r => ServeAsync(r, cancelReservationAtPortRegistration, new CarrierManager_CancelReservationAtPort_CmToTool_Reply(),
                    () => new CancelReservationAtPortRequest(r.PortID), () => UpdateLoadPort(r.PortID, p => p.ReservationState = LoadPortReservationState.NotReserved)),
                ["ReserveAtPort"] = r => ServeAsync(r, reserveAtPortRegistration, new CarrierManager_ReserveAtPort_CmToTool_Reply(),
                    () => new ReserveAtPortRequest(r.PortID), () => UpdateLoadPort(r.PortID, p => p.ReservationState = LoadPortReservationState.Reserved)),
                ["CarrierReCreate"] = r => ServeAsync(r, carrierReCreateRegistration, new CarrierManager_CarrierReCreate_CmToTool_Reply(),
                    () => new CarrierReCreateRequest(r.CarrierID, r.PortID, ToAttributeChanges(r)), () => UpdateCarrier(r.CarrierID, c => ApplyAttributes(c, r))),
                ["CarrierRelease"] = r => ServeAsync(r, carrierReleaseRegistration, new CarrierManager_CarrierRelease_CmToTool_Reply(),
                    () => r.PortIDSpecified ? new CarrierReleaseRequest(r.PortID) : new CarrierReleaseRequest(r.CarrierID), null),
                ["CancelCarrierAtPort"] = r => ServeAsync(r, cancelCarrierAtPortRegistration, new CarrierManager_CancelCarrierAtPort_CmToTool_Reply(),
                    () => new CancelCarrierAtPortRequest(r.PortID), null),
                ["CarrierNotification"] = r => ServeAsync(r, carrierNotificationRegistration, new CarrierManager_CarrierNotification_CmToTool_Reply(),
                    () => new CarrierNotificationRequest(r.CarrierID, ToAttributeChanges(r)), () => UpdateCarrier(r.CarrierID, c => ApplyAttributes(c, r))),
                ["Bind"] = r => ServeAsync(r, bindRegistration, new CarrierManager_Bind_CmToTool_Reply(),
                    () => new BindRequest(r.CarrierID, r.PortID, ToAttributeChanges(r)), () =>
                    {
                        // For an acknowledged Bind from the host, the carrier takes the attributes
                        // that were sent plus the port number. The port then becomes associated
                        // and reserved and holds this carrier. BindAsync from the tool reaches the
                        // same port state, but it stores no attributes.
                        UpdateCarrier(r.CarrierID, c => { ApplyAttributes(c, r); c.PortNumber = r.PortID; });
                        UpdateLoadPort(r.PortID, p => { p.AssociationState = LoadPortAssociationState.Associated; p.ReservationState = LoadPortReservationState.Reserved; p.CurrentCarrier = r.CarrierID; });
                    }),
                ["CancelCarrier"] = r => ServeAsync(r, cancelCarrierRegistration, new CarrierManager_CancelCarrier_CmToTool_Reply(),
                    () => new CancelCarrierRequest(r.CarrierID) { LoadPortIdentifier = r.PortID }, null),
                ["CarrierTagWriteData"] = r => ServeAsync(r, carrierTagWriteDataRegistration, new CarrierManager_CarrierTagWriteData_CmToTool_Reply(),
                    () => new CarrierTagWriteDataRequest(r.CarrierID, r.Location, r.DataSection, r.Data) { DataSize = r.DataSizeSpecified ? r.DataSize : (ulong?)null }, null),
                ["CarrierTagReadData"] = CarrierTagReadDataFromHostAsync,
            };
        }

        #region ICarrierManager: reports and requests of the tool

        /// <summary>
        /// Only Locations stored by later ID reads use the new prefix. Carriers already stored keep
        /// their Location.
        /// </summary>
        public void SetPrefix(string newPrefix)
        {
            prefix = newPrefix ?? string.Empty;
        }

        /// <summary>
        /// Success needs both a succeeded reply and a carrier in it. If the reply fails but still
        /// carries a carrier, the fields are copied anyway. A null Location or Usage becomes an
        /// empty string, and the numeric states are cast straight to the API enums.
        /// </summary>
        public async Task<GetCarrierInfoResponse> GetCarrierInfoAsync(GetCarrierInfoRequest request, CancellationToken cancellationToken)
        {
            var reply = await SendAsync<CarrierManager_GetCarrierInfo_ToolToCm_Reply>(new CarrierManager_Request { Name = "GetCarrierInfo", CarrierID = request.CarrierIdentifier }, cancellationToken);
            var response = new GetCarrierInfoResponse(reply.IsSucceeded() && reply.Carrier != null);
            response.AddErrors(reply);
            var carrier = reply.Carrier;
            if (carrier != null)
            {
                response.LoadPortIdentifier = carrier.PortID;
                response.AccessingState = (CarrierAccessingState)carrier.AccessingStatus;
                response.SlotMapState = (CarrierSlotMapState)carrier.SlotMapStatus;
                response.CarrierIdState = (CarrierIdState)carrier.IDStatus;
                response.Capacity = carrier.Capacity;
                response.Location = carrier.Location ?? string.Empty;
                response.Usage = carrier.Usage ?? string.Empty;
                // The maps are appended to the response's own lists in reply order. A map missing
                // from the reply leaves that list untouched.
                carrier.SlotMap?.ForEach(s => response.SlotMap.Add((SlotState)s.State));
                carrier.ContentMap?.ForEach(c => response.ContentMap.Add(new CarrierContent { LotIdentifier = c.LotID, SubstrateIdentifier = c.SubstrateID }));
            }
            return response;
        }

        /// <summary>
        /// Built like GetCarrierInfoAsync: success needs a load port in the reply, and a null
        /// carrier ID becomes an empty string. This only reads; nothing is stored.
        /// </summary>
        public async Task<GetLoadPortInfoResponse> GetLoadPortInfoAsync(GetLoadPortInfoRequest request, CancellationToken cancellationToken)
        {
            var reply = await SendAsync<CarrierManager_GetLoadPortInfo_ToolToCm_Reply>(Port("GetLoadPortInfo", request.LoadPortIdentifier), cancellationToken);
            var response = new GetLoadPortInfoResponse(reply.IsSucceeded() && reply.LoadPort != null);
            response.AddErrors(reply);
            var port = reply.LoadPort;
            if (port != null)
            {
                response.TransferState = (LoadPortTransferState)port.TransferState;
                response.AccessMode = (LoadPortAccessMode)port.AccessMode;
                response.AssociationState = (LoadPortAssociationState)port.AssociationState;
                response.ReservationState = (LoadPortReservationState)port.ReservationState;
                response.Carrier = port.CarrierID ?? string.Empty;
                response.IsReaderAvailable = port.ReaderAvailable;
            }
            return response;
        }

        /// <summary>
        /// The reply's AckCode is passed through as a CarrierAcknowledge. Nothing is stored here,
        /// unlike the host-side ProceedWithCarrier requests, which apply their attributes on
        /// acknowledge.
        /// </summary>
        public Task<ProceedWithCarrierResponse> ProceedWithCarrierAsync(ProceedWithCarrierRequest request, CancellationToken cancellationToken) =>
            RequestWithAcknowledgeAsync<CarrierManager_ProceedWithCarrier_ToolToCm_Reply, ProceedWithCarrierResponse>(
                WithAttributes(Carrier("ProceedWithCarrier", request.CarrierIdentifier, request.LoadPortIdentifier), request.Attributes), a => new ProceedWithCarrierResponse(a), cancellationToken);

        /// <summary>
        /// Only Acknowledge updates storage: the carrier gets the port number, and the port becomes
        /// associated and reserved and points to the carrier. Any other ack code leaves storage as
        /// it was.
        /// </summary>
        public async Task<BindResponse> BindAsync(BindRequest request, CancellationToken cancellationToken)
        {
            var response = await RequestWithAcknowledgeAsync<CarrierManager_Bind_ToolToCm_Reply, BindResponse>(
                WithAttributes(Carrier("Bind", request.CarrierIdentifier, request.LoadPortIdentifier), request.AttributeChanges), a => new BindResponse(a), cancellationToken);
            if (response.Acknowledge == CarrierAcknowledge.Acknowledge)
            {
                UpdateCarrier(request.CarrierIdentifier, c => c.PortNumber = request.LoadPortIdentifier);
                UpdateLoadPort(request.LoadPortIdentifier, p => { p.AssociationState = LoadPortAssociationState.Associated; p.ReservationState = LoadPortReservationState.Reserved; p.CurrentCarrier = request.CarrierIdentifier; });
            }
            return response;
        }

        /// <summary>
        /// An acknowledged CancelBind frees the port (not associated, not reserved). It leaves
        /// CurrentCarrier and the carrier record in place.
        /// </summary>
        public async Task<CancelBindResponse> CancelBindAsync(CancelBindRequest request, CancellationToken cancellationToken)
        {
            var response = await RequestWithAcknowledgeAsync<CarrierManager_CancelBind_ToolToCm_Reply, CancelBindResponse>(
                Carrier("CancelBind", request.CarrierIdentifier, request.LoadPortIdentifier), a => new CancelBindResponse(a), cancellationToken);
            if (response.Acknowledge == CarrierAcknowledge.Acknowledge)
            {
                UpdateLoadPort(request.LoadPortIdentifier, p => { p.AssociationState = LoadPortAssociationState.NotAssociated; p.ReservationState = LoadPortReservationState.NotReserved; });
            }
            return response;
        }

        /// <summary>
        /// The attribute changes travel on the request through WithAttributes, but nothing is
        /// stored locally for a re-create sent by the tool.
        /// </summary>
        public Task<CarrierReCreateResponse> CarrierReCreateAsync(CarrierReCreateRequest request, CancellationToken cancellationToken) =>
            RequestWithAcknowledgeAsync<CarrierManager_CarrierReCreate_ToolToCm_Reply, CarrierReCreateResponse>(
                WithAttributes(Carrier("CarrierReCreate", request.CarrierIdentifier, request.LoadPortIdentifier), request.AttributeChanges), a => new CarrierReCreateResponse(a), cancellationToken);

        /// <summary>
        /// Passes only the ack and errors back. Storage is not changed.
        /// </summary>
        public Task<CancelCarrierResponse> CancelCarrierAsync(CancelCarrierRequest request, CancellationToken cancellationToken) =>
            RequestWithAcknowledgeAsync<CarrierManager_CancelCarrier_ToolToCm_Reply, CancelCarrierResponse>(
                Carrier("CancelCarrier", request.CarrierIdentifier, request.LoadPortIdentifier), a => new CancelCarrierResponse(a), cancellationToken);

        /// <summary>
        /// Sent as a port request, so the port is always marked as specified.
        /// </summary>
        public Task<CancelCarrierAtPortResponse> CancelCarrierAtPortAsync(CancelCarrierAtPortRequest request, CancellationToken cancellationToken) =>
            RequestWithAcknowledgeAsync<CarrierManager_CancelCarrierAtPort_ToolToCm_Reply, CancelCarrierAtPortResponse>(
                Port("CancelCarrierAtPort", request.LoadPortIdentifier), a => new CancelCarrierAtPortResponse(a), cancellationToken);

        /// <summary>
        /// Nothing is stored. The carrier record stays until it is removed or its port changes.
        /// </summary>
        public Task<CarrierOutResponse> CarrierOutAsync(CarrierOutRequest request, CancellationToken cancellationToken) =>
            RequestWithAcknowledgeAsync<CarrierManager_CarrierOut_ToolToCm_Reply, CarrierOutResponse>(
                Carrier("CarrierOut", request.CarrierIdentifier, request.LoadPortIdentifier), a => new CarrierOutResponse(a), cancellationToken);

        /// <summary>
        /// Sends only the carrier ID, with no port.
        /// </summary>
        public Task<CarrierInResponse> CarrierInAsync(CarrierInRequest request, CancellationToken cancellationToken) =>
            RequestWithAcknowledgeAsync<CarrierManager_CarrierIn_ToolToCm_Reply, CarrierInResponse>(
                new CarrierManager_Request { Name = "CarrierIn", CarrierID = request.CarrierIdentifier }, a => new CarrierInResponse(a), cancellationToken);

        /// <summary>
        /// The access mode is sent as its byte value in State. On acknowledge, the port's stored
        /// AccessMode follows it.
        /// </summary>
        public async Task<ChangeAccessResponse> ChangeAccessAsync(ChangeAccessRequest request, CancellationToken cancellationToken)
        {
            var response = await RequestWithAcknowledgeAsync<CarrierManager_ChangeAccess_Reply, ChangeAccessResponse>(
                WithState(Port("ChangeAccess", request.LoadPortIdentifier), (byte)request.AccessMode), a => new ChangeAccessResponse(a), cancellationToken);
            if (response.Acknowledge == CarrierAcknowledge.Acknowledge)
            {
                UpdateLoadPort(request.LoadPortIdentifier, p => p.AccessMode = request.AccessMode);
            }
            return response;
        }

        /// <summary>
        /// On acknowledge, the stored transfer state changes through UpdateServiceState. There is
        /// no separate field for the service state.
        /// </summary>
        public async Task<ChangeServiceStatusResponse> ChangeServiceStatusAsync(ChangeServiceStatusRequest request, CancellationToken cancellationToken)
        {
            var response = await RequestWithAcknowledgeAsync<CarrierManager_ChangeServiceStatus_Reply, ChangeServiceStatusResponse>(
                WithState(Port("ChangeServiceStatus", request.LoadPortIdentifier), (byte)request.ServiceState), a => new ChangeServiceStatusResponse(a), cancellationToken);
            if (response.Acknowledge == CarrierAcknowledge.Acknowledge)
            {
                UpdateServiceState(request.LoadPortIdentifier, request.ServiceState);
            }
            return response;
        }

        /// <summary>
        /// On acknowledge only the reservation is cleared; the association and the current carrier
        /// stay.
        /// </summary>
        public async Task<CancelReservationAtPortResponse> CancelReservationAtPortAsync(CancelReservationAtPortRequest request, CancellationToken cancellationToken)
        {
            var response = await RequestWithAcknowledgeAsync<CarrierManager_CancelReservationAtPort_ToolToCm_Reply, CancelReservationAtPortResponse>(
                Port("CancelReservationAtPort", request.LoadPortIdentifier), a => new CancelReservationAtPortResponse(a), cancellationToken);
            if (response.Acknowledge == CarrierAcknowledge.Acknowledge)
            {
                UpdateLoadPort(request.LoadPortIdentifier, p => p.ReservationState = LoadPortReservationState.NotReserved);
            }
            return response;
        }

        /// <summary>
        /// The availability flag is sent as the State byte that ToByte gives. ReaderAvailable is
        /// stored only when the reply succeeded.
        /// </summary>
        public async Task<CarrierIdReaderAvailableResult> CarrierIdReaderAvailabilityChangedAsync(CarrierIdReaderAvailableArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await SendAsync<CarrierManager_IDReaderAvailability_ToolToCm_Reply>(
                WithState(Port("IDReaderAvailability", arguments.LoadPortIdentifier), arguments.IdReaderAvailable.ToByte()), cancellationToken);
            var result = new CarrierIdReaderAvailableResult(reply.IsSucceeded());
            result.AddErrors(reply);
            if (result.Acknowledge)
            {
                UpdateLoadPort(arguments.LoadPortIdentifier, p => p.ReaderAvailable = arguments.IdReaderAvailable);
            }
            return result;
        }

        /// <summary>
        /// Reports the ID read at a load port (an empty ID: the read failed). FabLink answers with
        /// the carrier's ID status; WaitingForHost means the host is asked to verify it.
        /// </summary>
        public async Task<CarrierIdReadResult> CarrierIdReadAsync(CarrierIdReadArguments arguments, CancellationToken cancellationToken)
        {
            // Carrier() sends a null ID when the reported ID is empty, which is how a failed read
            // is reported.
            var request = Carrier("CarrierIDRead", arguments.CarrierIdentifier, arguments.LoadPortIdentifier);
            if (arguments.Capacity.HasValue)
            {
                // Math.Min caps the value at byte.MaxValue, 255, before the cast, so any larger
                // capacity is sent as 255.
                request.Capacity = (byte)Math.Min(arguments.Capacity.Value, byte.MaxValue);
                request.CapacitySpecified = true;
            }
            var reply = await SendAsync<CarrierManager_CarrierIDRead_ToolToCm_Reply>(request, cancellationToken);
            // The carrier ID from FabLink takes precedence over the reported one, so a failed read
            // can still end with an ID. Without a CarrierStatus in the reply, the ID state is
            // NoState.
            var carrierIdentifier = reply.CarrierStatus?.CarrierID ?? arguments.CarrierIdentifier;
            var idState = reply.CarrierStatus != null ? (CarrierIdState)reply.CarrierStatus.CarrierIDStatus : CarrierIdState.NoState;
            var result = new CarrierIdReadResult(reply.IsSucceeded(), carrierIdentifier, idState);
            result.AddErrors(reply);
            // Storage changes only on success with a non-empty ID. The carrier gets its ID status,
            // its port, and a Location of prefix plus port number; for example, prefix "LP" and
            // port 2 give "LP2". The port records the carrier as its current one.
            if (result.Acknowledge && !string.IsNullOrEmpty(carrierIdentifier))
            {
                UpdateCarrier(carrierIdentifier, c =>
                {
                    c.IdentifierStatus = idState;
                    c.PortNumber = arguments.LoadPortIdentifier;
                    c.Location = prefix + arguments.LoadPortIdentifier;
                    // If this read sent no capacity, the stored capacity is kept.
                    c.Capacity = request.CapacitySpecified ? request.Capacity : c.Capacity;
                });
                UpdateLoadPort(arguments.LoadPortIdentifier, p => p.CurrentCarrier = carrierIdentifier);
            }
            return result;
        }

        /// <summary>
        /// The slot map is sent in its XML form. The local record stores it as a list together with
        /// the status FabLink returned.
        /// </summary>
        public async Task<SlotMapReadResult> SlotMapReadAsync(SlotMapReadArguments arguments, CancellationToken cancellationToken)
        {
            var request = Carrier("SlotMapRead", arguments.CarrierIdentifier, arguments.LoadPortIdentifier);
            request.SlotMap = arguments.SlotMap.ToXml();
            var reply = await SendAsync<CarrierManager_SlotMapRead_ToolToCm_Reply>(request, cancellationToken);
            // A failed reply gives Failed with the errors and stores nothing.
            if (!reply.IsSucceeded())
            {
                var failed = SlotMapReadResult.Failed();
                failed.AddErrors(reply);
                return failed;
            }
            // An empty carrier ID from FabLink falls back to the reported one. If both are empty
            // the result still succeeds, but the map is not stored.
            var carrierIdentifier = string.IsNullOrEmpty(reply.CarrierID) ? arguments.CarrierIdentifier : reply.CarrierID;
            var result = SlotMapReadResult.Succeed(carrierIdentifier, (CarrierSlotMapState)reply.SlotMapStatus);
            result.AddErrors(reply);
            if (!string.IsNullOrEmpty(carrierIdentifier))
            {
                UpdateCarrier(carrierIdentifier, c => { c.SlotMap = arguments.SlotMap.ToList(); c.SlotMapStatus = result.SlotMapState; });
            }
            return result;
        }

        /// <summary>
        /// Only an acknowledged removal deletes the carrier record. That also frees the port still
        /// holding the carrier and drops its ID from the known list.
        /// </summary>
        public async Task<CarrierRemovedResult> CarrierRemovedAsync(CarrierRemovedArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await SendAsync<CarrierManager_CarrierRemoved_ToolToCm_Reply>(new CarrierManager_Request { Name = "CarrierRemoved", CarrierID = arguments.CarrierIdentifier }, cancellationToken);
            var result = new CarrierRemovedResult(reply.IsSucceeded());
            result.AddErrors(reply);
            if (result.Acknowledge)
            {
                RemoveCarrier(arguments.CarrierIdentifier);
            }
            return result;
        }

        /// <summary>
        /// The target location is sent as Location and stored on acknowledge. PortNumber is left as
        /// it was.
        /// </summary>
        public async Task<CarrierLocationChangeResult> CarrierLocationChangedAsync(CarrierLocationChangeArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await SendAsync<CarrierManager_CarrierLocationChange_ToolToCm_Reply>(
                new CarrierManager_Request { Name = "CarrierLocationChange", CarrierID = arguments.CarrierIdentifier, Location = arguments.TargetLocationIdentifier }, cancellationToken);
            var result = new CarrierLocationChangeResult(reply.IsSucceeded());
            result.AddErrors(reply);
            if (result.Acknowledge)
            {
                UpdateCarrier(arguments.CarrierIdentifier, c => c.Location = arguments.TargetLocationIdentifier);
            }
            return result;
        }

        /// <summary>
        /// The four values go out as event variables in string form. The local tuple is updated
        /// whatever the reply: Vehicle is stored as the transfer sensor and Placed as the load
        /// sensor, and the clamp sensor is kept. Present and AccessMode are not kept locally.
        /// </summary>
        public async Task<LoadPortSensorsChangedResult> LoadPortSensorsChangedAsync(LoadPortSensorsChangedArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await NotifyEventAsync("LoadPortSensorsChanged", arguments.PortIdentifier, null, cancellationToken,
                ("Present", arguments.Present), ("Placed", arguments.Placed), ("Vehicle", arguments.Vehicle), ("AccessMode", arguments.AccessMode));
            var result = new LoadPortSensorsChangedResult(reply.IsSucceeded());
            result.AddErrors(reply);
            var sensors = loadPortSensors.GetSensors(arguments.PortIdentifier);
            loadPortSensors.SetSensors(arguments.PortIdentifier, (arguments.Vehicle, arguments.Placed, sensors.ClampSensor));
            return result;
        }

        /// <summary>
        /// Only the clamp part of the port's tuple changes, and it changes even when FabLink did
        /// not succeed.
        /// </summary>
        public async Task<CarrierClampedResult> CarrierClampedAsync(CarrierClampedArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await NotifyEventAsync("CarrierClamped", arguments.LoadPortIdentifier, arguments.CarrierIdentifier, cancellationToken,
                ("Location", arguments.CarrierLocation), ("Clamped", arguments.Clamped));
            var result = new CarrierClampedResult(reply.IsSucceeded());
            result.AddErrors(reply);
            var sensors = loadPortSensors.GetSensors(arguments.LoadPortIdentifier);
            loadPortSensors.SetSensors(arguments.LoadPortIdentifier, (sensors.TransferSensor, sensors.LoadSensor, arguments.Clamped));
            return result;
        }

        /// <summary>
        /// Only forwarded as an event; nothing is stored.
        /// </summary>
        public async Task<CarrierDoorStatusResult> CarrierDoorStatusAsync(CarrierDoorStatusArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await NotifyEventAsync("CarrierDoorStatus", arguments.LoadPortIdentifier, arguments.CarrierIdentifier, cancellationToken,
                ("Location", arguments.CarrierLocation), ("Opened", arguments.Opened));
            var result = new CarrierDoorStatusResult(reply.IsSucceeded());
            result.AddErrors(reply);
            return result;
        }

        /// <summary>
        /// Nothing is stored. The carrier record stays until an acknowledged CarrierRemovedAsync or
        /// a host CancelCarrierNotification removes it.
        /// </summary>
        public async Task<CarrierReleaseResult> CarrierReleaseAsync(CarrierReleaseArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await SendAsync<CarrierManager_CarrierRelease_ToolToCm_Reply>(Carrier("CarrierRelease", arguments.CarrierIdentifier, arguments.LoadPortIdentifier), cancellationToken);
            var result = new CarrierReleaseResult(reply.IsSucceeded());
            result.AddErrors(reply);
            return result;
        }

        /// <summary>
        /// The event names only the port. No carrier ID is sent.
        /// </summary>
        public async Task<MaterialAvailabilityChangedResult> MaterialAvailabilityChangedAsync(MaterialAvailabilityChangedArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await NotifyEventAsync("MaterialAvailabilityChanged", arguments.LoadPortNumber, null, cancellationToken,
                ("MaterialAvailable", arguments.IsMaterialAvailable));
            var result = new MaterialAvailabilityChangedResult(reply.IsSucceeded());
            result.AddErrors(reply);
            return result;
        }

        /// <summary>Reports that processing of a carrier started or ended (its E87 accessing state).</summary>
        public async Task<CarrierProcessingResult> CarrierProcessingAsync(CarrierProcessingArguments arguments, CancellationToken cancellationToken)
        {
            // The accessing state goes out as a StateChange request holding its byte. On
            // acknowledge the same byte, cast back, is stored on the carrier.
            var state = (byte)arguments.NewCarrierAccessingState;
            var reply = await SendAsync<CarrierManager_StateChange_ToolToCm_Reply>(
                WithState(new CarrierManager_Request { Name = "StateChange", CarrierID = arguments.CarrierIdentifier }, state), cancellationToken);
            var result = new CarrierProcessingResult(reply.IsSucceeded());
            result.AddErrors(reply);
            if (result.Acknowledge)
            {
                UpdateCarrier(arguments.CarrierIdentifier, c => c.AccessingStatus = (CarrierAccessingState)state);
            }
            return result;
        }

        /// <summary>
        /// The transfer state is sent as its byte in a LoadingTransfer request and stored on the
        /// port once acknowledged.
        /// </summary>
        public async Task<LoadPortTransferStateResult> LoadPortTransferStateAsync(LoadPortTransferStateArguments arguments, CancellationToken cancellationToken)
        {
            var reply = await SendAsync<CarrierManager_LoadingTransfer_ToolToCm_Reply>(
                WithState(Port("LoadingTransfer", arguments.LoadPortIdentifier), (byte)arguments.TransferState), cancellationToken);
            var result = new LoadPortTransferStateResult(reply.IsSucceeded());
            result.AddErrors(reply);
            if (result.Acknowledge)
            {
                UpdateLoadPort(arguments.LoadPortIdentifier, p => p.TransferState = arguments.TransferState);
            }
            return result;
        }

        /// <summary>
        /// Reports ReadyToUnload through LoadPortTransferStateAsync, so the stored transfer state
        /// changes the same way. It then copies the ack and every error into the result type of
        /// this method.
        /// </summary>
        [Obsolete("Please use LoadPortTransferStateAsync instead.")]
        public async Task<LoadPortReadyToUnloadResult> ReadyToUnloadAsync(LoadPortReadyToUnloadArguments arguments, CancellationToken cancellationToken)
        {
            var transfer = await LoadPortTransferStateAsync(new LoadPortTransferStateArguments(arguments.LoadPortIdentifier, LoadPortTransferState.ReadyToUnload), cancellationToken);
            var result = new LoadPortReadyToUnloadResult(transfer.Acknowledge);
            transfer.ErrorList.ForEach(e => result.ErrorList.Add(e));
            return result;
        }

        /// <summary>
        /// Sets or replaces the handler for the host's ProceedWithCarrierID. With null, those
        /// requests are answered as not implemented.
        /// </summary>
        public void RegisterProceedWithCarrierId(Func<ProceedWithCarrierRequest, CancellationToken, Task<ProceedWithCarrierResponse>> handler) => proceedWithCarrierIdRegistration = handler;

        /// <summary>
        /// Same as above, for the host's ProceedWithCarrierSlotMap.
        /// </summary>
        public void RegisterProceedWithCarrierSlotMap(Func<ProceedWithCarrierRequest, CancellationToken, Task<ProceedWithCarrierResponse>> handler) => proceedWithCarrierSlotMapRegistration = handler;

        /// <summary>
        /// Without a handler, alarms from the host are dropped and get no reply.
        /// </summary>
        public void RegisterAlarmNotification(Func<AlarmNotification, CancellationToken, Task> handler) => alarmRegistration = handler;

        /// <summary>
        /// Without a handler, the host's GetLoadPortInfo is answered from storage alone, with
        /// AckCode 0.
        /// </summary>
        public void RegisterSynchronizeLoadPort(Func<SynchronizeLoadPortRequest, CancellationToken, Task<SynchronizeLoadPortResponse>> handler) => synchronizeLoadPortRegistration = handler;

        /// <summary>
        /// When this handler is set it takes precedence, and the per-carrier handler below is never
        /// called.
        /// </summary>
        public void RegisterSynchronizeCarriers(Func<SynchronizeCarriersRequest, CancellationToken, Task<SynchronizeCarriersResponse>> handler) => synchronizeCarriersRegistration = handler;

        /// <summary>
        /// Used only when no RegisterSynchronizeCarriers handler is set, and then it is called once
        /// for each stored carrier.
        /// </summary>
        [Obsolete("Please use RegisterSynchronizeCarriers instead.")]
        public void RegisterSynchronizeCarrier(Func<SynchronizeCarrierRequest, CancellationToken, Task<SynchronizeCarrierResponse>> handler) => synchronizeCarrierRegistration = handler;

        #endregion

        #region ICarrierServices: handlers of the host's requests

        /// <summary>
        /// Each method stores one handler for the host request of the same name. If none is
        /// registered, or null was passed, ServeAsync answers that request as not implemented.
        /// </summary>
        public void RegisterChangeServiceStatus(Func<ChangeServiceStatusRequest, CancellationToken, Task<ChangeServiceStatusResponse>> handler) => changeServiceStatusRegistration = handler;
        public void RegisterCancelBind(Func<CancelBindRequest, CancellationToken, Task<CancelBindResponse>> handler) => cancelBindRegistration = handler;
        public void RegisterCancelCarrierNotification(Func<CancelCarrierNotificationRequest, CancellationToken, Task<CancelCarrierNotificationResponse>> handler) => cancelCarrierNotificationRegistration = handler;
        public void RegisterChangeAccess(Func<ChangeAccessRequest, CancellationToken, Task<ChangeAccessResponse>> handler) => changeAccessRegistration = handler;
        public void RegisterCarrierOut(Func<CarrierOutRequest, CancellationToken, Task<CarrierOutResponse>> handler) => carrierOutRegistration = handler;
        public void RegisterCarrierIn(Func<CarrierInRequest, CancellationToken, Task<CarrierInResponse>> handler) => carrierInRegistration = handler;
        public void RegisterCancelReservationAtPort(Func<CancelReservationAtPortRequest, CancellationToken, Task<CancelReservationAtPortResponse>> handler) => cancelReservationAtPortRegistration = handler;
        public void RegisterReserveAtPort(Func<ReserveAtPortRequest, CancellationToken, Task<ReserveAtPortResponse>> handler) => reserveAtPortRegistration = handler;
        public void RegisterCarrierReCreate(Func<CarrierReCreateRequest, CancellationToken, Task<CarrierReCreateResponse>> handler) => carrierReCreateRegistration = handler;
        public void RegisterCarrierRelease(Func<CarrierReleaseRequest, CancellationToken, Task<CarrierReleaseResponse>> handler) => carrierReleaseRegistration = handler;
        public void RegisterCancelCarrierAtPort(Func<CancelCarrierAtPortRequest, CancellationToken, Task<CancelCarrierAtPortResponse>> handler) => cancelCarrierAtPortRegistration = handler;
        public void RegisterCarrierNotification(Func<CarrierNotificationRequest, CancellationToken, Task<CarrierNotificationResponse>> handler) => carrierNotificationRegistration = handler;
        public void RegisterBind(Func<BindRequest, CancellationToken, Task<BindResponse>> handler) => bindRegistration = handler;
        public void RegisterCancelCarrier(Func<CancelCarrierRequest, CancellationToken, Task<CancelCarrierResponse>> handler) => cancelCarrierRegistration = handler;
        public void RegisterCarrierTagWriteData(Func<CarrierTagWriteDataRequest, CancellationToken, Task<CarrierTagWriteDataResponse>> handler) => carrierTagWriteDataRegistration = handler;
        public void RegisterCarrierTagReadData(Func<CarrierTagReadDataRequest, CancellationToken, Task<CarrierTagReadDataResponse>> handler) => carrierTagReadDataRegistration = handler;

        #endregion

        #region Requests of the host

        /// <summary>
        /// The message is read as a request with root element "Request". A request without a name
        /// is dropped with no reply. A known name runs its table entry; any other name gets AckCode
        /// 1 with the not-implemented error code. The resulting task is handed to
        /// UpdateTaskMonitor, so this method does not wait for the reply.
        /// </summary>
        protected override void OnMessageFromHostInterface(IMessageReceived<CarrierManagerToToolMessage> messageHandle)
        {
            var request = GetXmlSerializer<CarrierManager_Request>("Request").Deserialize(messageHandle.Message.Message);
            if (string.IsNullOrEmpty(request.Name))
            {
                return;
            }
            UpdateTaskMonitor(hostRequests.TryGetValue(request.Name, out var handle)
                ? handle(request)
                : SendReplyAsync(new UnsupportedServiceReply
                {
                    Name = request.Name,
                    DATAID = request.DATAID,
                    AckCode = 1,
                    ErrorList = new[] { new ReplyErrorListError { Code = MessageExtensions.NotImplementedErrorCode, Text = $"The service request {request.Name} is not supported by the FabLink CarrierManager API." } },
                }));
        }

        /// <summary>
        /// Passes a host request to its registered handler and answers with the handler's
        /// acknowledge and errors; then, if acknowledged, records the change.
        /// </summary>
        private async Task ServeAsync<TRequest, TResponse, TReply>(CarrierManager_Request xml, Func<TRequest, CancellationToken, Task<TResponse>> handler,
            TReply reply, Func<TRequest> createRequest, Action onAcknowledged)
            where TResponse : ResponseWithErrorBase<CarrierAcknowledge>
            where TReply : ReplyWithErrorListBase, new()
        {
            // With no handler, the prepared reply is sent as not implemented and no request object
            // is built.
            if (handler == null)
            {
                await SendReplyAsync(reply.NotImplemented(xml.Name, xml.DATAID));
                return;
            }
            // The handler gets CancellationToken.None, so nothing here cancels a host request once
            // it has started.
            var response = await handler(createRequest(), CancellationToken.None);
            // The reply goes out before storage changes. The storage action runs only for
            // Acknowledge, never for any other ack code.
            await SendReplyAsync(ToReply(reply, xml.DATAID, response.Acknowledge, response.ErrorList));
            if (response.Acknowledge == CarrierAcknowledge.Acknowledge)
            {
                onAcknowledged?.Invoke();
            }
        }

        /// <summary>
        /// Shared by both ProceedWithCarrier variants. On acknowledge, the attributes the host sent
        /// are merged into the stored carrier.
        /// </summary>
        private Task ProceedWithCarrierFromHostAsync<TReply>(CarrierManager_Request xml,
            Func<ProceedWithCarrierRequest, CancellationToken, Task<ProceedWithCarrierResponse>> handler, TReply reply)
            where TReply : ReplyWithErrorListBase, new()
        {
            return ServeAsync(xml, handler, reply, () => new ProceedWithCarrierRequest(xml.CarrierID, xml.PortID, ToAttributeChanges(xml)),
                () => UpdateCarrier(xml.CarrierID, c => ApplyAttributes(c, xml)));
        }

        /// <summary>
        /// Not routed through ServeAsync because the reply also carries the tag data. ToReply fills
        /// the ack, DATAID and errors on this same reply object, and Data is copied even when the
        /// handler did not acknowledge.
        /// </summary>
        private async Task CarrierTagReadDataFromHostAsync(CarrierManager_Request xml)
        {
            var reply = new CarrierManager_CarrierTagReadData_CmToTool_Reply();
            if (carrierTagReadDataRegistration == null)
            {
                await SendReplyAsync(reply.NotImplemented(xml.Name, xml.DATAID));
                return;
            }
            var request = new CarrierTagReadDataRequest(xml.CarrierID, xml.Location, xml.DataSection) { DataSize = xml.DataSizeSpecified ? xml.DataSize : (ulong?)null };
            var response = await carrierTagReadDataRegistration(request, CancellationToken.None);
            ToReply(reply, xml.DATAID, response.Acknowledge, response.ErrorList);
            reply.TagData = new CarrierManager_TagDataResult { Value = response.Data };
            await SendReplyAsync(reply);
        }

        /// <summary>
        /// Alarms get no reply. A request without an Alarm element is ignored.
        /// </summary>
        private async Task AlarmFromHostAsync(CarrierManager_Request xml)
        {
            if (alarmRegistration == null || xml.Alarm == null)
            {
                return;
            }
            // The alarm name is converted to a string, and Active counts as set when it is
            // non-zero. Variables keep the host's order.
            var alarm = new AlarmNotification(xml.Alarm.Name.ToString(), xml.Alarm.Active != 0);
            xml.Alarm.VarList?.ForEach(v => alarm.VariableList.Add(new Variable(v.Name, v.Value)));
            await alarmRegistration(alarm, CancellationToken.None);
        }

        /// <summary>
        /// The host asks for the states of a load port: the stored states, as the registered
        /// handler confirms or changes them.
        /// </summary>
        private async Task SynchronizeLoadPortFromHostAsync(CarrierManager_Request xml)
        {
            // Starts from the port's stored record. The handler sees these values and may replace
            // the four states, which are saved only when it acknowledges.
            var data = PersistentStorage.Load<LoadPortData>(xml.PortID);
            bool acknowledge = true;
            if (synchronizeLoadPortRegistration != null)
            {
                var response = await synchronizeLoadPortRegistration(new SynchronizeLoadPortRequest(xml.PortID, data), CancellationToken.None);
                acknowledge = response.Acknowledge;
                if (acknowledge)
                {
                    // ReaderAvailable and CurrentCarrier are not part of the handler's answer, so
                    // they stay as stored.
                    data.TransferState = response.TransferState;
                    data.AccessMode = response.AccessMode;
                    data.AssociationState = response.AssociationState;
                    data.ReservationState = response.ReservationState;
                    SaveLoadPort(xml.PortID, data);
                }
            }
            // Sends AckCode 0 with the port's info, or AckCode 1 with no info when the handler
            // refused.
            await SendReplyAsync(new CarrierManager_GetLoadPortInfo_CmToTool_Reply
            {
                DATAID = xml.DATAID,
                AckCode = (byte)(acknowledge ? 0 : 1),
                LoadPort = acknowledge ? ToLoadPortInfo(xml.PortID, data) : null,
            });
        }

        /// <summary>The host asks for all carriers the tool knows: the stored ones, as the registered handler confirms them.</summary>
        private async Task SynchronizeCarriersFromHostAsync(CarrierManager_Request xml)
        {
            var reply = new CarrierManager_GetAllObjects_CmToTool_Reply { DATAID = xml.DATAID };
            // Every ID in the known list is loaded with its stored record and converted to
            // SynchronizeCarrierData. This is the view the handlers are asked to confirm.
            var known = PersistentStorage.Load<List<string>>(CarriersStorageKey).ToDictionary(id => id, id => PersistentStorage.Load<CarrierData>(id));
            IEnumerable<KeyValuePair<string, SynchronizeCarrierData>> confirmed = known.Select(x => new KeyValuePair<string, SynchronizeCarrierData>(x.Key, ToSynchronizeData(x.Value)));
            if (synchronizeCarriersRegistration != null)
            {
                var response = await synchronizeCarriersRegistration(new SynchronizeCarriersRequest(confirmed.ToDictionary(x => x.Key, x => x.Value)), CancellationToken.None);
                // NotImplemented answers AckCode 1 with no carriers. Later sends a reply marked by
                // SetSyncLaterError. In both cases storage is not touched.
                if (response.Acknowledge == SynchronizationAcknowledge.NotImplemented)
                {
                    reply.AckCode = 1;
                    await SendReplyAsync(reply);
                    return;
                }
                if (response.Acknowledge == SynchronizationAcknowledge.Later)
                {
                    reply.SetSyncLaterError();
                    await SendReplyAsync(reply);
                    return;
                }
                // The handler's carrier set replaces the stored view entirely. Carriers it leaves
                // out are not sent to the host, but they stay in storage.
                confirmed = response.Carriers;
            }
            else if (synchronizeCarrierRegistration != null)
            {
                // Per-carrier fallback: each stored carrier goes to the handler in turn. Only
                // acknowledged ones are kept, with the values the handler returned; a refused
                // carrier is left out of the reply but is not removed.
                var perCarrier = new List<KeyValuePair<string, SynchronizeCarrierData>>();
                foreach (var carrier in confirmed)
                {
                    var d = carrier.Value;
                    var response = await synchronizeCarrierRegistration(new SynchronizeCarrierRequest(carrier.Key, d.IdState, d.SlotMapState, d.AccessingState, d.PortNumber, d.Location, d.Usage, d.Capacity, d.SlotMap, d.ContentMap), CancellationToken.None);
                    if (response.Acknowledge)
                    {
                        perCarrier.Add(new KeyValuePair<string, SynchronizeCarrierData>(carrier.Key, new SynchronizeCarrierData
                        {
                            IdState = response.IdState, SlotMapState = response.SlotMapState, AccessingState = response.AccessingState, PortNumber = response.PortNumber,
                            Location = response.Location, Usage = response.Usage, Capacity = response.Capacity, SlotMap = response.SlotMap, ContentMap = response.ContentMap,
                        }));
                    }
                }
                confirmed = perCarrier;
            }
            // Each confirmed carrier overwrites its stored record and is added to the known list
            // if it is new.
            var carriers = confirmed.ToList();
            carriers.ForEach(c => UpdateCarrier(c.Key, data => CopyTo(c.Value, data)));
            // The carrier list is read back from storage after the update, so the host sees
            // exactly what is now stored.
            reply.CarrierList = carriers.Select(c => ToCarrierInfo(c.Key, PersistentStorage.Load<CarrierData>(c.Key))).ToArray();
            await SendReplyAsync(reply);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Every outgoing request gets a fresh DATAID here, replacing anything the caller set.
        /// TReply is the type the answer is read as.
        /// </summary>
        private Task<TReply> SendAsync<TReply>(CarrierManager_Request request, CancellationToken cancellationToken) where TReply : new()
        {
            request.DATAID = GetNextDataId();
            return RequestAsync<CarrierManager_Request, TReply>(request, cancellationToken);
        }

        /// <summary>
        /// The AckCode byte is cast to CarrierAcknowledge as it is, so a code with no named member
        /// passes through as an unnamed enum value.
        /// </summary>
        private async Task<TResponse> RequestWithAcknowledgeAsync<TReply, TResponse>(CarrierManager_Request request, Func<CarrierAcknowledge, TResponse> createResponse, CancellationToken cancellationToken)
            where TReply : ReplyWithErrorListBase, new()
            where TResponse : ResponseWithErrorBase<CarrierAcknowledge>
        {
            var reply = await SendAsync<TReply>(request, cancellationToken);
            var response = createResponse((CarrierAcknowledge)reply.AckCode);
            response.AddErrors(reply);
            return response;
        }

        /// <summary>
        /// Events go out as an EventNotify request carrying the event name and its variables, each
        /// value converted with Convert.ToString; for example, a bool true becomes "True". A port
        /// of 0 is left unspecified by Carrier().
        /// </summary>
        private Task<CarrierManager_EventNotify_ToolToCm_Reply> NotifyEventAsync(string eventName, byte portIdentifier, string carrierIdentifier,
            CancellationToken cancellationToken, params (string Name, object Value)[] variables)
        {
            var request = Carrier("EventNotify", carrierIdentifier, portIdentifier);
            request.Event = eventName;
            request.VarList = variables.Select(v => new CarrierManager_AlarmVariable { Name = v.Name, Value = Convert.ToString(v.Value) }).ToArray();
            return SendAsync<CarrierManager_EventNotify_ToolToCm_Reply>(request, cancellationToken);
        }

        /// <summary>
        /// Fills the reply in place and returns that same object. An empty error list becomes null
        /// rather than an empty array.
        /// </summary>
        private static TReply ToReply<TReply>(TReply reply, uint dataId, CarrierAcknowledge acknowledge, IList<ReplyError> errors) where TReply : ReplyWithErrorListBase
        {
            reply.DATAID = dataId;
            reply.AckCode = (byte)acknowledge;
            reply.ErrorList = errors.Any() ? errors.Select(e => new ReplyErrorListError { Code = e.Code, Text = e.Text }).ToArray() : null;
            return reply;
        }

        /// <summary>
        /// Marks the port as specified even when it is 0, unlike Carrier(), which treats 0 as no
        /// port.
        /// </summary>
        private static CarrierManager_Request Port(string name, byte portIdentifier) =>
            new CarrierManager_Request { Name = name, PortID = portIdentifier, PortIDSpecified = true };

        /// <summary>A request about a carrier; port 0 means the carrier alone identifies it.</summary>
        private static CarrierManager_Request Carrier(string name, string carrierIdentifier, byte portIdentifier) =>
            new CarrierManager_Request { Name = name, CarrierID = string.IsNullOrEmpty(carrierIdentifier) ? null : carrierIdentifier, PortID = portIdentifier, PortIDSpecified = portIdentifier != 0 };

        /// <summary>
        /// Sets State together with its Specified flag, and returns the same request so calls can
        /// be chained.
        /// </summary>
        private static CarrierManager_Request WithState(CarrierManager_Request request, byte state)
        {
            request.State = state;
            request.StateSpecified = true;
            return request;
        }

        /// <summary>
        /// Null changes leave the request untouched. Each nullable number is sent with its
        /// Specified flag: Capacity 25 gives Capacity 25 and CapacitySpecified true, while null
        /// gives 0 with the flag false.
        /// </summary>
        private static CarrierManager_Request WithAttributes(CarrierManager_Request request, CarrierAttributeChanges changes)
        {
            if (changes == null)
            {
                return request;
            }
            request.Usage = changes.Usage;
            request.Capacity = changes.Capacity ?? 0;
            request.CapacitySpecified = changes.Capacity.HasValue;
            request.SubstrateCount = changes.SubstrateCount ?? 0;
            request.SubstrateCountSpecified = changes.SubstrateCount.HasValue;
            request.SlotMap = changes.SlotMap?.ToXml();
            request.ContentMap = changes.ContentMap?.ToXml();
            return request;
        }

        /// <summary>
        /// Fields the host did not mark as specified become null, so ApplyAttributes can tell a
        /// field that was not sent from one that was sent as 0.
        /// </summary>
        private static CarrierAttributeChanges ToAttributeChanges(CarrierManager_Request xml)
        {
            return new CarrierAttributeChanges
            {
                Usage = xml.Usage,
                Capacity = xml.CapacitySpecified ? xml.Capacity : (byte?)null,
                SubstrateCount = xml.SubstrateCountSpecified ? xml.SubstrateCount : (byte?)null,
                SlotMap = xml.SlotMap?.Select(s => (SlotState)s.State).ToList(),
                ContentMap = xml.ContentMap?.Select(c => new CarrierContent { LotIdentifier = c.LotID, SubstrateIdentifier = c.SubstrateID }).ToList(),
            };
        }

        /// <summary>
        /// Each field the host sent replaces the stored one; fields not sent keep their stored
        /// values. The maps are stored as new lists. SubstrateCount is not stored.
        /// </summary>
        private static void ApplyAttributes(CarrierData carrier, CarrierManager_Request xml)
        {
            var changes = ToAttributeChanges(xml);
            carrier.Usage = changes.Usage ?? carrier.Usage;
            carrier.Capacity = changes.Capacity ?? carrier.Capacity;
            carrier.SlotMap = changes.SlotMap?.ToList() ?? carrier.SlotMap;
            carrier.ContentMap = changes.ContentMap?.ToList() ?? carrier.ContentMap;
        }

        /// <summary>
        /// Converts a stored carrier into the form the synchronization handlers take, field by
        /// field.
        /// </summary>
        private static SynchronizeCarrierData ToSynchronizeData(CarrierData c) => new SynchronizeCarrierData
        {
            IdState = c.IdentifierStatus, SlotMapState = c.SlotMapStatus, AccessingState = c.AccessingStatus, PortNumber = c.PortNumber,
            Location = c.Location, Usage = c.Usage, Capacity = c.Capacity, SlotMap = c.SlotMap, ContentMap = c.ContentMap,
        };

        /// <summary>
        /// Overwrites every field of the stored carrier with the synchronized values. Null maps
        /// become empty lists, so ToCarrierInfo always has lists to convert.
        /// </summary>
        private static void CopyTo(SynchronizeCarrierData d, CarrierData c)
        {
            c.IdentifierStatus = d.IdState;
            c.SlotMapStatus = d.SlotMapState;
            c.AccessingStatus = d.AccessingState;
            c.PortNumber = d.PortNumber;
            c.Location = d.Location;
            c.Usage = d.Usage;
            c.Capacity = d.Capacity;
            c.SlotMap = d.SlotMap?.ToList() ?? new List<SlotState>();
            c.ContentMap = d.ContentMap?.ToList() ?? new List<CarrierContent>();
        }

        /// <summary>
        /// PortID and Capacity are sent only when they have a value; otherwise the field holds 0
        /// with its Specified flag false.
        /// </summary>
        private static CarrierManager_CarrierInfo ToCarrierInfo(string identifier, CarrierData c) => new CarrierManager_CarrierInfo
        {
            ID = identifier,
            PortID = c.PortNumber ?? 0,
            PortIDSpecified = c.PortNumber.HasValue,
            AccessingStatus = (byte)c.AccessingStatus,
            SlotMapStatus = (byte)c.SlotMapStatus,
            IDStatus = (byte)c.IdentifierStatus,
            Capacity = c.Capacity ?? 0,
            CapacitySpecified = c.Capacity.HasValue,
            Location = c.Location,
            Usage = c.Usage,
            SlotMap = c.SlotMap.ToXml(),
            ContentMap = c.ContentMap.ToXml(),
        };

        /// <summary>
        /// Every field is filled in, with each state sent as its byte value.
        /// </summary>
        private static CarrierManager_LoadPortInfo ToLoadPortInfo(byte identifier, LoadPortData p) => new CarrierManager_LoadPortInfo
        {
            ID = identifier,
            TransferState = (byte)p.TransferState,
            AccessMode = (byte)p.AccessMode,
            AssociationState = (byte)p.AssociationState,
            ReservationState = (byte)p.ReservationState,
            CarrierID = p.CurrentCarrier,
            ReaderAvailable = p.ReaderAvailable,
        };

        /// <summary>Out of service: the transfer state says so; back in service: the state it had before.</summary>
        private void UpdateServiceState(byte portIdentifier, ServiceState state)
        {
            // Any value other than OutOfService counts as back in service and restores the port's
            // LastInServiceState.
            UpdateLoadPort(portIdentifier, p => p.TransferState = state == ServiceState.OutOfService ? LoadPortTransferState.OutOfService : p.LastInServiceState);
        }

        /// <summary>
        /// Reads the port's record (keyed by port number), changes it in place, then saves it,
        /// which also records the port as known.
        /// </summary>
        private void UpdateLoadPort(byte portIdentifier, Action<LoadPortData> change)
        {
            var data = PersistentStorage.Load<LoadPortData>(portIdentifier);
            change(data);
            SaveLoadPort(portIdentifier, data);
        }

        /// <summary>
        /// The known list is saved only when the port number is new to it.
        /// </summary>
        private void SaveLoadPort(byte portIdentifier, LoadPortData data)
        {
            PersistentStorage.Save(portIdentifier, data);
            var known = PersistentStorage.Load<List<byte>>(LoadPortsStorageKey);
            if (!known.Contains(portIdentifier))
            {
                known.Add(portIdentifier);
                PersistentStorage.Save(LoadPortsStorageKey, known);
            }
        }

        /// <summary>
        /// An empty or null ID is ignored, so callers can pass an ID that may be missing.
        /// </summary>
        private void UpdateCarrier(string carrierIdentifier, Action<CarrierData> change)
        {
            if (string.IsNullOrEmpty(carrierIdentifier))
            {
                return;
            }
            var data = PersistentStorage.Load<CarrierData>(carrierIdentifier);
            change(data);
            PersistentStorage.Save(carrierIdentifier, data);
            var known = PersistentStorage.Load<List<string>>(CarriersStorageKey);
            // The known-list check uses the GEM300 object ID comparer, so an ID that this comparer
            // treats as equal is not added a second time.
            if (!known.Contains(carrierIdentifier, HostCommunicationClientExtensions.Gem300ObjectIdComparer))
            {
                known.Add(carrierIdentifier);
                PersistentStorage.Save(CarriersStorageKey, known);
            }
        }

        /// <summary>
        /// An empty or null ID does nothing.
        /// </summary>
        private void RemoveCarrier(string carrierIdentifier)
        {
            if (string.IsNullOrEmpty(carrierIdentifier))
            {
                return;
            }
            var carrier = PersistentStorage.Load<CarrierData>(carrierIdentifier);
            // The port is freed only if it still holds this carrier, compared with the GEM300 ID
            // comparer. Its reservation state is left unchanged.
            if (carrier.PortNumber.HasValue)
            {
                UpdateLoadPort(carrier.PortNumber.Value, p =>
                {
                    if (HostCommunicationClientExtensions.Gem300ObjectIdComparer.Equals(p.CurrentCarrier, carrierIdentifier))
                    {
                        p.CurrentCarrier = string.Empty;
                        p.AssociationState = LoadPortAssociationState.NotAssociated;
                    }
                });
            }
            // Deletes the record, then drops every ID in the known list that matches under the
            // same comparer, and saves the list.
            PersistentStorage.Remove<CarrierData>(carrierIdentifier);
            var known = PersistentStorage.Load<List<string>>(CarriersStorageKey);
            known.RemoveAll(x => HostCommunicationClientExtensions.Gem300ObjectIdComparer.Equals(x, carrierIdentifier));
            PersistentStorage.Save(CarriersStorageKey, known);
        }

        #endregion
    }
}
