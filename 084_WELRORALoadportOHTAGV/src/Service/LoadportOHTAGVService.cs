/*
 * Drives a loadport over a framed JSON protocol and reports carrier events to an optional SECS/GEM
 * host interface. InitializeLoadport must run first: it builds the loadport's groups, hooks
 * compartment presence events and registers the receive and online-state callbacks with the device
 * communicator. Incoming frames flow from OnReceiveMessaged through Receive and ParseMessage into
 * the groups, and ParseMessage then raises host notifications from the resulting cycle and
 * compartment state. Motion commands go out through Send and block in MoveMagazineToCompartment
 * until the part's done event, a timeout or cancellation. Load waits for the host's carrier-id
 * decision, which arrives through OnCurrentCarrierManagementStateChanged and a shared wait handle,
 * and then either continues to the leadframe loader or returns the carrier to the unload position.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.Loadport_OHT_AGV.GroupsAndParts;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.LoadportProtocol;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using WELRORA.SigmaInterfaces;
using System.Windows;
using WELRORA.ApplicationService.Models;
using JSONFormatter = WELRORA.NuGet.LoadportProtocol.JSONFormatter;
using Header = WELRORA.NuGet.LoadportProtocol.Header;

namespace WELRORA.Loadport_OHT_AGV.Service
{
    public class LoadportOHTAGVService : ILoadportOHTAGVService
    {
        /// <summary>
        /// Compared with the host's ControlState string; host notifications are made only when the
        /// two are equal.
        /// </summary>
        private const string _onlineRemote = "OnlineRemote";
        /// <summary>
        /// May be null when no host is attached, so every use below is guarded by a null check or
        /// the null-conditional operator.
        /// </summary>
        private ISecsGemUsingFablinkServiceUI _secsGemUsingFablinkServiceUI;
        private ISystemStateManager _systemStateManager;
        private Loadport_OHT_AGV.Models.Loadport _loadport;
        private Window _systemSafeWizardView;
        /// <summary>
        /// Token from initialization, kept separate from the per-call tokens; it governs the 10 s
        /// delay before the leadframe loader move, substrate removal reporting and the scheduling
        /// of receive tasks.
        /// </summary>
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Builds and wires the loadport before any traffic arrives. The order matters: Cycle is
        /// created before E84 because E84 takes Cycle and PLC, and the receive and online-state
        /// callbacks are registered before the communicator's Initialize, so frames and state
        /// changes raised as it starts already have handlers.
        /// </summary>
        public void InitializeLoadport(ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUI, ISystemStateManager systemStateManager, Loadport loadport, LoadportServiceSettings loadportConfigModel, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _secsGemUsingFablinkServiceUI = secsGemUsingFablinkServiceUI; // allowed to be null
            // The host calls back into OnCurrentCarrierManagementStateChanged, which releases the
            // wait in Load.
            _secsGemUsingFablinkServiceUI?.RegisterCurrentCarrierManagementState(OnCurrentCarrierManagementStateChanged);
            _loadport = loadport;

            _loadport._watchDogPeriod = loadportConfigModel.WatchDogPeriod;

            _loadport.PLC = new GroupPLC(this);
            _loadport.Cycle = new CompartmentCycle(
                loadportConfigModel.MaxWaitTimeLoading,
                loadportConfigModel.MaxWaitTimeUnloading,
                loadportConfigModel.MaxWaitTimeMoveToLoad,
                loadportConfigModel.LoadCycleBeltOffDelay,
                loadportConfigModel.LoadCycleBeltOffTimeout
            );

            // *** workaround User setup *** ///
            _loadport.E84 = new GroupE84(this, _loadport.Cycle, _loadport.PLC, _loadport.PC, "E84");
            _loadport.E84.Initialize();
            _loadport.StressTest = new GroupStressTest(this);

            // Removing before adding keeps exactly one subscription when this method runs again on
            // the same loadport.
            _loadport.Load.PropertyChanged -= CompartmentLoad_PropertyChanged;
            _loadport.Load.PropertyChanged += CompartmentLoad_PropertyChanged;

            _loadport.Unload.PropertyChanged -= CompartmentUnload_PropertyChanged;
            _loadport.Unload.PropertyChanged += CompartmentUnload_PropertyChanged;
            // *** workaround User setup *** ///

            _loadport._communicatorToDevice = loadport._communicatorToDevice;
            // Frames received from the device go through OnReceiveMessaged, then Receive, then
            // ParseMessage.
            _loadport._communicatorToDevice.RegisterAsyncReceiver(OnReceiveMessaged);
            _loadport._communicatorToDevice.RegisterOnlineState(OnlineStateChanged);
            _loadport._communicatorToDevice.Initialize(cancellationToken);
            _systemStateManager = systemStateManager;
        }

        /// <summary>
        /// Reacts only to MagazinePresent changes on the load compartment and copies that value
        /// into ReadyForLoading, so a magazine leaving also clears it.
        /// </summary>
        private void CompartmentLoad_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CompartmentLoad.MagazinePresent))
            {
                var compartmentLoad = sender as CompartmentLoad;

                if (compartmentLoad != null)
                {
                    _loadport.ReadyForLoading = compartmentLoad.MagazinePresent;

                    CheckCompartmentLoadMagazinePresent();
                }
            }
        }

        /// <summary>
        /// Re-arms the decenter stage when a magazine sits in the load compartment.
        /// IsMagazineDecentered is cleared so that the Cycle branch of ParseMessage can report
        /// clamping once more for this magazine. It is called from the presence event and after
        /// each unload move, so a magazine that arrived during an unload is still reported.
        /// </summary>
        private void CheckCompartmentLoadMagazinePresent()
        {
            if (_loadport.Load.MagazinePresent == true)
            {
                _loadport.Cycle.LoadToDecenter.ReadyToLoad(true);
                _loadport.IsMagazineDecentered = false;

                if (_secsGemUsingFablinkServiceUI != null)
                {
                    // The host is told about the new carrier only when the loading tracker module
                    // is not blocked and the host is in remote control. The call blocks until the
                    // async report completes, and a false result becomes an exception.
                    if (_secsGemUsingFablinkServiceUI.GetModuleServiceState(EPTTrackerModule.LoadingModuleEPTTracker) != EPTTrackerModuleState.Blocked)
                    {
                        if (_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.ControlState == _onlineRemote)
                        {
                            if (_secsGemUsingFablinkServiceUI.LoadPortCarrierPresentAsync().GetAwaiter().GetResult() == false)
                            {
                                throw new LoadportException("An error occured while calling LoadPortCarrierPresentAsync", ApplicationErrors.Unspecified);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the transition to MagazineNotPresent == false, meaning a magazine is present at
        /// unload, sets ReadyForLoading; the opposite transition leaves the flag unchanged.
        /// </summary>
        private void CompartmentUnload_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CompartmentUnload.MagazineNotPresent))
            {
                var compartmentUnload = sender as CompartmentUnload;

                if (compartmentUnload != null)
                {
                    if (compartmentUnload.MagazineNotPresent == false)
                    {
                        _loadport.ReadyForLoading = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a full load. Flags are cleared, a fresh manual-reset handle is created for the
        /// host's carrier-id decision, and LoadToDecenter blocks until the magazine reaches
        /// decenter. After that the method returns quickly, and the move to the leadframe loader,
        /// when allowed, continues on a background task.
        /// </summary>
        public void Load(CancellationToken cancellationToken)
        {
            _loadport.ReadyForLeadframeLoaderProcessing = false;
            _loadport.ReadyForLoading = false;
            _loadport.IsCarrierIdValid = false;
            // A new handle per load means a Set left over from an earlier carrier cannot release
            // this wait.
            _loadport._isProceedWithCarrierId = new EventWaitHandle(false, EventResetMode.ManualReset);

            LoadToDecenter(cancellationToken);

            if (_secsGemUsingFablinkServiceUI != null)
            {
                if (_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.ControlState == _onlineRemote)
                {                    
                    // Up to 60 s for OnCurrentCarrierManagementStateChanged. CarrierIdConfirmed
                    // sets IsCarrierIdValid before signalling, so this branch is taken.
                    // ReadyToUnload signals without setting the flag, and both that case and a
                    // timeout take the else branch and return the carrier.
                    if (_loadport._isProceedWithCarrierId.WaitOne(TimeSpan.FromSeconds(60)) == true &&
                        _loadport.IsCarrierIdValid == true)
                    {
                        _loadport.ReadyForLeadframeLoaderProcessing = true;

                        // The caller is not blocked by the leadframe loader move. The delay is cut
                        // short by the initialization token, while the move itself uses this
                        // call's token. Failures inside the task are caught and only reported, and
                        // ReadyForLeadframeLoaderProcessing is cleared.
                        Task.Run(() =>
                        {
                            // warten, da Ladungsträger bis zur Unload-Position fährt,
                            // die Ankunftsmeldung über den E84-Channel geht ...
                            if (_cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(10)) == false)
                            {
                                Utils.ReportProgress("Calling LoadToLeadframeLoader for moving to leadframe loader ...");

                                try
                                {
                                    LoadToLeadframeLoader(cancellationToken);
                                }
                                catch (Exception ex)
                                {
                                    _loadport.ReadyForLeadframeLoaderProcessing = false;

                                    Utils.ReportProgress($"LoadToLeadframeLoader failed: {ex.Message}");
                                }
                            }
                        });                        
                    }
                    else
                    {
                        Utils.ReportProgress("Carrier id is not valid and move to unload position ...");

                        _loadport.ReadyForLeadframeLoaderProcessing = false;

                        // Synchronous. It blocks Load until the carrier is back at the unload
                        // position and can throw to the caller.
                        UnloadFromDecenter(cancellationToken);
                    }

                    // Leaves the handle unsignalled after the decision has been consumed.
                    _loadport._isProceedWithCarrierId.Reset();
                }
                else
                {
                    // assume that this state "_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.ControlState == _onlineRemote" is valid on every customer site

                    // no host ready -> no carrier id required at this time for SigmaLink. 
                    // forward to leadframe loader processing ...
                    _loadport.ReadyForLeadframeLoaderProcessing = true;

                    // Same delayed background move as the remote-control path, used here because
                    // no carrier-id confirmation is awaited.
                    Task.Run(() =>
                    {
                        // warten, da Ladungsträger bis zur Unload-Position fährt,
                        // die Ankunftsmeldung über den E84-Channel geht ...
                        if (_cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(10)) == false)
                        {
                            Utils.ReportProgress("Calling LoadToLeadframeLoader for moving to leadframe loader ...");

                            try
                            {
                                LoadToLeadframeLoader(cancellationToken);
                            }
                            catch (Exception ex)
                            {
                                _loadport.ReadyForLeadframeLoaderProcessing = false;

                                Utils.ReportProgress($"LoadToLeadframeLoader failed: {ex.Message}");
                            }
                        }
                    });
                }
            }
            else
            {
                // no host -> continue to move to leadframe loader ...

                _loadport.ReadyForLeadframeLoaderProcessing = true;

                // Without a host the carrier also continues after the same 10 s delay.
                Task.Run(() =>
                {
                    // warten, da Ladungsträger bis zur Unload-Position fährt,
                    // die Ankunftsmeldung über den E84-Channel geht ...
                    if (_cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(10)) == false)
                    {
                        Utils.ReportProgress("Calling LoadToLeadframeLoader for moving to leadframe loader ...");

                        try
                        {
                            LoadToLeadframeLoader(cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            _loadport.ReadyForLeadframeLoaderProcessing = false;

                            Utils.ReportProgress($"LoadToLeadframeLoader failed: {ex.Message}");
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Fails fast with CycleNotReady when the decenter cycle is not ready, clearing
        /// ReadyForLeadframeLoaderProcessing first so observers do not see a stale ready state.
        /// Otherwise it blocks until the move finishes.
        /// </summary>
        public void LoadToDecenter(CancellationToken cancellationToken)
        {
            if (_loadport.Cycle.LoadToDecenter.Ready == false)
            {
                _loadport.ReadyForLeadframeLoaderProcessing = false;

                throw new LoadportException($"Cannot move magazine to decenter because 'LoadToDecenter' is not ready", ApplicationErrors.CycleNotReady);
            }

            Utils.ReportProgress("Carrier moves to decenter position...");

            MoveMagazineToCompartment(_loadport.Cycle.LoadToDecenter, nameof(CompartmentCycle.LoadToDecenter), "Decenter", cancellationToken);
        }

        /// <summary>
        /// Checks readiness here and again inside MoveMagazineToCompartment; both checks throw the
        /// same error code.
        /// </summary>
        public void LoadToLeadframeLoader(CancellationToken cancellationToken)
        {
            if (_loadport.Cycle.LoadToLeadframeLoader.Ready == false)
            {
                throw new LoadportException($"Cannot move magazine to leadframe loader because 'LoadToLeadframeLoader' is not ready", ApplicationErrors.CycleNotReady);
            }

            Utils.ReportProgress("Carrier moves to leadframe loader...");

            MoveMagazineToCompartment(_loadport.Cycle.LoadToLeadframeLoader, nameof(CompartmentCycle.LoadToLeadframeLoader), "Leadframe loader", cancellationToken);
        }

        /// <summary>
        /// Starts one cycle on the device and waits for it. The partName string is sent as the
        /// cycle key, so it must match the device's cycle name. maxWaitTime is read in seconds;
        /// with MaxWaitTime 30 the wait lasts at most 30 s. Wait index 0 (done) returns normally,
        /// and the other two outcomes throw.
        /// </summary>
        public void MoveMagazineToCompartment(PartCycleState part, string partName, string destination, CancellationToken cancellationToken)
        {
            if (part.Ready == false)
            {
                throw new LoadportException($"Cannot move magazine to '{destination}' because '{partName}' is not ready", ApplicationErrors.CycleNotReady);
            }

            // Resetting before the start command means a done signal from the previous run cannot
            // end this wait at once.
            part.DoneEvent.Reset();

            Send(JSONFormatter.MkMessage("Cycle", partName, "Start"));

            var maxWaitTime = part.MaxWaitTime;
   
            // The array order decides the indices: 0 is DoneEvent and 1 is cancellation. If both
            // are signalled, WaitAny reports the lower index, so done wins.
            var eventIndex = WaitHandle.WaitAny(new List<WaitHandle> { part.DoneEvent, cancellationToken.WaitHandle }.ToArray(), TimeSpan.FromSeconds(maxWaitTime));

            switch (eventIndex)
            {
                case WaitHandle.WaitTimeout:
                    var exception = new LoadportException($"Moving a magazine to '{destination}' on the loadport timed out after {maxWaitTime} [s]", ApplicationErrors.TimeoutMovingMagazine);

                    throw exception;

                case 1: // cancellationToken.WaitHandle
                    exception = new LoadportException($"Moving a magazine to '{destination}' on the loadport cancelled", ApplicationErrors.MovingMagazineHadBeenCancelled);

                    throw exception;
            }
        }

        /// <summary>
        /// Acts only when unsafe is true. On a pool thread it sets the LoadPortSafety
        /// scheduled-downtime substate, brings the loadport's own safety view to the front through
        /// its dispatcher, and then shows a modal window built from that view's content, data
        /// context, sizing, style and title.
        /// </summary>
        public async Task NotifyUnsafe(bool @unsafe)
        {
            if (@unsafe)
            {
                await Task.Run(() =>
                {
                    _systemStateManager?.SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime.LoadPortSafety);

                    if (_loadport.systemSafeWizardView != null)
                    {
                        _loadport.systemSafeWizardView.Dispatcher.Invoke(() =>
                        {
                            if (_loadport.systemSafeWizardView.WindowState == WindowState.Minimized)
                            {
                                _loadport.systemSafeWizardView.WindowState = WindowState.Normal;
                            }

                            _loadport.systemSafeWizardView.Activate();
                        });
                    }

                    // Without the loadport's safety view there is no content to show a modal copy of.
                    if (_loadport.systemSafeWizardView == null)
                        return;

                    WELRORA.UtilsManaged.WpfControlExtensions.Invoke(() =>
                    {
                        // This modal copy can be closed only after a safety reset; see
                        // SystemSafeWizardView_Closing.
                        _systemSafeWizardView = new Window
                        {
                            Content = _loadport.systemSafeWizardView.Content,
                            DataContext = _loadport.systemSafeWizardView.DataContext,
                            SizeToContent = _loadport.systemSafeWizardView.SizeToContent,
                            Style = _loadport.systemSafeWizardView.Style,
                            Title = _loadport.systemSafeWizardView.Title,
                        };
                        _systemSafeWizardView.Closing += SystemSafeWizardView_Closing;
                        _systemSafeWizardView.Closed += SystemSafeWizardView_Closed;

                        // Shown modally inside the UI invoke, so the pool task started above stays
                        // busy until the window closes.
                        UtilsParentWindowTracking.WrapAroundShowDialogWindow(_systemSafeWizardView);
                    });
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Host callback that maps carrier-management states onto Load's wait. Only
        /// CarrierIdConfirmed marks the id as valid. ReadyToUnload releases Load's wait without
        /// that flag, so Load returns the carrier. Empty and any state not listed leave everything
        /// unchanged. An empty response is always returned.
        /// </summary>
        private CurrentCarrierManagementStateResponse OnCurrentCarrierManagementStateChanged(CurrentCarrierManagementStateRequest currentCarrierManagementStateRequest)
        {
            switch (currentCarrierManagementStateRequest.State)
            {
                case CarrierManagementState.CarrierIdRead:
                    {
                        Utils.ReportProgress("CarrierManagementState is CarrierIdRead ...");
                    }

                    break;

                case CarrierManagementState.CarrierIdConfirmed:
                    {
                        Utils.ReportProgress("Carrier id is valid and move to leadframe loader ...");

                        _loadport.IsCarrierIdValid = true;
                        _loadport._isProceedWithCarrierId.Set();
                    }

                    break;

                case CarrierManagementState.ReadyToUnload:
                    {
                        Utils.ReportProgress("Load-LoadPort should be 'Ready To Load'. Awaiting that carrier arrives unload port ...");

                        _loadport._isProceedWithCarrierId.Set();
                    }

                    break;

                case CarrierManagementState.Empty: // startup
                    {
                    }

                    break;

            }

            CurrentCarrierManagementStateResponse currentCarrierManagementStateResponse = new CurrentCarrierManagementStateResponse();

            return currentCarrierManagementStateResponse;
        }

        /// <summary>
        /// Tracks the device connection. On connect it re-attaches the load presence handler,
        /// creates the watchdog timer once, requests PLC info and full status, and pushes the belt
        /// settings. On disconnect it detaches the handler, disposes the timer and clears the
        /// host's online flag.
        /// </summary>
        public void OnlineStateChanged(bool newState)
        {
            _loadport.Connected = newState;

            if (_loadport.Connected)
            {
                // Load-Presence-event aktivieren
                _loadport.Load.PropertyChanged -= CompartmentLoad_PropertyChanged;
                _loadport.Load.PropertyChanged += CompartmentLoad_PropertyChanged;
                if (_loadport._watchDogPeriod != 0)
                {
                    if (_loadport._watchdogTimer == null)
                    {
                        // A Timer built with only a callback has infinite due time and period, so
                        // it does not fire until Send calls Change. Because each Send restarts it,
                        // a watchdog frame goes out only after _watchDogPeriod seconds with no
                        // other traffic.
                        _loadport._watchdogTimer = new Timer(o =>
                        {
                            SendWatchdogMessage();
                        });
                    }

                    Send(JSONFormatter.MkMessage("PLC", "Info", "Get"));
                    Send(JSONFormatter.MkMessage("PLC", "GetAllStatus"));

                    // The settings are scaled by 1000 and rounded to an integer, so 1.5 is sent as
                    // 1500 and 0.2504 as 250.
                    Send(JSONFormatter.MkMessage("Cycle", "Load", "BeltOffDelay", (int)Math.Round(1000.0 * _loadport.Cycle.Load.BeltOffDelay)));
                    Send(JSONFormatter.MkMessage("Cycle", "Load", "BeltOffTimeout", (int)Math.Round(1000.0 * _loadport.Cycle.Load.BeltOffTimeout)));
                }

                if (_secsGemUsingFablinkServiceUI != null)
                {
                    if (_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink != null)
                    {
                        _secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.IsLoadportOnline = true;
                    }
                }
            }
            else
            {
                // Load-Presence-event deaktivieren      
                _loadport.Load.PropertyChanged -= CompartmentLoad_PropertyChanged;

                if(_loadport._watchdogTimer != null)
                {
                    // Disposed and nulled so the next connect creates a fresh timer, and so Send's
                    // null-conditional Change skips it while the device is offline.
                    _loadport._watchdogTimer.Dispose();
                    _loadport._watchdogTimer = null;
                }

                if (_secsGemUsingFablinkServiceUI != null)
                {
                    if (_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink != null)
                    {
                        _secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.IsLoadportOnline = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adapter for the communicator's online-state callback; it unwraps the flag and returns an
        /// empty response.
        /// </summary>
        public OnlineStateResponse OnlineStateChanged(OnlineStateRequest onlineStateRequest)
        {
            OnlineStateChanged(onlineStateRequest.OnlineState);

            return new OnlineStateResponse();
        }

        /// <summary>
        /// Routes each top-level key of one JSON object to the matching group parser, in the
        /// object's order. An unknown key throws ProtocolIssueNoSuchKey, which leaves keys already
        /// handled applied and skips the rest. Malformed JSON throws from JObject.Parse before any
        /// group is touched.
        /// </summary>
        public void ParseMessage(string jsonString)
        {
            var json = JObject.Parse(jsonString);

            foreach (var entry in json)
            {
                switch (entry.Key)
                {
                    case "Belt":
                        {
                            _loadport.Belt.ParseMessage(entry.Value.ToObject<JObject>());
                        }
                        break;

                    case "Load":
                        {
                            _loadport.Load.ParseMessage(entry.Value.ToObject<JObject>());
                        }
                        break;

                    case "Unload":
                        {
                            _loadport.Unload.ParseMessage(entry.Value.ToObject<JObject>());

                            // IsMagazineUnloadedFromLeadframeLoader is set by a successful
                            // UnloadFromLeadframeLoader. It is cleared before the host calls, so
                            // later Unload updates in the same state do not report the removal a
                            // second time.
                            if (_loadport.Cycle.UnloadFromLeadframeLoader.Done == true &&
                                _loadport.Unload.MagazineNotPresent == true &&
                                _loadport.IsMagazineUnloadedFromLeadframeLoader == true)
                            {
                                _loadport.IsMagazineUnloadedFromLeadframeLoader = false;

                                if (_secsGemUsingFablinkServiceUI != null)
                                {
                                    if (_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.ControlState == _onlineRemote)
                                    {
                                        // Substrate removal is reported before carrier removal.
                                        // Each call blocks until its task completes, and a false
                                        // result throws, which ends parsing of the remaining keys.
                                        if (_secsGemUsingFablinkServiceUI.RemoveSubstrateAsync(_cancellationToken).GetAwaiter().GetResult() == false)
                                        {
                                            throw new LoadportException("An error occured while calling RemoveSubstrateAsync", ApplicationErrors.Unspecified);
                                        }

                                        if (_secsGemUsingFablinkServiceUI.UnloadPortCarrierRemovedAsync().GetAwaiter().GetResult() == false)
                                        {
                                            throw new LoadportException("An error occured while calling UnloadPortCarrierRemovedAsync", ApplicationErrors.Unspecified);
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case "Decenter":
                        {
                            _loadport.Decenter.ParseMessage(entry.Value.ToObject<JObject>());
                        }
                        break;

                    case "Center":
                        {
                            _loadport.Center.ParseMessage(entry.Value.ToObject<JObject>());
                        }
                        break;

                    case "PLC":
                        {
                            _loadport.PLC.ParseMessage(entry.Value.ToObject<JObject>());
                        }
                        break;

                    case "PC":
                        {
                            _loadport.PC.ParseMessage(entry.Value.ToObject<JObject>());
                        }
                        break;

                    case "Cycle":
                        {
                            _loadport.Cycle.ParseMessage(entry.Value.ToObject<JObject>());

                            // Raised once per magazine: IsMagazineDecentered latches it until
                            // CheckCompartmentLoadMagazinePresent or the leadframe branch below
                            // clears it. It requires that the decenter cycle is done and that both
                            // the next cycles report ready.
                            if(_loadport.Cycle.LoadToDecenter.Done == true &&
                               _loadport.Cycle.LoadToLeadframeLoader.Ready == true &&   // magazine car further than LoadToDecenter is already possible ...
                               _loadport.Cycle.UnloadFromDecenter.Ready == true &&
                               _loadport.IsMagazineDecentered == false)
                            {
                                _loadport.IsMagazineDecentered = true;

                                if (_secsGemUsingFablinkServiceUI != null)
                                {
                                    if (_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.ControlState == _onlineRemote)
                                    {
                                        if (_secsGemUsingFablinkServiceUI.CarrierMovedToClampedAsync().GetAwaiter().GetResult() == false)
                                        {
                                            throw new LoadportException("An error occured while calling CarrierMovedToClampedAsync", ApplicationErrors.Unspecified);
                                        }
                                    }
                                }
                            }
                            
                            // Latched by IsLeadframeLoaderMagazinePresented, so it runs once.
                            // ReadyForUnloading copies UnloadFromLeadframeLoader.Ready, which this
                            // condition already requires to be true, so ReadyForUnloading becomes
                            // true here.
                            if (_loadport.Cycle.LoadToLeadframeLoader.Done == true &&
                                _loadport.Cycle.UnloadFromLeadframeLoader.Ready == true && 
                                _loadport.Cycle.LoadToDecenter.Ready == true &&
                                _loadport.IsLeadframeLoaderMagazinePresented == false)
                            {
                                _loadport.IsMagazineDecentered = false;

                                _loadport.IsLeadframeLoaderMagazinePresented = true;
                                _loadport.ReadyForUnloading = _loadport.Cycle.UnloadFromLeadframeLoader.Ready;
                            }                            
                        }
                        break;

                    // workaround User Setup ...
                    case "E84":
                        {
                            _loadport.E84.ParseMessage(entry.Value.ToObject<JObject>()); // instanced already ...
                        }
                        break;

                    case "StressTest":
                        {
                            _loadport.StressTest.ParseMessage(entry.Value.ToObject<JObject>());
                        }
                        break;

                    default:
                        throw new LoadportException(entry.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                }
            }
        }

        /// <summary>
        /// Splits one received buffer into frames made of a header followed by a JSON payload of
        /// PayloadLength bytes, and parses each frame in turn. Header.ToHeader advances offset past
        /// the header. A payload that would run past the buffer end throws ProtocolIssue, leaving
        /// earlier frames in the buffer already parsed.
        /// </summary>
        public void Receive(byte[] bytes)
        {
            Trace.WriteLine($">> Loadport.Receive({BitConverter.ToString(bytes).Replace("-", "")})");

            var offset = 0;
            var start = offset;
            var now = DateTime.Now;
            // Measured once per buffer, not per frame, before any parsing.
            _loadport.TimeSinceLastMessageReceived = (now - _loadport._lastTimeMessageReceived).TotalSeconds;
            _loadport._lastTimeMessageReceived = now;

            while (offset < bytes.Length)
            {
                var header = Header.ToHeader(bytes, ref offset);

                var length = (int)header.PayloadLength;
                if (offset + length > bytes.Length)
                {
                    throw new LoadportException($"byte array of size {bytes.Length} cannot hold string of {length} bytes at index {start}", ApplicationErrors.ProtocolIssue);
                }

                var message = JSONFormatter.Encoding.GetString(bytes, offset, length);
                Debug.WriteLine($"OHT message : {message})");

                ParseMessage(message);

                offset += length;

                // Gap detection for logging only. When the last id received is 0, expected is 1
                // and the check is skipped, so the first frame is never reported. For example,
                // last 5 and header 8 give expected 6, missed 2, and the log reads "[6 .. 7]".
                var expectedMessageId = _loadport._lastMessageIdReceived + 1;
                if (expectedMessageId > 1 && expectedMessageId != header.MessageId)
                {
                    var missedMessages = (int)(header.MessageId - expectedMessageId);
                    if (missedMessages > 1)
                    {
                        Debug.WriteLine($"OHT missed {missedMessages} messages ([{expectedMessageId} .. {header.MessageId - 1}])");
                        Debug.WriteLine($"OHT missed message : {message})");
                    }
                    else
                    {
                        Debug.WriteLine($"OHT missed 1 message ({expectedMessageId})");
                        Debug.WriteLine($"OHT missed message : {message})");
                    }
                }

                // Updated after parsing, so when ParseMessage throws, this frame's id is not
                // recorded.
                _loadport._lastMessageIdReceived = header.MessageId;
            }
        }

        /// <summary>
        /// Runs Receive on a long-running task because parsing can block on synchronous host calls.
        /// If the initialization token is already cancelled before the task starts, the task is
        /// cancelled and the await throws. Exceptions from Receive reach the communicator's
        /// awaiting caller.
        /// </summary>
        public async Task<ReceiverResponse> OnReceiveMessaged(ReceiverRequest receiverRequest)
        {
            return await Task.Factory.StartNew(() =>
            {
                Receive(receiverRequest.ReceivedMessage);
                return new ReceiverResponse();
            }, _cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        // read group PLC/Safety/Status, Belt/Presence and E84/Busy to understand the state
        // send PLC/Safety/Reset
        public void ResetSafetyAndContinue()
        {
            // Setting this before anything else lets SystemSafeWizardView_Closing accept the next
            // close of the modal safety window. The window itself is not closed here.
            _loadport._isSafetyTriggered = true;

            _systemStateManager?.SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime.None);
            Send(JSONFormatter.MkMessage("PLC", "Safety", "Reset"));
            // The reset is sent before the continue command, so the device clears safety before it
            // is asked to resume the cycle.
            Send(JSONFormatter.MkMessage("Cycle", "Continue"));
        }

        /// <summary>
        /// Same as ResetSafetyAndContinue but ends the current cycle with Stop instead of resuming
        /// it.
        /// </summary>
        public void ResetSafetyAndStop()
        {
            _loadport._isSafetyTriggered = true;

            _systemStateManager?.SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime.None);
            Send(JSONFormatter.MkMessage("PLC", "Safety", "Reset"));
            Send(JSONFormatter.MkMessage("Cycle", "Stop"));
        }

        /// <summary>
        /// Uses the same encoding that Receive uses to decode payloads.
        /// </summary>
        public void Send(string message)
        {
            Send(JSONFormatter.Encoding.GetBytes(message));
        }

        /// <summary>
        /// Frames a payload with a header holding the next outgoing message id and the payload
        /// length; a null payload yields a header-only frame of length 0. The id is
        /// pre-incremented, so the first frame after a counter of 0 carries id 1. Each send also
        /// pushes the watchdog timer's next firing out by a full period.
        /// </summary>
        public void Send(byte[] message)
        {
            var header = new Header
            {
                MessageId = ++_loadport._lastMessageIdSent,
                PayloadLength = (uint)(message == null ? 0 : message.Length)
            };

            var bytes = new List<byte>();
            bytes.AddRange(header.GetBytes());

            if (message != null)
            {
                bytes.AddRange(message);
            }        
            
            // With no communicator the frame is dropped, but the message id has already been
            // consumed.
            _loadport._communicatorToDevice?.Send(bytes.ToArray());

            _loadport._watchdogTimer?.Change(TimeSpan.FromSeconds(_loadport._watchDogPeriod), TimeSpan.FromSeconds(_loadport._watchDogPeriod));
        }

        /// <summary>
        /// Sends a header-only keep-alive frame. It goes through Send, so it restarts the timer as
        /// well and keeps the watchdog firing periodically while the line is otherwise quiet.
        /// </summary>
        public void SendWatchdogMessage()
        {
            byte[] bytes = null;
            Send(bytes);
        }

        /// <summary>
        /// Refuses to close the modal safety window unless a safety reset was issued first. The
        /// flag is cleared on every attempt, so one reset permits one close. A refused attempt also
        /// clears it, which leaves the next attempt refused until a new reset.
        /// </summary>
        void SystemSafeWizardView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_loadport._isSafetyTriggered == false)
            {
                e.Cancel = true;
            }
            _loadport._isSafetyTriggered = false;
        }

        /// <summary>
        /// Drops the reference so the next NotifyUnsafe builds a new window.
        /// </summary>
        internal virtual void SystemSafeWizardView_Closed(object sender, EventArgs e)
        {
            _systemSafeWizardView = null;
        }

        /// <summary>
        /// Feeds status strings shaped like device reports through ParseMessage, so each group
        /// parser runs without a connected device. Because the Cycle entries are parsed too, the
        /// Cycle branch of ParseMessage can trigger host notifications.
        /// </summary>
        public void Test() // for test puroposes only
        {
            var test = new string[] {
                JSONFormatter.MkMessage("Belt", "Motor", "Move", true),
                JSONFormatter.MkMessage("Belt", "Motor", "GoInwards", true),
                JSONFormatter.MkMessage("Load", "LiftPlatform", "GoUp", true),
                JSONFormatter.MkMessage("Unload", "Platform", "GoOpen", true),
                JSONFormatter.MkMessage("Unload", "Lift", "GoUp", true),

                JSONFormatter.MkMessage("Decenter", "LiftPlatform", "GoUp", true),
                JSONFormatter.MkMessage("Decenter", "Stopper", "GoUp", true),
                JSONFormatter.MkMessage("Decenter", "DecenterCylinder", "GoClose", true),
                JSONFormatter.MkMessage("Decenter", "PositionCylinder", "GoClose", true),

                JSONFormatter.MkMessage("Center", "LiftPlatform", "GoUp", true),
                JSONFormatter.MkMessage("Center", "Stopper", "GoUp", true),
                JSONFormatter.MkMessage("Center", "CenterCylinder", "GoClose", true),

                JSONFormatter.MkMessage("PLC", "GetAllStatus"),
                JSONFormatter.MkMessage("PLC", "Info", "Get"),
                JSONFormatter.MkMessage("PLC", "Safety", "Reset"),

                JSONFormatter.MkMessage("Cycle", "Load", "Start"),
                JSONFormatter.MkMessage("Cycle", "Unload", "Start"),
                JSONFormatter.MkMessage("Cycle", "MoveToLoad", "Start"),
                JSONFormatter.MkMessage("Cycle", "Stop"),
                JSONFormatter.MkMessage("Cycle", "Continue"),

                JSONFormatter.MkMessage("Cycle", "Load", "Start"),
                JSONFormatter.MkMessage("Cycle", "Unload", "Start"),
                JSONFormatter.MkMessage("Cycle", "MoveToLoad", "Start"),
                JSONFormatter.MkMessage("Cycle", "Stop"),
                JSONFormatter.MkMessage("Cycle", "Continue"),

                JSONFormatter.MkMessage("E84", "BUSY", true),
            };

            var test2 = new string[] {
                JSONFormatter.MkMessage("Belt", "MagazinePresent", true),
                JSONFormatter.MkMessage("Belt", "Motor", "Inwards", true),
                JSONFormatter.MkMessage("Load", "LiftPlatform", "Down", true),
                JSONFormatter.MkMessage("Load", "MagazinePresent", true),
                JSONFormatter.MkMessage("Unload", "Platform", "Closed", true),
                JSONFormatter.MkMessage("Unload", "Platform", "Open", true),
                JSONFormatter.MkMessage("Unload", "Lift", "Up", true),
                JSONFormatter.MkMessage("Unload", "Lift", "Down", true),
                JSONFormatter.MkMessage("Unload", "MagazineNotPresent", true),

                JSONFormatter.MkMessage("Decenter", "LiftPlatform", "Down", true),
                JSONFormatter.MkMessage("Decenter", "Stopper", "Down", true),
                JSONFormatter.MkMessage("Decenter", "Stopper", "Up", true),
                JSONFormatter.MkMessage("Decenter", "DecenterCylinder", "Open", true),
                JSONFormatter.MkMessage("Decenter", "PositionCylinder", "Closed", true),
                JSONFormatter.MkMessage("Decenter", "PositionCylinder", "Open", true),
                JSONFormatter.MkMessage("Decenter", "MagazinePresent", true),
                JSONFormatter.MkMessage("Decenter", "MagazineDecentered", true),

                JSONFormatter.MkMessage("Center", "LiftPlatform", "Down", true),
                JSONFormatter.MkMessage("Center", "Stopper", "Down", true),
                JSONFormatter.MkMessage("Center", "Stopper", "Up", true),
                JSONFormatter.MkMessage("Center", "CenterCylinder", "Open", true),
                JSONFormatter.MkMessage("Center", "MagazinePresent", true),
                JSONFormatter.MkMessage("Center", "MagazineCentered", true),

                JSONFormatter.MkMessage("PLC", "ErrorMsg", "<None>"),
                JSONFormatter.MkMessage("PLC", "Info", new Dictionary<string, string>() {
                    {"Name", "loadportApp"},
                    {"Revision", "1.0.0.1"}
                }),
                JSONFormatter.MkMessage("PLC", "Safety", "Ok", true),

                JSONFormatter.MkMessage("Cycle", "Load", "Ready", true),
                JSONFormatter.MkMessage("Cycle", "Load", "Done", true),
                JSONFormatter.MkMessage("Cycle", "Load", "Action", true),
                JSONFormatter.MkMessage("Cycle", "Load", "StateStr", "bla"),
                JSONFormatter.MkMessage("Cycle", "Load", "StateNum", 123),
                JSONFormatter.MkMessage("Cycle", "Unload", "Ready", true),
                JSONFormatter.MkMessage("Cycle", "Unload", "Done", true),
                JSONFormatter.MkMessage("Cycle", "Unload", "Action", true),
                JSONFormatter.MkMessage("Cycle", "Unload", "StateStr", "blabla"),
                JSONFormatter.MkMessage("Cycle", "Unload", "StateNum", 234),
                JSONFormatter.MkMessage("Cycle", "MoveToLoad", "Ready", true),
                JSONFormatter.MkMessage("Cycle", "MoveToLoad", "Done", true),
                JSONFormatter.MkMessage("Cycle", "MoveToLoad", "Action", true),
                JSONFormatter.MkMessage("Cycle", "MoveToLoad", "StateStr", "blablabla"),
                JSONFormatter.MkMessage("Cycle", "MoveToLoad", "StateNum", 456),
            };

            // Each string is parsed as a separate message, so an unknown key stops only the
            // remaining keys of that one string.
            foreach (var I in test2)
            {
                ParseMessage(I);
            }
        }

        /// <summary>
        /// Unloading always starts from the leadframe loader position.
        /// </summary>
        public void Unload(CancellationToken cancellationToken)
        {
            UnloadFromLeadframeLoader(cancellationToken);
        }

        // will move the carrier to the load port from the decenter position
        public void UnloadFromDecenter(CancellationToken cancellationToken)
        {
            if (_loadport.Cycle.UnloadFromDecenter.Ready == false)
            {
                throw new LoadportException($"Cannot move magazine to unload position because 'UnloadFromDecenter' is not ready!", ApplicationErrors.CycleNotReady);
            }

            MoveMagazineToCompartment(_loadport.Cycle.UnloadFromDecenter, nameof(CompartmentCycle.UnloadFromDecenter), "Unload", cancellationToken);

            if (_secsGemUsingFablinkServiceUI != null)
            {
                if (_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.ControlState == _onlineRemote)
                {
                    if (_secsGemUsingFablinkServiceUI.CarrierMovedToUnloadPositionAsync().GetAwaiter().GetResult() == false)
                    {
                        throw new LoadportException("An error occured while calling CarrierMovedToUnloadPositionAsync", ApplicationErrors.Unspecified);
                    }
                }
            }

            CheckCompartmentLoadMagazinePresent();
        }

        // will move the carrier to the load port from the leadframe loader
        public void UnloadFromLeadframeLoader(CancellationToken cancellationToken)
        {
            if (_loadport.Cycle.UnloadFromLeadframeLoader.Ready == false)
            {
                throw new LoadportException($"Cannot move magazine to unload position because 'UnloadFromLeadframeLoader' is not ready!", ApplicationErrors.CycleNotReady);
            }

            MoveMagazineToCompartment(_loadport.Cycle.UnloadFromLeadframeLoader, nameof(CompartmentCycle.UnloadFromLeadframeLoader), "Unload", cancellationToken);

            if (_secsGemUsingFablinkServiceUI != null)
            {
                if (_secsGemUsingFablinkServiceUI.SecsGemImplUsingFabLink.ControlState == _onlineRemote)
                {
                    // workaround ...
                    var result = _secsGemUsingFablinkServiceUI.CarrierMovedToUnloadPositionAsync().GetAwaiter().GetResult();
                    _loadport.IsMagazineUnloadedFromLeadframeLoader = result; // important to reset it accordingly ... cf. CheckForUnloadFromLeadframeLoader for fired "Unload-Presence-Event"

                    if (result == false)
                    {
                        // A false answer has already cleared the flag on the line above, so the
                        // removal report stays disarmed.
                        throw new Exception("An error occured while calling CarrierMovedToUnloadPositionAsync. Unload processing state could not change correctly!");
                    }
                }
                else
                {
                    _loadport.IsMagazineUnloadedFromLeadframeLoader = false;
                }
            }
            else
            {
                _loadport.IsMagazineUnloadedFromLeadframeLoader = false; // important to reset it accordingly ... cf. CheckForUnloadFromLeadframeLoader for fired "Unload-Presence-Event"
            }

            CheckCompartmentLoadMagazinePresent();
        }

        /// <summary>
        /// Waits for a part's ready event without sending anything and without resetting the event,
        /// so a part that is already signalled returns at once. maxWaitTime is in seconds; with 5,
        /// a part that is not ready within 5 s throws TimeoutMovingMagazine, and cancellation
        /// throws MovingMagazineHadBeenCancelled.
        /// </summary>
        public void WaitCycleReady(PartCycleState part, string partName, double maxWaitTime, CancellationToken cancellationToken)
        {
            var eventIndex = WaitHandle.WaitAny(new List<WaitHandle> { part.ReadyEvent, cancellationToken.WaitHandle }.ToArray(), TimeSpan.FromSeconds(maxWaitTime));

            switch (eventIndex)
            {
                case WaitHandle.WaitTimeout:
                    var exception = new LoadportException($"Timeout while waiting for '{partName}' Ready on the loadport after {maxWaitTime} [s]", ApplicationErrors.TimeoutMovingMagazine);

                    throw exception;

                case 1: // cancellationToken.WaitHandle
                    exception = new LoadportException($"waiting for '{partName}' Ready on the loadport was cancelled", ApplicationErrors.MovingMagazineHadBeenCancelled);

                    throw exception;
            }
        }

        /// <summary>
        /// Waits on the Load cycle part of the loadport.
        /// </summary>
        public void WaitMoveMagazineToLeadframeLoaderReady(double maxWaitTime, CancellationToken cancellationToken)
        {
            WaitCycleReady(_loadport.Cycle.Load, nameof(CompartmentCycle.Load), maxWaitTime, cancellationToken);
        }

        /// <summary>
        /// Waits on the MoveToLoad cycle part.
        /// </summary>
        public void WaitMoveMagazineToLoadReady(double maxWaitTime, CancellationToken cancellationToken)
        {
            WaitCycleReady(_loadport.Cycle.MoveToLoad, nameof(CompartmentCycle.MoveToLoad), maxWaitTime, cancellationToken);
        }

        /// <summary>
        /// Waits on the Unload cycle part.
        /// </summary>
        public void WaitMoveMagazineToUnloadReady(double maxWaitTime, CancellationToken cancellationToken)
        {
            WaitCycleReady(_loadport.Cycle.Unload, nameof(CompartmentCycle.Unload), maxWaitTime, cancellationToken);
        }
    }
}
