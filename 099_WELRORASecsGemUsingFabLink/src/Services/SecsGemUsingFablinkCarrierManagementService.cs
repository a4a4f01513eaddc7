/*
 * Links the tool's carrier handling to a FabLink GEM300 carrier manager in both directions. The
 * handlers registered in the initializer receive host messages: bind, carrier notification,
 * cancels, access mode changes, proceed-with-carrier, load port synchronization and alarms. They
 * update shared state on the SecsGemImplUsingFabLink object, such as the carrier identifier, the
 * host substrate list and the carrier management states. The public methods report the physical
 * carrier flow to the host in order: present, clamped and identified, door opened, slot map read,
 * moved to tester, processing started and finished, moved to unload position, removed. Most of
 * these chain several FabLink calls, stop at the first call that is not acknowledged, log its
 * errors and return that call's acknowledgement.
 */
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications;
using PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.VFLCommunication;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.UtilsManaged;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;


namespace WELRORA.SecsGemUsingFabLink.Services
{
  public class SecsGemUsingFablinkCarrierManagementService : ISecsGemUsingFablinkCarrierManagementService
  {
    /// <summary>
    /// Gate for OnLoadportOnlineModeChanged: a service status change is only sent to the host while
    /// both flags are true.
    /// </summary>
    private bool _isLoadportReady;
    private bool _isUnloadportReady;
    private IBarcodeScannerServiceUI _barcodeScannerServiceUI;
    private ICarrierManager _fabLinkCarrierManager;
    private IHostInterfaceCommunication _hostInterfaceCommunication;
    /// <summary>
    /// Shared state object holding the port identifiers, carrier identifier, access mode and
    /// carrier and slot map states; the host handlers and the tool-side methods both read and write
    /// it.
    /// </summary>
    private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;
    /// <summary>
    /// Slot states taken from the host's slot map by LoadHostSubstrateIdentifiersPerSlot and
    /// consumed by ReadAndSendSlotMapAsync; null means no host expectation is pending, so the next
    /// sensor reading is sent without comparison.
    /// </summary>
    private List<SlotState> _secsGemSlotMapSlotStates;

    #region Public Members
    /// <summary>
    /// Must run before any other member, since the FabLink carrier manager and the shared state
    /// object are only assigned here and every public async method dereferences them.
    /// </summary>
    public void InitializeSecsGemUsingFablinkCarrierManagementService(IHostInterfaceCommunication hostInterfaceCommunication,
      IBarcodeScannerServiceUI barcodeScannerServiceUI, SecsGemImplUsingFabLink secsGemImplUsingFabLink)
    {
      _barcodeScannerServiceUI = barcodeScannerServiceUI;
      _secsGemImplUsingFabLink = secsGemImplUsingFabLink;
      // Port identifiers are fixed here as 1 for loading and 2 for unloading; the bind and cancel
      // handlers accept only requests for identifier 1, and the alarm handler maps "1" and "2" to
      // matching names.
      _secsGemImplUsingFabLink.LoadPortIdentifier = 1;
      _secsGemImplUsingFabLink.UnloadPortIdentifier = 2;
      // Subscribes with +=, so calling the initializer twice attaches the handler twice and each
      // online mode change then triggers two status updates.
      _secsGemImplUsingFabLink.LoadportOnlineModeChanged += OnLoadportOnlineModeChanged;
        
      _hostInterfaceCommunication = hostInterfaceCommunication;

      // The handlers registered below are called by FabLink for host-initiated carrier manager
      // messages, and whatever each returns is the response the host receives.
      _fabLinkCarrierManager = _hostInterfaceCommunication.GetCarrierManager();
      _fabLinkCarrierManager.RegisterAlarmNotification(OnAlarmNotificationFromHostAsync);
      _fabLinkCarrierManager.RegisterProceedWithCarrierId(OnProceedWithCarrierIdFromHostAsync);
      _fabLinkCarrierManager.RegisterProceedWithCarrierSlotMap(OnProceedWithSlotMapFromHostAsync);
      _fabLinkCarrierManager.RegisterSynchronizeLoadPort(OnSynchronizeLoadPortFromHostAsync);

      // Bind, cancel, notification and access change requests come through the carrier services
      // object instead, but they all write to the same shared state.
      var carrierServices = _hostInterfaceCommunication.GetCarrierServices();
      carrierServices.RegisterBind(OnBindFromHostAsync);
      carrierServices.RegisterCancelBind(OnCancelBindFromHostAsync);
      carrierServices.RegisterCarrierNotification(OnCarrierNotificationFromHostAsync);
      carrierServices.RegisterCancelCarrierNotification(OnCancelCarrierNotificationFromHostAsync);
      carrierServices.RegisterCancelCarrier(OnCancelCarrierFromHostAsync);
      carrierServices.RegisterChangeAccess(OnChangeAccessFromHostAsync);
    }

    /// <summary>
    /// Turns a FabLink error list into two outputs: a short progress message naming the command and
    /// a timestamped trace line with all error texts joined by commas, so texts "A" and "B" give
    /// "A,B". An empty list yields an empty details part; a null list makes Select throw before
    /// anything is reported.
    /// </summary>
    public void FablinkResponseModelErrorHandler(IList<ReplyError> replyErrors, string commandName)
    {
      string _joinedReplyErrors = string.Join(",", replyErrors.Select(error => error.Text));
      Utils.ReportProgress("An error occured while calling Secs gem " + commandName + "!");
      Trace.WriteLine(Utils.Timestamp + "An error occured while calling " + commandName + " ! \n Error details: " +
                        _joinedReplyErrors);
    }
    #endregion

    #region Private Members
    /// <summary>
    /// Stores what the host sent about a carrier. The carrier identifier is always overwritten,
    /// even without a content map, while the pending slot states and slot count are reset first; a
    /// request without a content map therefore leaves them at null and 0 and keeps any earlier
    /// substrate list.
    /// </summary>
    private void LoadHostSubstrateIdentifiersPerSlot(string carrierIdentifier,
      IList<CarrierContent> carrierContents, IList<SlotState> slotStates)
    {
      _secsGemSlotMapSlotStates = null;
      _secsGemImplUsingFabLink.MagazineSlotCount = 0;
      _secsGemImplUsingFabLink.CarrierIdentifier = carrierIdentifier;
      if (carrierContents != null)
      {
        _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot = new List<(int SlotNumber, string SubstrateIdentifier)>();
        for (int i = 0; i < carrierContents.Count; i++)
        {
          string substrateIdentifier = carrierContents[i].SubstrateIdentifier;
          // Insert at index 0 reverses the order: contents for three slots end up listed as slot
          // 3, slot 2, slot 1, with slot numbers counted from 1 by position in the content map.
          _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot.Insert(0, (SlotNumber: i + 1, SubstrateIdentifier: substrateIdentifier));
        }

        // Keeps the host's slot map for the comparison in ReadAndSendSlotMapAsync. The cast
        // requires the object to be a List<SlotState>; another IList implementation throws
        // InvalidCastException, while null passes through as null.
        _secsGemSlotMapSlotStates = (List<SlotState>)slotStates;
        // MagazineSlotCount comes from the slot map, not the content map, so the two counts can
        // differ. A null slotStates here leaves the count at 0.
        _secsGemImplUsingFabLink.MagazineSlotCount = slotStates?.Count ?? 0;
        // Persists the substrate list under a fixed key, and only when a content map was supplied.
        _secsGemImplUsingFabLink.PersistentStorage.Save("HostSubstrateIdentifiersPerSlot", _secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot);
      }
    }

    /// <summary>
    /// Raised by the shared state object when the load port's online mode changes; online maps to
    /// InService and anything else to OutOfService.
    /// </summary>
    private void OnLoadportOnlineModeChanged(object sender, EventArgs e)
    {
      if (_isLoadportReady && _isUnloadportReady)
      {
        var _fabLinkServiceState = _secsGemImplUsingFabLink.IsLoadportOnline ? FabLinkServiceState.InService : FabLinkServiceState.OutOfService;
        // The task is not awaited, so the handler returns before both status requests finish and
        // their boolean result is discarded; refusals are still logged inside
        // ChangeServiceStatusAsync.
        ChangeServiceStatusAsync(_fabLinkServiceState, CancellationToken.None).ConfigureAwait(false);
      }
    }

    #region Fablink messages called by host
    /// <summary>
    /// Only access mode alarms with a variable named exactly "PortID" are forwarded; every other
    /// alarm, or one without that variable, just gets a completed task back.
    /// </summary>
    private Task OnAlarmNotificationFromHostAsync(AlarmNotification alarm, CancellationToken cancellationToken)
    {
      bool _alarmState = alarm.IsActive;
      var _portId = alarm.VariableList.FirstOrDefault(x => x.Name == "PortID")?.Value;

      if (alarm.AlarmName == Alarms.AccessMode && _portId != null)
      {
        string loadPortStrPrefix = "LP";
        string portIdStr;
        // Ports 1 and 2 get readable names and any other port gets the "LP" prefix: PortID "1"
        // gives "Load-LoadPort/AccessModeViolation", PortID "3" gives "LP3/AccessModeViolation".
        switch (_portId)
        {
          case "1":
            portIdStr = "Load-LoadPort";
            break;
          case "2":
            portIdStr = "Unload-LoadPort";
            break;
          default:
            portIdStr = loadPortStrPrefix + _portId;
            break;
        }
        var alarmText = $"{portIdStr}/AccessModeViolation";

        // The alarm's active flag becomes Set, so the same name both raises and clears it on the
        // host.
        var alarms = new List<Alarm>
        {
            new Alarm
            {
              Name = alarmText,
              Set = _alarmState
            }
        };
        _hostInterfaceCommunication.SendAlarms(alarms, false);
      }
      return Task.CompletedTask;
    }

    /// <summary>
    /// Accepts a bind only for the load port and a non-empty carrier identifier; both refusals
    /// answer SlotNotAvailable and leave stored state untouched.
    /// </summary>
    private Task<BindResponse> OnBindFromHostAsync(BindRequest request, CancellationToken cancellationToken)
    {
      string _portId = request.LoadPortIdentifier.ToString();
      string _carrierId = request.CarrierIdentifier;
      // Logged before any check, so refused requests also show up in the progress output.
      Utils.ReportProgress($"Bind request from the host with LoadPortIdentifier : {_portId} and CarrierIdentifier : {_carrierId}");

      //We'll be self handling Bind request as we know there would be only one Loadport
      if (_secsGemImplUsingFabLink.LoadPortIdentifier != request.LoadPortIdentifier)
        return Task.FromResult(new BindResponse(CarrierAcknowledge.SlotNotAvailable));

      if (string.IsNullOrEmpty(request.CarrierIdentifier))
        return Task.FromResult(new BindResponse(CarrierAcknowledge.SlotNotAvailable));

      // With no attribute changes both maps arrive as null, so only the carrier identifier is
      // stored and the pending slot map is cleared.
      LoadHostSubstrateIdentifiersPerSlot(request.CarrierIdentifier, request.AttributeChanges?.ContentMap, request.AttributeChanges?.SlotMap);
      return Task.FromResult(new BindResponse(CarrierAcknowledge.Ok));
    }

    /// <summary>
    /// A cancel matches only when both the port and the carrier identifier equal the stored ones;
    /// otherwise it answers CarrierIdentifierUnknown with one reply error of code 123. A match is
    /// acknowledged without clearing the stored carrier identifier or slot data.
    /// </summary>
    private Task<CancelBindResponse> OnCancelBindFromHostAsync(CancelBindRequest request, CancellationToken cancellationToken)
    {
      Utils.ReportProgress($"Cancel bind request from the host with LoadPortIdentifier : {request.LoadPortIdentifier} and CarrierIdentifier : {request.CarrierIdentifier}");
      CancelBindResponse response;
      if (request.LoadPortIdentifier != _secsGemImplUsingFabLink.LoadPortIdentifier || request.CarrierIdentifier != _secsGemImplUsingFabLink.CarrierIdentifier)
      {
        response = new CancelBindResponse(CarrierAcknowledge.CarrierIdentifierUnknown);
        response.ErrorList.Add(new ReplyError(123, "Cancel bind error text"));
      }
      else
        response = new CancelBindResponse(CarrierAcknowledge.Ok);

      return Task.FromResult(response);
    }

    /// <summary>
    /// Same matching rule and reply shape as OnCancelBindFromHostAsync; an accepted cancel changes
    /// no state here.
    /// </summary>
    private Task<CancelCarrierResponse> OnCancelCarrierFromHostAsync(CancelCarrierRequest request, CancellationToken cancellationToken)
    {
      Utils.ReportProgress($"Cancel carrier request from the host with LoadPortIdentifier : {request.LoadPortIdentifier} and CarrierIdentifier : {request.CarrierIdentifier}");

      CancelCarrierResponse response;
      if (request.LoadPortIdentifier != _secsGemImplUsingFabLink.LoadPortIdentifier || request.CarrierIdentifier != _secsGemImplUsingFabLink.CarrierIdentifier)
      {
        response = new CancelCarrierResponse(CarrierAcknowledge.CarrierIdentifierUnknown);
        response.ErrorList.Add(new ReplyError(123, "Cancel carrier error text"));
      }
      else
      {
        response = new CancelCarrierResponse(CarrierAcknowledge.Ok);
      }
      return Task.FromResult(response);
    }

    /// <summary>
    /// Unlike a bind, the notification is not checked against the load port identifier; any
    /// non-empty carrier identifier is stored along with its maps.
    /// </summary>
    private Task<CarrierNotificationResponse> OnCarrierNotificationFromHostAsync(CarrierNotificationRequest request, CancellationToken cancellationToken)
    {
      Utils.ReportProgress($"Carrier notification request from the host with CarrierIdentifier : {request.CarrierIdentifier}");

      if (string.IsNullOrEmpty(request.CarrierIdentifier))
        return Task.FromResult(new CarrierNotificationResponse(CarrierAcknowledge.SlotNotAvailable));
      LoadHostSubstrateIdentifiersPerSlot(request.CarrierIdentifier, request.AttributeChanges?.ContentMap, request.AttributeChanges?.SlotMap);
      return Task.FromResult(new CarrierNotificationResponse(CarrierAcknowledge.Ok));
    }

    /// <summary>
    /// Only the carrier identifier is compared; after CarrierProcessingFinishedAsync has set it to
    /// null, every non-null identifier answers CarrierIdentifierUnknown.
    /// </summary>
    private Task<CancelCarrierNotificationResponse> OnCancelCarrierNotificationFromHostAsync(CancelCarrierNotificationRequest request, CancellationToken cancellationToken)
    {
      Utils.ReportProgress($"Cancel carrier notification request from the host with CarrierIdentifier : {request.CarrierIdentifier}");

      CancelCarrierNotificationResponse response;
      if (request.CarrierIdentifier != _secsGemImplUsingFabLink.CarrierIdentifier)
      {
        response = new CancelCarrierNotificationResponse(CarrierAcknowledge.CarrierIdentifierUnknown);
        response.ErrorList.Add(new ReplyError(123, "Cancel carrier notification error text"));
      }
      else
      {
        response = new CancelCarrierNotificationResponse(CarrierAcknowledge.Ok);
      }
      return Task.FromResult(response);
    }

    /// <summary>
    /// The flag is flipped on each actual change rather than set, so an observer has to react to
    /// its value changing; a request for the mode already in place leaves both values alone and
    /// still answers Ok.
    /// </summary>
    private async Task<ChangeAccessResponse> OnChangeAccessFromHostAsync(ChangeAccessRequest changeAccessRequest, CancellationToken cancellationToken)
    {
      if (_secsGemImplUsingFabLink.LoadportAccessMode != changeAccessRequest.AccessMode)
      {
        _secsGemImplUsingFabLink.LoadportAccessMode = changeAccessRequest.AccessMode;
        _secsGemImplUsingFabLink.IsLoadportAccessModeChangedByHost = !_secsGemImplUsingFabLink.IsLoadportAccessModeChangedByHost;
      }
      // Awaiting an already completed task adds no waiting; the method only needs to be async to
      // match the registered signature.
      return await Task.FromResult(new ChangeAccessResponse(CarrierAcknowledge.Ok)).ConfigureAwait(false);
    }

    /// <summary>
    /// An empty carrier identifier is refused; otherwise the answer is always Ok, and the port
    /// decides the next state: the load port confirms the identifier, any other port sends the
    /// carrier toward unloading.
    /// </summary>
    private Task<ProceedWithCarrierResponse> OnProceedWithCarrierIdFromHostAsync(ProceedWithCarrierRequest request, CancellationToken cancellationToken)
    {
      Utils.ReportProgress($"ProceedWithCarrier request with LoadPortIdentifier : {request.LoadPortIdentifier} and CarrierIdentifier : {request.CarrierIdentifier}");
      if (string.IsNullOrEmpty(request.CarrierIdentifier))
      {
        return Task.FromResult(new ProceedWithCarrierResponse(CarrierAcknowledge.SlotNotAvailable));
      }
      if (_secsGemImplUsingFabLink.LoadPortIdentifier == request.LoadPortIdentifier)
      {
        Utils.ReportProgress("Carrier at docked location.Awaiting open carrier...");
        // The state assignment runs on the thread pool without being awaited, so the reply goes
        // back to FabLink without waiting for it and its timing relative to the reply is not
        // fixed.
        _ = Task.Run(() =>
        {
          _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.CarrierIdConfirmed;
        });
      }
      else
      {
        Utils.ReportProgress("Loadport id could not verified. Awaiting that carrier arrives unload position ...");
        _ = Task.Run(() =>
        {
          _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.ReadyToUnload;
        });
      }
      return Task.FromResult(new ProceedWithCarrierResponse(CarrierAcknowledge.Ok));
    }

    /// <summary>
    /// The outcome rests only on whether attributes with a content map came along; without them the
    /// slot map counts as failed verification. The host receives Ok either way.
    /// </summary>
    private Task<ProceedWithCarrierResponse> OnProceedWithSlotMapFromHostAsync(ProceedWithCarrierRequest request, CancellationToken cancellationToken)
    {
      if (request.Attributes is not null && request.Attributes.ContentMap is not null)
      {
        // Reloads the host data here, replacing what an earlier bind or notification stored,
        // including the carrier identifier taken from this request.
        LoadHostSubstrateIdentifiersPerSlot(request.CarrierIdentifier, request.Attributes?.ContentMap, request.Attributes?.SlotMap);
        Utils.ReportProgress("Slot map verification is valid and move to tester...");
        _ = Task.Run(() =>
        {
          _secsGemImplUsingFabLink.CurrentCarrierSlotMapState = CarrierManagementSlotMapState.VerificationOk;
        });
      }
      else
      {
        Utils.ReportProgress("Slot map verification is not valid and move to unload position...");
        _ = Task.Run(() =>
        {
          _secsGemImplUsingFabLink.CurrentCarrierSlotMapState = CarrierManagementSlotMapState.VerificationFailed;
        });
      }
      return Task.FromResult(new ProceedWithCarrierResponse(CarrierAcknowledge.Ok));
    }

    /// <summary>
    /// Applies the host's access mode the same way OnChangeAccessFromHostAsync does, then answers
    /// with a response built from the request itself.
    /// </summary>
    private Task<SynchronizeLoadPortResponse> OnSynchronizeLoadPortFromHostAsync(SynchronizeLoadPortRequest synchronizeLoadPortRequest, CancellationToken cancellationToken)
    {
      if (_secsGemImplUsingFabLink.LoadportAccessMode != synchronizeLoadPortRequest.AccessMode)
      {
        _secsGemImplUsingFabLink.LoadportAccessMode = synchronizeLoadPortRequest.AccessMode;
        _secsGemImplUsingFabLink.IsLoadportAccessModeChangedByHost = !_secsGemImplUsingFabLink.IsLoadportAccessModeChangedByHost;
      }
      return Task.FromResult(SynchronizeLoadPortResponse.FromRequest(synchronizeLoadPortRequest));
    }
    #endregion
    #endregion

    #region Event-Driven Notification Messages and Services
    /// <summary>
    /// Sets the load port first and the unload port second; if the load port is refused the unload
    /// port is not asked, and if only the unload port is refused the load port keeps its new mode
    /// while the method returns false.
    /// </summary>
    public async Task<bool> ChangeAccessModeAsync(LoadPortAccessMode loadPortAccessMode)
    {
      var _resultChangeAccessLoadport = await _fabLinkCarrierManager.ChangeAccessAsync(
          new ChangeAccessRequest(_secsGemImplUsingFabLink.LoadPortIdentifier, loadPortAccessMode),
          CancellationToken.None).ConfigureAwait(false);
      if (_resultChangeAccessLoadport.Acknowledge != CarrierAcknowledge.Ok)
      {
        FablinkResponseModelErrorHandler(_resultChangeAccessLoadport.ErrorList, "ChangeAccessAsync");
        return false;
      }

      var resultChangeAccessUnloadPort = await _fabLinkCarrierManager.ChangeAccessAsync(
          new ChangeAccessRequest(_secsGemImplUsingFabLink.UnloadPortIdentifier, loadPortAccessMode),
          CancellationToken.None).ConfigureAwait(false);
      if (resultChangeAccessUnloadPort.Acknowledge != CarrierAcknowledge.Ok)
      {
        FablinkResponseModelErrorHandler(resultChangeAccessUnloadPort.ErrorList, "ChangeAccessAsync");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Both ports are always asked, even after a refusal; the returned value reflects only the load
    /// port's acknowledgement, and an unload port refusal is only logged.
    /// </summary>
    public async Task<bool> ChangeServiceStatusAsync(FabLinkServiceState fabLinkServiceState, CancellationToken cancellationToken)
    {
      ServiceState serviceState = fabLinkServiceState == FabLinkServiceState.InService ? ServiceState.InService : ServiceState.OutOfService;
      var changeServiceStatusResult = await _fabLinkCarrierManager
              .ChangeServiceStatusAsync(
                  new ChangeServiceStatusRequest(_secsGemImplUsingFabLink.LoadPortIdentifier, serviceState),
                  cancellationToken).ConfigureAwait(false);
      if (changeServiceStatusResult.Acknowledge != CarrierAcknowledge.Ok)
      {
        FablinkResponseModelErrorHandler(changeServiceStatusResult.ErrorList, "ChangeServiceStatusAsync");
      }

      var resultUnloadport = await _fabLinkCarrierManager
              .ChangeServiceStatusAsync(
                  new ChangeServiceStatusRequest(_secsGemImplUsingFabLink.UnloadPortIdentifier, serviceState),
                  cancellationToken).ConfigureAwait(false);
      if (resultUnloadport.Acknowledge != CarrierAcknowledge.Ok)
      {
        FablinkResponseModelErrorHandler(resultUnloadport.ErrorList, "ChangeServiceStatusAsync");
      }

      return changeServiceStatusResult.Acknowledge == CarrierAcknowledge.Ok;
    }

    public async Task<bool> LoadPortCarrierPresentAsync()
    {
      const bool transferBlock = true;
      const bool present = false;
      // The constants go in by position; the named calls further down show the second and third
      // parameters are present and placed, so this sends present true and placed false.
      LoadPortSensorsChangedResult result = await _fabLinkCarrierManager.LoadPortSensorsChangedAsync(
          new LoadPortSensorsChangedArguments(_secsGemImplUsingFabLink.LoadPortIdentifier, transferBlock,
              present, _secsGemImplUsingFabLink.LoadportAccessMode),
          CancellationToken.None).ConfigureAwait(false);
      // A refusal is logged and returned as false; no further step is taken here either way.
      if (result.Acknowledge)
      {
        Utils.ReportProgress("Load port transfer state should be Transfer Blocked now. Awaiting carrier is clamped and it's id is read ...");
      }
      else
      {
        FablinkResponseModelErrorHandler(result.ErrorList, "LoadPortSensorsChangedAsync");
      }
      return result.Acknowledge;
    }

    /// <summary>
    /// Walks the carrier through sensors, material availability, clamping and identification,
    /// stopping at the first refusal and returning that step's acknowledgement; only a completed
    /// identification step returns the CarrierIdRead acknowledgement.
    /// </summary>
    public async Task<bool> CarrierMovedToClampedAsync()
    {
      const bool transferBlock = true;
      const bool present = true;
      Utils.ReportProgress("Calling LoadPortSensorsChangedAsync for setting carrier to clamped position...");
      // Here both the present and the placed parameter receive true.
      LoadPortSensorsChangedResult result = await _fabLinkCarrierManager.LoadPortSensorsChangedAsync(
          new LoadPortSensorsChangedArguments(_secsGemImplUsingFabLink.LoadPortIdentifier, transferBlock,
              present, _secsGemImplUsingFabLink.LoadportAccessMode),
          CancellationToken.None).ConfigureAwait(false);
      if (result.Acknowledge)
      {
        Utils.ReportProgress("Calling MaterialAvailabilityChangedAsync for setting material availability to true...");
        MaterialAvailabilityChangedResult setMaterialAvailabilityResult =
            await _fabLinkCarrierManager.MaterialAvailabilityChangedAsync(
                new MaterialAvailabilityChangedArguments(true, _secsGemImplUsingFabLink.LoadPortIdentifier),
                CancellationToken.None).ConfigureAwait(false);

        if (setMaterialAvailabilityResult.Acknowledge)
        {
          Utils.ReportProgress("Calling CarrierClampedAsync for setting carrier to clamped position...");
          CarrierClampedResult carrierClampedResult = await _fabLinkCarrierManager.CarrierClampedAsync(
              new CarrierClampedArguments(_secsGemImplUsingFabLink.LoadPortIdentifier, _secsGemImplUsingFabLink.CarrierClampedLocation, true),
              CancellationToken.None).ConfigureAwait(false);

          if (carrierClampedResult.Acknowledge)
          {
            Utils.ReportProgress("Reading carrier id via loadport barcode scanner...");
            string carrierId = await _barcodeScannerServiceUI.ScanAndWait(5).ConfigureAwait(false);
            Utils.ReportProgress("Scanned carrier id : " + carrierId);

            // The check only applies when a bind or notification already named a carrier. Stored
            // "C01" with scan "C02" stops here with ReadyToUnload and false; with nothing stored,
            // the scan is taken as it is, even when empty.
            if (!string.IsNullOrEmpty(_secsGemImplUsingFabLink.CarrierIdentifier))
            {
              if (_secsGemImplUsingFabLink.CarrierIdentifier != carrierId)
              {
                Utils.ReportProgress("Scanned carrier id : " + carrierId + " did not match with the host's carrier id : "
                                                                         + _secsGemImplUsingFabLink.CarrierIdentifier
                                                                         + ". Awaiting that carrier arrives unload port ...");
                _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.ReadyToUnload;
                return false;
              }
            }

            _secsGemImplUsingFabLink.CarrierIdentifier = carrierId;

            // An empty scan, reachable only when no host identifier was stored, is reported as a
            // failed read; any other value is reported as a successful read.
            CarrierIdReadArguments carrierIdReadArguments = string.IsNullOrEmpty(_secsGemImplUsingFabLink.CarrierIdentifier)
                ? CarrierIdReadArguments.ForFailure(_secsGemImplUsingFabLink.LoadPortIdentifier)
                : CarrierIdReadArguments.ForSuccess(_secsGemImplUsingFabLink.CarrierIdentifier, _secsGemImplUsingFabLink.LoadPortIdentifier);
            Utils.ReportProgress($"Arguments : {carrierIdReadArguments}, carrier id : {carrierIdReadArguments.CarrierIdentifier} and loadport id : {carrierIdReadArguments.LoadPortIdentifier}");
            CarrierIdReadResult carrierIdReadResult = await
                _fabLinkCarrierManager.CarrierIdReadAsync(
                            carrierIdReadArguments,
                            CancellationToken.None)
                          .ConfigureAwait(false);
            Utils.ReportProgress($"CarrierIdReadAsync result : {carrierIdReadResult}, ack : {carrierIdReadResult.Acknowledge}, state : {carrierIdReadResult.CurrentCarrierIdState}");
            if (!carrierIdReadResult.Acknowledge)
            {
              FablinkResponseModelErrorHandler(carrierIdReadResult.ErrorList, "CarrierIdReadAsync");
            }

            // The next state is chosen even when the read was not acknowledged: WaitingForHost and
            // VirtualTag wait for the host's proceed or cancel, AlreadySet confirms the carrier,
            // and Verified, NotRead or any other state send it toward unloading.
            switch (carrierIdReadResult.CurrentCarrierIdState)
            {
              case CarrierIdState.WaitingForHost:
                Utils.ReportProgress("Carrier id state is 'Waiting for host' => awaiting ProceedWithCarrier or CancelCarrier from host ...");
                _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.CarrierIdRead;
                break;
              case CarrierIdState.AlreadySet:
                Utils.ReportProgress("Carrier at docked location.Awaiting open carrier...");
                _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.CarrierIdConfirmed;
                break;
              case CarrierIdState.Verified:
                Utils.ReportProgress("Load-LoadPort should be 'Ready To Load'. Awaiting that carrier arrives to unload port ...");
                _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.ReadyToUnload;
                break;
              case CarrierIdState.NotRead:
                Utils.ReportProgress("Carrier id status did not read...");
                _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.ReadyToUnload;
                break;
              case CarrierIdState.VirtualTag:
                Utils.ReportProgress("Carrier id state is 'Waiting for host' => awaiting ProceedWithCarrier or CancelCarrier from host ...");
                _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.CarrierIdRead;
                break;
              default:
                Utils.ReportProgress("Carrier id did not read correctly...");
                _secsGemImplUsingFabLink.CurrentCarrierManagementState = CarrierManagementState.ReadyToUnload;
                break;
            }
            return carrierIdReadResult.Acknowledge;
          }
          else
          {
            FablinkResponseModelErrorHandler(carrierClampedResult.ErrorList, "CarrierClampedAsync");
          }
          return carrierClampedResult.Acknowledge;
        }
        else
        {
          FablinkResponseModelErrorHandler(setMaterialAvailabilityResult.ErrorList, "MaterialAvailabilityChangedAsync");
        }
        return setMaterialAvailabilityResult.Acknowledge;
      }
      else
      {
        FablinkResponseModelErrorHandler(result.ErrorList, "LoadPortSensorsChangedAsync");
      }
      return result.Acknowledge;
    }

    /// <summary>
    /// Reports the door at the processing location as open for the stored carrier identifier; the
    /// slot map read is expected to follow.
    /// </summary>
    public async Task<bool> DoorOpenedAsync()
    {
      const bool open = true;
      CarrierDoorStatusResult result = await _fabLinkCarrierManager.CarrierDoorStatusAsync(
          new CarrierDoorStatusArguments(_secsGemImplUsingFabLink.CarrierIdentifier, _secsGemImplUsingFabLink.CarrierProcessingLocation, open),
          CancellationToken.None).ConfigureAwait(false);
      if (result.Acknowledge)
      {
        Utils.ReportProgress("Awaiting that the slot map has been read ...");
      }
      else
      {
        FablinkResponseModelErrorHandler(result.ErrorList, "CarrierDoorStatusAsync");
      }
      return result.Acknowledge;
    }

    public async Task<bool> ReadAndSendSlotMapAsync(List<string> slotList)
    {
      List<SlotState> secsGemSlotMapSlotStates = new List<SlotState>();

      for (int i = 0; i < slotList.Count; i++)
      {
        // A null or empty sensor entry becomes Empty and any other value becomes Correctly, so
        // ["W1", "", "W3"] gives Correctly, Empty, Correctly.
        var _secsGemSlotState = string.IsNullOrEmpty(slotList[i]) ? SlotState.Empty : SlotState.Correctly;
        secsGemSlotMapSlotStates.Add(_secsGemSlotState);
      }

      // To verify if slot sensors did not read another state than the states received from the host
      // with ContentMap and SlotMap in the BindRequest and in the CarrierNotificationRequest.
      if (_secsGemSlotMapSlotStates == null)
      {
        _secsGemSlotMapSlotStates = secsGemSlotMapSlotStates;
      }
      else if (!_secsGemSlotMapSlotStates.SequenceEqual(secsGemSlotMapSlotStates))
      {
        Utils.ReportError(new SecsGemUsingFablinkException(
          "Slot map slot states did not match within the slot sensor's slot states !",
          Helper.ApplicationErrors.Unknown));
        // Cleared on mismatch so the next call sends its own reading unchecked; a host map is used
        // for one comparison in every case.
        _secsGemSlotMapSlotStates = null;
        return false;
      }      

      SlotMapReadResult result = await _fabLinkCarrierManager.SlotMapReadAsync(
          new SlotMapReadArguments(_secsGemImplUsingFabLink.CarrierIdentifier,
              _secsGemImplUsingFabLink.LoadPortIdentifier, _secsGemSlotMapSlotStates),
          CancellationToken.None).ConfigureAwait(false);
      // Cleared after sending, whether or not the host acknowledged.
      _secsGemSlotMapSlotStates = null;
      if (!result.Acknowledge)
      {
        FablinkResponseModelErrorHandler(result.ErrorList, "SlotMapReadAsync");
      }
      // The state is copied even when the call was not acknowledged; a slot map state outside
      // these four throws ArgumentOutOfRangeException instead of returning.
      switch (result.SlotMapState)
      {
        case CarrierSlotMapState.NotRead:
          Utils.ReportProgress("Slot map state is still 'Not Read' - please try reading slot map again ...");
          _secsGemImplUsingFabLink.CurrentCarrierSlotMapState = CarrierManagementSlotMapState.NotRead;
          break;
        case CarrierSlotMapState.WaitingForHost:
          Utils.ReportProgress("Slot map state is 'Waiting for host' => awaiting ProceedWithCarrier or CancelCarrier from host ...");
          _secsGemImplUsingFabLink.CurrentCarrierSlotMapState = CarrierManagementSlotMapState.WaitingForHost;
          break;
        case CarrierSlotMapState.VerificationOk:
          Utils.ReportProgress("Load-LoadPort should be 'Ready to Load'. Carrier is ready for process now. Awaiting process job from host ...");
          _secsGemImplUsingFabLink.CurrentCarrierSlotMapState = CarrierManagementSlotMapState.VerificationOk;
          break;
        case CarrierSlotMapState.VerificationFailed:
          Utils.ReportProgress("Load-LoadPort should be 'Ready To Load'. Carrier moved to Unload-LoadPort. Awaiting PRESENT sensor switched to true in unload port ...");
          _secsGemImplUsingFabLink.CurrentCarrierSlotMapState = CarrierManagementSlotMapState.VerificationFailed;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      return result.Acknowledge;
    }

    /// <summary>
    /// Reports the carrier at the processing location first, then clears the load port sensors by
    /// sending present and placed as false.
    /// </summary>
    public async Task<bool> CarrierMovedToTesterAsync()
    {
      Utils.ReportProgress("Calling CarrierLocationChangedAsync...");
      CarrierLocationChangeResult carrierLocationChangedResult = await _fabLinkCarrierManager.CarrierLocationChangedAsync(
          new CarrierLocationChangeArguments(_secsGemImplUsingFabLink.CarrierIdentifier, _secsGemImplUsingFabLink.CarrierProcessingLocation),
          CancellationToken.None).ConfigureAwait(false);

      if (carrierLocationChangedResult.Acknowledge)
      {
        Utils.ReportProgress("Finished CarrierLocationChangedAsync succesfully...");
        Utils.ReportProgress("Calling LoadPortSensorsChangedAsync...");
        LoadPortSensorsChangedResult result = await _fabLinkCarrierManager.LoadPortSensorsChangedAsync(
             new LoadPortSensorsChangedArguments(_secsGemImplUsingFabLink.LoadPortIdentifier,
                  present: false, placed: false,
                  _secsGemImplUsingFabLink.LoadportAccessMode), CancellationToken.None).ConfigureAwait(false);
        if (result.Acknowledge)
        {
          Utils.ReportProgress("Finished LoadPortSensorsChangedAsync successfully...");
          Utils.ReportProgress("Load port transfer state should be 'Ready To Load' ...");
          // This class only ever assigns true here; CarrierMovedToUnloadPositionAsync reads it to
          // choose the unload port over the load port.
          _secsGemImplUsingFabLink.IsLoadingProcessCompleted = result.Acknowledge;
        }
        else
        {
          FablinkResponseModelErrorHandler(result.ErrorList, "LoadPortSensorsChangedAsync");
        }
        return result.Acknowledge;
      }
      else
      {
        FablinkResponseModelErrorHandler(carrierLocationChangedResult.ErrorList, "CarrierLocationChangedAsync");
      }
      return carrierLocationChangedResult.Acknowledge;
    }

    /// <summary>
    /// Reports processing start for the stored carrier identifier; no shared state changes.
    /// </summary>
    public async Task<bool> CarrierProcessingStartedAsync()
    {
      CarrierProcessingResult result = await _fabLinkCarrierManager.CarrierProcessingAsync(
          CarrierProcessingArguments.ProcessStarted(_secsGemImplUsingFabLink.CarrierIdentifier),
          CancellationToken.None).ConfigureAwait(false);
      if (result.Acknowledge)
      {
        Utils.ReportProgress("Processing started automatically. Awaiting processing finished ...");
      }
      else
      {
        FablinkResponseModelErrorHandler(result.ErrorList, "CarrierProcessingAsync");
      }
      return result.Acknowledge;
    }

    /// <summary>
    /// Sends processing finished, door closed and move to the unload location in that order,
    /// stopping at the first refusal.
    /// </summary>
    public async Task<bool> CarrierProcessingFinishedAsync()
    {
      CarrierProcessingResult result = await _fabLinkCarrierManager.CarrierProcessingAsync(
          CarrierProcessingArguments.ProcessFinishedSuccessful(_secsGemImplUsingFabLink.CarrierIdentifier),
          CancellationToken.None).ConfigureAwait(false);

      if (result.Acknowledge)
      {
        CarrierDoorStatusResult carrierDoorStatusResult = await _fabLinkCarrierManager.CarrierDoorStatusAsync(
            new CarrierDoorStatusArguments(_secsGemImplUsingFabLink.CarrierIdentifier, _secsGemImplUsingFabLink.CarrierProcessingLocation, opened: false),
            CancellationToken.None).ConfigureAwait(false);

        if (carrierDoorStatusResult.Acknowledge)
        {
          // Uses the same unload location at which CarrierMovedToUnloadPositionAsync later reports
          // the unclamp.
          CarrierLocationChangeResult carrierLocationChangeResult = await _fabLinkCarrierManager.CarrierLocationChangedAsync(
              new CarrierLocationChangeArguments(_secsGemImplUsingFabLink.CarrierIdentifier, _secsGemImplUsingFabLink.CarrierUnloadLocation),
              CancellationToken.None).ConfigureAwait(false);

          if (carrierLocationChangeResult.Acknowledge)
          {
            Utils.ReportProgress($"{_secsGemImplUsingFabLink.CarrierProcessingLocation} location is free now. Awaiting that the carrier arrives the Unload-LoadPort ...");
            // The identifier moves to the unload port's field and is cleared, so the next bind or
            // notification starts fresh and CarrierMovedToClampedAsync skips its comparison until
            // the host names a carrier again.
            _secsGemImplUsingFabLink.UnloadPortCarrierIdentifier = _secsGemImplUsingFabLink.CarrierIdentifier;
            _secsGemImplUsingFabLink.CarrierIdentifier = null;
          }
          else
          {
            FablinkResponseModelErrorHandler(carrierLocationChangeResult.ErrorList, "CarrierLocationChangedAsync");
          }
          return carrierLocationChangeResult.Acknowledge;
        }
        else
        {
          FablinkResponseModelErrorHandler(carrierDoorStatusResult.ErrorList, "CarrierDoorStatusAsync");
        }
        return carrierDoorStatusResult.Acknowledge;
      }
      else
      {
        FablinkResponseModelErrorHandler(result.ErrorList, "CarrierProcessingAsync");
      }
      return result.Acknowledge;
    }

    public async Task<bool> CarrierMovedToUnloadPositionAsync()
    {
      // After a successful CarrierMovedToTesterAsync the unclamp and sensor report go to port 2;
      // before that they go to port 1.
      byte loadportIdentifier = _secsGemImplUsingFabLink.IsLoadingProcessCompleted ?
          _secsGemImplUsingFabLink.UnloadPortIdentifier : _secsGemImplUsingFabLink.LoadPortIdentifier;
      CarrierClampedResult carrierClampedResult = await _fabLinkCarrierManager.CarrierClampedAsync(
          new CarrierClampedArguments(loadportIdentifier, _secsGemImplUsingFabLink.CarrierUnloadLocation, clamped: false),
          CancellationToken.None).ConfigureAwait(false);

      if (carrierClampedResult.Acknowledge)
      {
        // Once the carrier is unclamped at the unload location, both present and placed are
        // reported true on the chosen port.
        LoadPortSensorsChangedResult result = await _fabLinkCarrierManager.LoadPortSensorsChangedAsync(
            new LoadPortSensorsChangedArguments(loadportIdentifier, present: true, placed: true,
                _secsGemImplUsingFabLink.LoadportAccessMode), CancellationToken.None).ConfigureAwait(false);
        if (result.Acknowledge)
        {
          Utils.ReportProgress("Unload-Loadport should be 'Ready To Unload'. Awaiting that the carrier has been removed from the tool ...");
        }
        else
        {
          FablinkResponseModelErrorHandler(result.ErrorList, "LoadPortSensorsChangedAsync");
        }
        return result.Acknowledge;
      }
      else
      {
        FablinkResponseModelErrorHandler(carrierClampedResult.ErrorList, "CarrierClampedAsync");
      }
      return carrierClampedResult.Acknowledge;
    }

    /// <summary>
    /// Always addresses the unload port: material availability off first, then both sensors false;
    /// the access mode sent is the one stored for the load port.
    /// </summary>
    public async Task<bool> UnloadPortCarrierRemovedAsync()
    {
      MaterialAvailabilityChangedResult setMaterialAvailabilityResult =
          await _fabLinkCarrierManager.MaterialAvailabilityChangedAsync(
              new MaterialAvailabilityChangedArguments(false, _secsGemImplUsingFabLink.UnloadPortIdentifier),
              CancellationToken.None).ConfigureAwait(false);

      if (setMaterialAvailabilityResult.Acknowledge)
      {
        LoadPortSensorsChangedResult result = await _fabLinkCarrierManager.LoadPortSensorsChangedAsync(
            new LoadPortSensorsChangedArguments(_secsGemImplUsingFabLink.UnloadPortIdentifier, present: false, placed: false,
                _secsGemImplUsingFabLink.LoadportAccessMode), CancellationToken.None).ConfigureAwait(false);
        if (result.Acknowledge)
        {
          Utils.ReportProgress("The carrier has been removed from the tool. The Unload-LoadPort should be 'Ready To Load'.");
        }
        else
        {
          FablinkResponseModelErrorHandler(result.ErrorList, "LoadPortSensorsChangedAsync");
        }
        return result.Acknowledge;
      }
      else
      {
        FablinkResponseModelErrorHandler(setMaterialAvailabilityResult.ErrorList, "MaterialAvailabilityChangedAsync");
      }
      return setMaterialAvailabilityResult.Acknowledge;
    }
    #endregion
  }
}
