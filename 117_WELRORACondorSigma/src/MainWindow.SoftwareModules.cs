/*
 * Builds the list of available software modules from the application configuration. Each block
 * checks one configured service, mostly through IsServiceSelected. It resolves that service's UI
 * and view model through SigmaApplicationResolver, which caches them so later calls reuse them. It
 * then registers the view model with AddManualControlViewModel and injects the service into
 * Tester. Fields such as _remoteHost, _secsGemFablinkServiceUi, _loadport,
 * _workholderForLeadframes, _barcodeScanner and _leadframeLoadingAlgorithm carry results from
 * earlier blocks into later ones. The block order therefore matters: SECS/GEM comes before recipe
 * execution and loadport, and loadport and workholder come before the leadframe loader and its
 * loading algorithm.
 */
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using WELRORA.ApplicationService.Models;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.AutoClamperProtocol.ServiceUI;
using WELRORA.CameraManagementService.Models;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.uEyeIds.ServiceUI;
using WELRORA.CameraService.VideoRecorder.ServiceUI;
using WELRORA.CondorSigma.Bootstrapper;
using WELRORA.CondorSigma.Helper;
using WELRORA.CondorSigma.Properties;
using WELRORA.CoreCondorSigma;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
using WELRORA.LeadframeLoadingAlgorithmService.ServiceUI;
using WELRORA.LightCurtain.ServiceUI;
using WELRORA.Loadport_OHT_AGV.ServiceUI;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.Mock.BarcodeScanner.ServiceUI;
using WELRORA.Mock.CameraService.ServiceUI;
using WELRORA.Mock.DigitalIo.ServiceUI;
using WELRORA.Mock.LeadframeWorkholder.ServiceUI;
using WELRORA.Mock.LightCurtain.ServiceUI;
using WELRORA.Mock.SmemaSimpleInlineMachine.ServiceUI;
using WELRORA.Mock.Stacklight.ServiceUI;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.GenericIocContainer.Helper;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainExceptionHandler;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.RecipeExecutionEngine.ServiceUI;
using WELRORA.RemoteService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SemiE10SystemStateManager;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;
using Path = System.IO.Path;

namespace WELRORA.CondorSigma
{
    public sealed partial class MainWindow : IUserRightsEvaluator, IMefCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, IKnownModuleEPTStatus
    {
        /// <summary>
        /// Async only because the mock camera settings load is awaited. Every other step runs
        /// synchronously, and the order of the blocks below is the order in which shared fields get
        /// their values.
        /// </summary>
        private async Task DeclareAvailableSoftwareModules()
        {
            // Clearing first makes every call rebuild the list from scratch. Cached view models
            // are registered again below, and anything no longer selected drops out.
            AvailableSoftwareModuleList.Clear();

            // IsServiceSelected hands back the configuration entry through the out variable. Its
            // Settings object is treated as a JSON token and converted to the service's own
            // settings type.
            if (IsServiceSelected(ServiceIds.MockDigitalIo, out var mockDigitalIo))
            {
                var mockDigitalIoExtensionUi = _digitalIoExtensions.OfType<IMockDigitalIoServiceUi>();
                // A mock provider is only created when none is present yet in
                // _digitalIoExtensions. On a later call the existing one is kept, and only its
                // view model is registered again.
                if (mockDigitalIoExtensionUi == null || mockDigitalIoExtensionUi.Count() == 0)
                {
                    var mockDigitalIoService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMockDigitalIoServiceUi>();
                    var mainLoggerService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainLoggerInterceptor>();
                    var mockDigitalIoSettings = ((JToken)mockDigitalIo.Settings).ToObject<MockDigitalIoServiceSettings>();
                    
                    mockDigitalIoService.Initialize(mockDigitalIoSettings, mainLoggerService);
                    _digitalIoExtensions.Add(mockDigitalIoService);
                    // The whole extension list is passed to Tester, not only the mock, so Tester
                    // receives every digital IO provider collected so far.
                    IEnumerable<IDigitalIOProvider> digitalIoExtensions = _digitalIoExtensions;
                    Tester.InjectDigitalIOExtensions(digitalIoExtensions);
                    SigmaApplicationResolver.ResolveAndInitializeViewModelMockDigitalIoModule(mockDigitalIoService, this);
                }

                // Runs on every call, including calls where creation was skipped, because the list
                // was cleared at the start.
                AddManualControlViewModel(SigmaApplicationResolver.ViewModelMockDigitalIoModule);
            }

            if (IsServiceSelected(ServiceIds.BarcodeScannerLeadframeLoader, out var barcodeScannerLeadframeLoader))
            {
                var barcodeScannerLeadframeLoaderSettings = ((JToken)barcodeScannerLeadframeLoader.Settings).ToObject<BarcodeScannerLeadFrameLoaderServiceSettings>();

                // The view model is created once and cached in the resolver. Its module name comes
                // from the settings, and null settings leave the name null.
                if (SigmaApplicationResolver.ViewModelLeadframeLoaderBarcodeScannerModule == null)
                {
                    SigmaApplicationResolver.ResolveAndInitializeViewModelBarcodeScannerModule(barcodeScannerLeadframeLoaderSettings, this);
                    SigmaApplicationResolver.ViewModelLeadframeLoaderBarcodeScannerModule.ModuleName = barcodeScannerLeadframeLoaderSettings?.ModuleName;
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelLeadframeLoaderBarcodeScannerModule);

                // Only filled when still empty, and the 'as' conversion leaves it null if the
                // service does not implement IBarcodeScanner. The mock full barcode scanner block
                // further down overwrites this field unconditionally.
                if (_barcodeScanner == null)
                {
                    _barcodeScanner = SigmaApplicationResolver.LeadframeLoaderBarcodeScannerServiceUI.BarcodeScannerService as IBarcodeScanner;
                }
            }

            if (IsServiceSelected(ServiceIds.BarcodeScannerLoadport, out var barcodeScannerLoader))
            {
                // Uses the same resolver method as the leadframe loader scanner but with loadport
                // settings and the loadport view model property. Unlike the leadframe loader
                // scanner, this scanner is not stored in _barcodeScanner.
                var barcodeScannerLoaderSettings = ((JToken)barcodeScannerLoader.Settings).ToObject<BarcodeScannerLoadportServiceSettings>();

                if (SigmaApplicationResolver.ViewModelLoadportBarcodeScannerModule == null)
                {
                    SigmaApplicationResolver.ResolveAndInitializeViewModelBarcodeScannerModule(barcodeScannerLoaderSettings, this);
                    SigmaApplicationResolver.ViewModelLoadportBarcodeScannerModule.ModuleName = barcodeScannerLoaderSettings?.ModuleName;
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelLoadportBarcodeScannerModule);
            }

            // This service is not gated by IsServiceSelected. It only needs a configuration entry
            // with non-null settings. It must run before the SECS/GEM and recipe execution blocks,
            // which both receive it. If the settings are null the field stays null and the next
            // call tries again.
            if (_mapVariableNameToFieldNameServiceUi == null)
            {
                if (ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.MapVariableNamesToFieldNames.ToString(), out var mapVariableNameToFieldNameService))
                {
                    var mapVariablesToFieldNamesSettings = ((JToken)mapVariableNameToFieldNameService.Settings).ToObject<MapVariableNamesToFieldNamesSettings>();
                    if (mapVariablesToFieldNamesSettings != null)
                    {
                        _mapVariableNameToFieldNameServiceUi = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMapVariableNameToFieldNameServiceUI>();
                        _mapVariableNameToFieldNameServiceUi.InitializeConfiguration(mapVariablesToFieldNamesSettings);
                    }
                }
            }

            if (IsServiceSelected(ServiceIds.TouchDownSensor, out var touchdownPositionSensor))
            {
                if (SigmaApplicationResolver.ViewModelTouchdownPositionSensorModule == null)
                {
                    SigmaApplicationResolver.ResolveAndInitializeViewModelTouchdownPositionSensorModule(((JToken)touchdownPositionSensor.Settings).ToObject<TouchdownPositionSensorServiceSettings>(), this);
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelTouchdownPositionSensorModule);
            }

            // Because the list was cleared at the start, this only succeeds when the touchdown
            // view model was registered again during this call. Deselecting the sensor therefore
            // stops the injection.
            if (AvailableSoftwareModuleList.Contains(SigmaApplicationResolver.ViewModelTouchdownPositionSensorModule))
            {
                IExternalTouchdownProvider sensor = SigmaApplicationResolver.TouchdownPositionSensorServiceUI;
                // The provider is passed by reference, so anything Tester writes back lands only
                // in the local variable.
                Tester?.InjectExternalTouchdownProvider(ref sensor);
            }

            if (IsServiceSelected(ServiceIds.SecsGemUsingFabLink, out var secsGemImplUsingFabLink))
            {
                // Everything in this guarded part happens once, on first creation. That includes
                // adding _remoteHost to the export types, so later calls do not add it again. The
                // cast throws if the remote host service does not implement ISPCDataExport.
                if (SigmaApplicationResolver.ViewModelSecsGemImplUsingFabLinkModule == null)
                {
                    // Receives _substrateMapServiceUi as it is at this moment. It also receives
                    // the Tester, which the later blocks inject into.
                    SigmaApplicationResolver.ResolveAndInitializeViewModelSecsGemImplUsingFabLinkModule(this, Tester, _substrateMapServiceUi, ((JToken)secsGemImplUsingFabLink.Settings).ToObject<SecsGemServiceSettings>());
                    _secsGemFablinkServiceUi = SigmaApplicationResolver.SecsGemUsingFablinkServiceUI;
                    _automationModelServices?.SetSecsgemFablinkService(_secsGemFablinkServiceUi);
                    _remoteHost = SigmaApplicationResolver.SecsGemUsingFablinkServiceUI.SecsGemUsingFablinkWaferLoaderRemoteHostService;
                    MachineParameters.AvailableExportTypes.Add((ISPCDataExport)_remoteHost);
                    // Removing before adding keeps a single subscription of propChangedHandler,
                    // even if this code runs again against the same instance.
                    _secsGemFablinkServiceUi.SecsGemImplUsingFabLink.PropertyChanged -= propChangedHandler;
                    _secsGemFablinkServiceUi.SecsGemImplUsingFabLink.PropertyChanged += propChangedHandler;
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelSecsGemImplUsingFabLinkModule);

                // These injections run on every call, so the barcode services and the SECS/GEM UI
                // always hold the current remote host service and name-mapping service.
                WELRORA.SharedClasses.BarcodeServices.InjectSecsGemUsingFablinkServiceUI(_secsGemFablinkServiceUi?.SecsGemUsingFablinkWaferLoaderRemoteHostService);
                _secsGemFablinkServiceUi.InjectMapVariableNameToFieldNameService(_mapVariableNameToFieldNameServiceUi);
            }

            // This is created once and initialized on every call, so it gets the automation
            // services that log-on creates and the _remoteHost of that moment.
            if (_recipeExecutionService == null)
                _recipeExecutionService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IRecipeExecutionServiceUI>();
            // Receives whatever _remoteHost and _mapVariableNameToFieldNameServiceUi hold after
            // the blocks above. When SECS/GEM is not selected, _remoteHost keeps the value it had
            // before this call, or null. The last argument comes from the application settings and
            // selects the older automation save format.
            _recipeExecutionService.Initialize(
                _automationDataService,
                _automationRunOrEditService,
                _automationModelServices,
                _remoteHost,
                _mapVariableNameToFieldNameServiceUi,
                this,
                Properties.Settings.Default.SaveAutomationIn515OrOlderFormat);

            // The loadport gets the SECS/GEM UI the resolver holds, so the SECS/GEM block must run
            // first. _systemStateManager is only replaced further down, in the mock stacklight
            // block. On creation the loadport therefore gets the state manager that existed before
            // this call.
            if (IsServiceSelected(ServiceIds.Loadport, out var loadportService))
            {
                if (SigmaApplicationResolver.ViewModelLoadportModule == null)
                {
                    SigmaApplicationResolver.ResolveAndInitializeViewModelLoadportModule(
                        SigmaApplicationResolver.SecsGemUsingFablinkServiceUI,
                        _systemStateManager,
                        ((JToken)loadportService.Settings).ToObject<LoadportServiceSettings>(),
                        this);
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelLoadportModule);
            }
            
            if (Tester is WELRORA.CoreCondorSigma.CoreCondorSigma coreCondorSigma)
            {
                // If the loadport view model was registered in this call, Tester keeps its
                // existing loadport, or resolves a new one when it has none. Otherwise Tester's
                // loadport is set to null, so deselecting the loadport removes it. _loadport
                // mirrors the result for the leadframe loader below, and stays unchanged when
                // Tester is not a CoreCondorSigma.
                coreCondorSigma.Loadport = AvailableSoftwareModuleList.Contains(SigmaApplicationResolver.ViewModelLoadportModule) ? coreCondorSigma.Loadport ?? SigmaApplicationResolver.SigmaMainResolver.ResolveService<ILoadportOHTAGVServiceUI>() : null;
                _loadport = coreCondorSigma.Loadport;
            }

            if (IsServiceSelected(ServiceIds.TableMap, out var tableMapService))
            {
                if (SigmaApplicationResolver.ViewModelTableMapModule == null)
                {
                    // The table map view model is only created when at least one computer-vision
                    // camera has a non-null Camera. Otherwise it stays null, null is registered,
                    // and creation is tried again on the next call.
                    var camerasUsedForVision = Tester.GetAllCamerasUsedForComputerVision();
                    if (camerasUsedForVision != null)
                    {
                        if (camerasUsedForVision.Any(c => c.Camera != null))
                        {
                            var tableMapServiceSettings = ((JToken)tableMapService.Settings).ToObject<TableMapServiceSettings>();
                            SigmaApplicationResolver.ResolveAndInitializeViewModelTableMapModule(Tester, MachineParameters, GetAvailableUsedComputerVisionCameraList(), this, tableMapServiceSettings);
                        }
                    }
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelTableMapModule);
            }

            // The remote service is created once, and only after a remote host exists. In this
            // method that host comes from the SECS/GEM block.
            if (Tester.RemoteService == null && _remoteHost != null)
            {
                Tester.RemoteService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IRemoteServiceUI>();
                Tester.RemoteService.InitializeRemoteServiceUI(_remoteHost);
            }

            // Assigns _imageProcessingServiceUi to the static BaseMethod and PerformAutoGrading
            // holders and to the automation model services. This only happens while the field is
            // still null, the getter returns a service and the configuration reports image
            // processing as running.
            if (_imageProcessingServiceUi == null && GetImageProcessingService() != null && ImageProcessingConfiguration.IsRunning)
            {
                BaseMethod.ImageProcessingService = _imageProcessingServiceUi;
                PerformAutoGrading.ImageprocessingService = _imageProcessingServiceUi;
                _automationModelServices?.SetImageProcessingService(_imageProcessingServiceUi);
            }

            if (IsServiceSelected(ServiceIds.WorkholderForLeadframesAutoAdjustable, out var workholderForLeadframesAutoAdjustableService))
            {
                // The auto-adjustable workholder is created whenever the current workholder is not
                // already that type. A mock workholder left from an earlier call is replaced here.
                if (!(_workholderForLeadframes is IWorkholderForLeadframesAutoAdjustableServiceUi))
                {
                    var workholderRotaryServiceSettings = ((JToken)workholderForLeadframesAutoAdjustableService.Settings).ToObject<AutoAdjustableWorkholderSettings>();
                    var workholderForLeadframes = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IWorkholderForLeadframesAutoAdjustableServiceUi>();
                    workholderForLeadframes.Initialize(Tester, workholderRotaryServiceSettings);

                    _workholderForLeadframes = workholderForLeadframes;

                    // On first use, the settings are imported from Tester's peripheral
                    // configuration under this fixed name and the first-use flag is cleared. The
                    // result is written back into ApplicationConfigModel as JSON and saved to the
                    // configuration file, so the import happens only once.
                    if (workholderRotaryServiceSettings.IsFirstTimeUsage && Tester.ConfigurationPeripherals.ContainsKey("Workholder for strips (automatically adjustable)"))
                    {
                        workholderRotaryServiceSettings = workholderForLeadframes.GetSettings(Tester.ConfigurationPeripherals["Workholder for strips (automatically adjustable)"]);
                        workholderRotaryServiceSettings.IsFirstTimeUsage = false;
                        ApplicationConfigModel.ApplicationServices[ServiceIds.WorkholderForLeadframesAutoAdjustable.ToString()].Settings = JObject.FromObject(workholderRotaryServiceSettings);
                        SigmaApplicationResolver.SigmaMainResolver.ApplicationConfigurationServiceUI.SaveConfigurationFile(ApplicationConfigModel, _configurationDirectoryName, ConfigurationFolderName, ConfigurationFileName);
                    }

                    // The view model gets the settings after a possible first-use import, not the
                    // ones read from the configuration at the start of this block.
                    SigmaApplicationResolver.ResolveAndInitializeViewModelAutoAdjustableWorkholder(workholderForLeadframes, Tester, workholderRotaryServiceSettings, this);
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelAutoAdjustableWorkholder);
            }

            // Checks IsEnabled and IsRunning on the entry directly instead of using
            // IsServiceSelected. It resolves and injects on every call and overwrites any scanner
            // stored by the leadframe loader block.
            if (ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.BarcodeMockScannerFull.ToString(), out var mockBarcodeScanner)
                && mockBarcodeScanner.IsEnabled && mockBarcodeScanner.IsRunning)
            {
                var barcodeScanner = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMockBarcodeScannerServiceUi>();
                barcodeScanner.Initialize(((JToken)mockBarcodeScanner.Settings).ToObject<MockBarcodeScannerServiceSettings>());
                _barcodeScanner = barcodeScanner;
                Tester.InjectBarcodeScanner(_barcodeScanner);
            }

            if (IsServiceSelected(ServiceIds.MockStacklight, out _))
            {
                // Each call builds a new SystemStateManager around the mock stacklight and
                // replaces _systemStateManager. The state mapper is null when MachineParameters or
                // its Config is null.
                var stacklight = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMockStacklightServiceUI>();
                stacklight.Initialize();
                _mockStacklight = stacklight;
                IStacklight stacklightService = stacklight;
                ISemiE10ToStacklightStateMapper semiE10ToStacklightStateMapper = MachineParameters?.Config?.SemiE10ToStacklightStateMapper;
                _systemStateManager = new SystemStateManager(stacklightService, semiE10ToStacklightStateMapper, _dialogService);
                stacklightService = stacklight;
                Tester.InjectStacklight(stacklightService);
            }

            if (IsServiceSelected(ServiceIds.MockLeadframeWorkholder, out var mockLeadframeWorkholderService))
            {
                // Resolved and initialized on every call, unlike most modules above. Only its view
                // model is cached.
                var mockLeadframeWorkholder = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMockLeadframeWorkholderServiceUi>();
                var mockLeadframeWorkholderSettings = ((JToken)mockLeadframeWorkholderService.Settings).ToObject<MockLeadframeWorkholderSettings>();
                mockLeadframeWorkholder.Initialize(mockLeadframeWorkholderSettings);

                if (SigmaApplicationResolver.ViewModelMockLeadframeWorkholderModule == null)
                {
                    SigmaApplicationResolver.ResolveAndInitializeViewModelMockLeadframeWorkholder(mockLeadframeWorkholder, this);
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelMockLeadframeWorkholderModule);

                // Overwrites _workholderForLeadframes, so when both are selected the mock
                // workholder wins over the auto-adjustable one. On the next call the
                // auto-adjustable block then sees a foreign type and creates its own again.
                _workholderForLeadframes = mockLeadframeWorkholder;
                _controlMockLeadframeHandlingModule = mockLeadframeWorkholder;
                Tester.InjectMockLeadframeHandlingModule(_controlMockLeadframeHandlingModule);
            }
            
            // Only used below, to pick the real light curtain when the mock is not selected.
            var isHostEnabled = ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.OhtHost.ToString(), out var ohtHostService) && ohtHostService.IsEnabled && ohtHostService.IsRunning;
            ILightCurtainServiceUi lightCurtain = null;

            // The mock light curtain takes precedence. Without it, the real curtain is used only
            // when the OHT host is enabled and running. Otherwise lightCurtain stays null.
            if (IsServiceSelected(ServiceIds.MockLightCurtain, out _))
            {
                lightCurtain = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMockLightCurtainServiceUi>();
                if (SigmaApplicationResolver.ViewModelMockLightCurtainModule == null)
                {
                    SigmaApplicationResolver.ResolveAndInitializeViewModelMockLightCurtainModule(this);
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelMockLightCurtainModule);
            }
            else if (isHostEnabled)
            {
                lightCurtain = SigmaApplicationResolver.SigmaMainResolver.ResolveService<ILightCurtainServiceUi>();
            }

            // The curtain Tester currently holds is turned off before being replaced. The injected
            // value may be null, which removes the curtain when neither option applies.
            Tester.LightCurtain?.TurnOff();
            lightCurtain?.Initialize(OnLightCurtainDetectionFailed);
            Tester.InjectLightCurtain(lightCurtain);

            if (IsServiceSelected(ServiceIds.MockSmemaSimpleInlineMachine, out var mockSmemaSimpleInlineMachineService))
            {
                // Both the service and its view model are resolved and initialized on every call,
                // with no null guard.
                var mockSmemaSimpleInlineMachine = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMockSmemaSimpleInlineMachineServiceUi>();
                var mainLogger = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainLoggerInterceptor>();
                var mockSmemaSimpleInlineMachineSettings = ((JToken)mockSmemaSimpleInlineMachineService.Settings).ToObject<MockSmemaInlineMachineSettings>();
                mockSmemaSimpleInlineMachine.Initialize(mockSmemaSimpleInlineMachineSettings, mainLogger);
                SigmaApplicationResolver.ResolveAndInitializeViewModelMockSmemaModule(mockSmemaSimpleInlineMachine, this);
                AddManualControlViewModel(SigmaApplicationResolver.ViewModelMockSmemaModule);
            }

            if (ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.MockCameraService.ToString(), out var mockCameraApp))
            {
                // "MOCK" is the serial number used for the mock camera. If the entry exists but is
                // not enabled and running, the camera is closed.
                var isMockEnabled = mockCameraApp.IsEnabled && mockCameraApp.IsRunning;

                if (!isMockEnabled)
                {
                    _cameraManagementService.CloseCamera("MOCK");
                }

                var camerasListInMainConfiguration = _cameraManagementService.GetOpenedCameras().ToList();
                // Opening only when no opened camera already reports that serial keeps repeated
                // calls from opening it twice.
                if (isMockEnabled && !camerasListInMainConfiguration.Select(c => c.GetSerialNumber()).Contains("MOCK"))
                {
                    var mockCamera = _cameraManagementService.OpenCamera("MOCK", CameraManagementApiType.Generic);
                    CameraExtensions.LoadCameraExtensionSettings(Path.Combine(_camerasFolderName, CameraExtensionSettingsFileName));
                    // Each camera has a folder named after its serial number. A missing settings
                    // file there is simply skipped.
                    var cameraSettingsFileName = Path.Combine(_camerasFolderName, mockCamera.GetSerialNumber(), "settings.json");
                    if (File.Exists(cameraSettingsFileName))
                    {
                        // ConfigureAwait(false) lets the rest of this method continue on a
                        // thread-pool thread instead of the calling context.
                        await mockCamera.LoadSettingsAsync(cameraSettingsFileName).ConfigureAwait(false);
                    }

                    var mockCameraSpecificSettingsFileName = Path.Combine(_camerasFolderName, mockCamera.GetSerialNumber(), MockCamerasSettingsFileName);
                    // The mock-specific settings are loaded through the mock camera UI interface,
                    // and only when that file exists.
                    if (File.Exists(mockCameraSpecificSettingsFileName))
                    {
                        (mockCamera as IMockCameraServiceUi).LoadMockSpecificSettings(mockCameraSpecificSettingsFileName);
                    }
                }
            }

            // The loading algorithm is resolved once and handed to Tester. Its initialization
            // waits until loader and workholder are known.
            if (_leadframeLoadingAlgorithm == null)
            {
                _leadframeLoadingAlgorithm = SigmaApplicationResolver.SigmaMainResolver.ResolveService<ILeadframeLoadingAlgorithmServiceUi>();
                Tester.LeadframeLoadingAlgorithm = _leadframeLoadingAlgorithm;
            }

            // A loader already held in _leadframeLoader takes precedence. The mock loader is not
            // stored in that field, so it is resolved and initialized again on each call. Both
            // paths pass the workholder and loadport chosen by the blocks above.
            if (_leadframeLoader != null)
            {
                Tester.InjectLeadframeLoader(_leadframeLoader, _workholderForLeadframes, _loadport);
            }
            else if (IsServiceSelected(ServiceIds.MockLeadframeLoader, out _) && _leadframeLoadingAlgorithm != null)
            {
                var leadframeLoader = SigmaApplicationResolver.SigmaMainResolver.ResolveService<WELRORA.Mock.LeadframeLoader.ServiceUI.IMockLeadframeLoaderServiceUi>();
                var logger = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainLoggerInterceptor>();
                leadframeLoader.Initialize(logger, _leadframeLoadingAlgorithm, _loadport, Tester, _secsGemFablinkServiceUi);
                Tester.InjectLeadframeLoader(leadframeLoader, _workholderForLeadframes, _loadport);
            }

            // The algorithm is only initialized once loader, algorithm and workholder all exist.
            // Tester is passed under several roles: as itself, as CoreCondorSigma, and through its
            // Motherboard robot load/unload position and linear axes.
            if (Tester.LeadframeLoader != null && _leadframeLoadingAlgorithm != null && _workholderForLeadframes != null)
            {
                var mainLogger = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainLoggerInterceptor>();
                var condorSigma = Tester as WELRORA.CoreCondorSigma.CoreCondorSigma;
                _leadframeLoadingAlgorithm.Initialize(Tester.LeadframeLoader,
                    _workholderForLeadframes,
                    Tester,
                    _barcodeScanner,
                    condorSigma,
                    _remoteHost,
                    mainLogger,
                    condorSigma,
                    ((Motherboard)condorSigma).AbsPositionRobotLoadUnload,
                    ((Motherboard)condorSigma).LinearAxes,
                    _secsGemFablinkServiceUi,
                    condorSigma,
                    condorSigma,
                    Tester);
            }

            if (IsServiceSelected(ServiceIds.MockPtiRequestRecipeName, out _))
            {
                // The lookup service is kept both in the property and in MachineParameters, so
                // both read the same instance.
                var lookupMethodNameService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<MockPtiRequestRecipeName.ServiceUI.IMockPtiRequestRecipeNameServiceUi>();

                LookupMethodNameService = lookupMethodNameService;

                MachineParameters.Inject(LookupMethodNameService);
            }
            
            if (IsServiceSelected(ServiceIds.AutoClamper, out var autoClamperService))
            {
                var autoClamperSettings = ((JToken)autoClamperService.Settings).ToObject<AutoClamperSettings>();
                // Negative unclamp targets are raised to zero. For example, -5 becomes 0 and 12
                // stays 12.
                autoClamperSettings.UnclampTargetPosition = Math.Max(0, autoClamperSettings.UnclampTargetPosition);
                // On later calls the existing clamper only receives the new target. Connection
                // settings changed since creation are not applied, because the socket is built
                // only once below.
                _autoClamper?.SetUnclampTargetPosition(autoClamperSettings.UnclampTargetPosition);
                if (_autoClamper == null)
                {
                    // A socket client is resolved by key, with host, port and buffer size from the
                    // settings. The number of sends before a manual flush is fixed at 5.
                    var communicationService = SigmaApplicationResolver.SigmaMainResolver.ResolveServiceKeyed<ICommunicationServiceAsync>(CommunicationType.Socket_Client,
                        new Dictionary<string, object>
                        {
                            {"hostName", autoClamperSettings.IpAddress},
                            {"port", autoClamperSettings.PortNumber},
                            {"inBufferSize", autoClamperSettings.BufferSize},
                            {"numberOfSendsForManualFlush", 5}
                        });

                    var logger = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainLoggerInterceptor>();
                    var exceptionHandler = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IMainExceptionHandlerInterceptor>();
                    var autoClamperProtocolService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IAutoClamperProtocolServiceUi>();
                    // The protocol service wraps the socket and must be initialized before the
                    // clamper, which is built on top of it.
                    autoClamperProtocolService.Initialize(communicationService, logger, exceptionHandler);

                    _autoClamper = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IAutoClamperServiceUi>();
                    _autoClamper.Initialize(autoClamperProtocolService);
                    _autoClamper.SetUnclampTargetPosition(autoClamperSettings.UnclampTargetPosition);

                    SigmaApplicationResolver.ResolveAndInitializeViewModelAutoClamper(_autoClamper, communicationService, logger, this);
                }

                AddManualControlViewModel(SigmaApplicationResolver.ViewModelAutoClamper);
                // Passed by reference, so Tester may replace the _autoClamper field itself.
                Tester.InjectAutoClamper(ref _autoClamper);
            }
        }
    }
}
