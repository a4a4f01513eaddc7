/*
 * Resolves the application's view models on demand and pairs each one with the service UI it
 * needs. LoadSigmaApplicationResolver must run first: it keeps the given application container,
 * resolves the main module from it, bootstraps and builds a separate module container, and loads
 * the main resolver with that container. Each ResolveAndInitialize method then takes its services
 * from SigmaMainResolver or from its parameters, resolves the view model from the application
 * container, stores it in a property and calls its initializer. Some initializers also receive the
 * module container.
 */
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.CondorSigma.ViewModels.Maintenance;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
using WELRORA.Loadport_OHT_AGV.ServiceUI;
using WELRORA.MainContainer.Resolver;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.Mock.DigitalIo.ServiceUI;
using WELRORA.Mock.LeadframeWorkholder.ServiceUI;
using WELRORA.Mock.LightCurtain.ServiceUI;
using WELRORA.Mock.SmemaSimpleInlineMachine.ServiceUI;
using WELRORA.MoveApi;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.TableMapSetupWizard.ServiceUI;
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;

namespace WELRORA.CondorSigma.Bootstrapper
{
    public class SigmaApplicationResolver : ISigmaApplicationResolver
    {
        /// <summary>
        /// Application container passed to LoadSigmaApplicationResolver; every view model here is
        /// resolved from it.
        /// </summary>
        private NuGet.GenericIocContainer.GenericContainerBuilder _mainContainer;
        /// <summary>
        /// Container produced by the main module's Bootstrap; it goes to the main resolver and to
        /// the touchdown sensor and loadport initializers.
        /// </summary>
        private NuGet.GenericIocContainer.GenericContainerBuilder _mainModuleContainer;

        //Services
        public IBarcodeScannerServiceUI LoadportBarcodeScannerServiceUI { get; set; }
        /// <summary>
        /// Every call of ResolveAndInitializeViewModelBarcodeScannerModule sets both scanner
        /// service properties, whatever the scanner type.
        /// </summary>
        public IBarcodeScannerServiceUI LeadframeLoaderBarcodeScannerServiceUI { get; set; }
        public IMapVariableNameToFieldNameServiceUI MapVariableNameToFieldNameServiceUI { get; set; }
        /// <summary>
        /// Stays null until LoadSigmaApplicationResolver runs, so every method that resolves a
        /// service through it depends on that call.
        /// </summary>
        public MainContainer.Resolver.ISigmaMainResolver SigmaMainResolver { get; set; }
        public ISecsGemUsingFablinkServiceUI SecsGemUsingFablinkServiceUI { get; set; }

        public ITouchdownPositionSensorServiceUI TouchdownPositionSensorServiceUI { get; set; }

        //ViewModels
        public ViewModelBarcodeScannerModule ViewModelLeadframeLoaderBarcodeScannerModule { get; set; }
        /// <summary>
        /// Each scanner view model property is assigned only when the config's scanner type matches
        /// its case.
        /// </summary>
        public ViewModelBarcodeScannerModule ViewModelLoadportBarcodeScannerModule { get; set; }
        public ViewModelLoadportModule ViewModelLoadportModule { get; set; }
        public ViewModelSecsGemImplUsingFabLinkModule ViewModelSecsGemImplUsingFabLinkModule { get; set; }
        public ViewModelTableMapModule ViewModelTableMapModule { get; set; }
        public ViewModelTouchdownPositionSensorModule ViewModelTouchdownPositionSensorModule { get; set; }
        public ViewModelMockLightCurtainModule ViewModelMockLightCurtainModule { get; set; }
        public ViewModelMockLeadframeWorkholderModule ViewModelMockLeadframeWorkholderModule { get; set; }
        public ViewModelMockSmemaModule ViewModelMockSmemaModule { get; set; }
        public ViewModelMockDigitalIoModule ViewModelMockDigitalIoModule { get; set; }
        public ViewModelAutoClamper ViewModelAutoClamper { get; set; }
        public ViewModelAutoAdjustableWorkholder ViewModelAutoAdjustableWorkholder { get; set; }

        /// <summary>
        /// Call this before any ResolveAndInitialize method, because they use SigmaMainResolver and
        /// _mainContainer, and both stay null until this runs. Build is not called on the passed
        /// container before it is resolved from, so the caller must hand in one that can already
        /// resolve ISigmaMainModule.
        /// </summary>
        public virtual void LoadSigmaApplicationResolver(GenericContainerBuilder container)
        {
            _mainContainer = container;

            //The Application resolver has a dependency of main containers resovlers. That's why we need
            // to set up all of them first.
            var mainContainerBootstrap = _mainContainer.Resolve<MainContainer.Bootstrap.ISigmaMainModule>();

            //You only need to do bootstrap because we create a new instances
            _mainModuleContainer = mainContainerBootstrap.Bootstrap();
            // The container is built here, before the main resolver is resolved from it and loaded
            // with it.
            _mainModuleContainer.Build();

            SigmaMainResolver = _mainModuleContainer.Resolve<MainContainer.Resolver.ISigmaMainResolver>();
            // The resolver is loaded with the same container it was resolved from.
            SigmaMainResolver.LoadSigmaMainResolver(_mainModuleContainer);
        }

        /// <summary>
        /// Resolves the scanner service twice, once for each property, before it looks at the type.
        /// A LeadFrameLoader config fills the lead frame loader view model and a Loadport config
        /// fills the loadport one, each initialized with its matching service. Any other type
        /// leaves both view model properties unchanged. Both branches call the same initializer.
        /// </summary>
        public void ResolveAndInitializeViewModelBarcodeScannerModule(BarcodeScannerServiceSettings barcodeScannerConfigModel, IUserRightsEvaluator userRightsEvaluator)
        {
            LoadportBarcodeScannerServiceUI = SigmaMainResolver.ResolveService<IBarcodeScannerServiceUI>();
            LeadframeLoaderBarcodeScannerServiceUI = SigmaMainResolver.ResolveService<IBarcodeScannerServiceUI>();

            switch (barcodeScannerConfigModel.BarcodeScannerType)
            {
                case BarcodeScannerTypeEnum.LeadFrameLoader:
                    ViewModelLeadframeLoaderBarcodeScannerModule =
                        _mainContainer.Resolve<ViewModelBarcodeScannerModule>();
                    ViewModelLeadframeLoaderBarcodeScannerModule
                        .InitializeViewModelLoadportBarcodeScannerModule(LeadframeLoaderBarcodeScannerServiceUI,
                            barcodeScannerConfigModel, userRightsEvaluator);
                    break;

                case BarcodeScannerTypeEnum.Loadport:
                    ViewModelLoadportBarcodeScannerModule =
                        _mainContainer.Resolve<ViewModelBarcodeScannerModule>();
                    ViewModelLoadportBarcodeScannerModule
                        .InitializeViewModelLoadportBarcodeScannerModule(LoadportBarcodeScannerServiceUI,
                            barcodeScannerConfigModel, userRightsEvaluator);
                    break;
            }
        }

        /// <summary>
        /// Unlike the mock modules, the sensor view model receives the module container along with
        /// the service, the settings and the rights.
        /// </summary>
        public virtual void ResolveAndInitializeViewModelTouchdownPositionSensorModule(
            TouchdownPositionSensorServiceSettings touchdownPositionSensorServiceSettings,
            IUserRightsEvaluator userRightsEvaluator)
        {
            TouchdownPositionSensorServiceUI = SigmaMainResolver.ResolveService<ITouchdownPositionSensorServiceUI>();
            ViewModelTouchdownPositionSensorModule = _mainContainer.Resolve<ViewModelTouchdownPositionSensorModule>();
            ViewModelTouchdownPositionSensorModule.InitializeViewModelTouchdownPositionSensorModule(
                TouchdownPositionSensorServiceUI, touchdownPositionSensorServiceSettings, _mainModuleContainer, userRightsEvaluator);
        }

        /// <summary>
        /// The system safe wizard is resolved and initialized with the loadport service before the
        /// loadport view model, because the loadport initializer takes the ready wizard together
        /// with that same service instance and the module container.
        /// </summary>
        public virtual void ResolveAndInitializeViewModelLoadportModule(
            ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUi,
            ISystemStateManager systemStateManager,
            LoadportServiceSettings loadportConfigModel,
            IUserRightsEvaluator userRightsEvaluator)
        {
            var loadportOhtAgvServiceUi = SigmaMainResolver.ResolveService<ILoadportOHTAGVServiceUI>();
            var viewModelSystemSafeWizard = _mainContainer.Resolve<ViewModelSystemSafeWizard>();
            viewModelSystemSafeWizard.InitializeViewModelSystemSafeWizard(loadportOhtAgvServiceUi);
            ViewModelLoadportModule = _mainContainer.Resolve<ViewModelLoadportModule>();
            ViewModelLoadportModule.InitializeLoadportModule(secsGemUsingFablinkServiceUi, loadportOhtAgvServiceUi,
                systemStateManager, viewModelSystemSafeWizard, loadportConfigModel, _mainModuleContainer, userRightsEvaluator);
        }


        /// <summary>
        /// Passes LoadportBarcodeScannerServiceUI, which only
        /// ResolveAndInitializeViewModelBarcodeScannerModule assigns here. Call that method first;
        /// otherwise the property's current value is passed, which is null if it was never set.
        /// </summary>
        public virtual void ResolveAndInitializeViewModelSecsGemImplUsingFabLinkModule(
            IUserRightsEvaluator userRightsEvaluator,
            ITester tester,
            ISubstrateMapServiceUI substrateMapServiceUi,
            SecsGemServiceSettings secsGemConfigModel)
        {
            SecsGemUsingFablinkServiceUI = SigmaMainResolver.ResolveService<ISecsGemUsingFablinkServiceUI>();
            ViewModelSecsGemImplUsingFabLinkModule =
                _mainContainer.Resolve<ViewModelSecsGemImplUsingFabLinkModule>();
            ViewModelSecsGemImplUsingFabLinkModule.InitializeSecsGemImplUsingFabLinkModule(
                LoadportBarcodeScannerServiceUI,
                SecsGemUsingFablinkServiceUI, tester, userRightsEvaluator, substrateMapServiceUi, secsGemConfigModel);
        }

        /// <summary>
        /// Resolves the table map setup service itself; the tester, parameters, camera stage
        /// positions, rights and settings come from the caller.
        /// </summary>
        public virtual void ResolveAndInitializeViewModelTableMapModule(ITester tester,
    IMachineParameters machineParameters,
    IList<IStagePositionWithCamera> stagePositionWithCameras,
    IUserRightsEvaluator userRightsEvaluator,
    TableMapServiceSettings tableMapConfigModel
    )
        {
            var tableMapSetupServiceUi = SigmaMainResolver.ResolveService<ITableMapSetupServiceUI>();
            ViewModelTableMapModule = _mainContainer.Resolve<ViewModelTableMapModule>();
            ViewModelTableMapModule.InitializeTableMapModule(tester, machineParameters,
                stagePositionWithCameras, userRightsEvaluator, tableMapSetupServiceUi, tableMapConfigModel);
        }

        /// <summary>
        /// Takes the light curtain service from the main resolver, unlike the other mock modules,
        /// which receive theirs as a parameter.
        /// </summary>
        public void ResolveAndInitializeViewModelMockLightCurtainModule(IUserRightsEvaluator userRightsEvaluator)
        {
            var serviceUi = SigmaMainResolver.ResolveService<IMockLightCurtainServiceUi>();
            ViewModelMockLightCurtainModule = _mainContainer.Resolve<ViewModelMockLightCurtainModule>();
            ViewModelMockLightCurtainModule.Initialize(serviceUi, userRightsEvaluator);
        }

        /// <summary>
        /// Uses no main-resolver service; the workholder and the move API come from the caller. The
        /// initializer takes the move API before the workholder, which is the reverse of this
        /// method's parameter order.
        /// </summary>
        public void ResolveAndInitializeViewModelAutoAdjustableWorkholder(
            IWorkholderForLeadframesAutoAdjustableServiceUi workholder,
            ISimpleMoveApi simpleMoveApi,
            AutoAdjustableWorkholderSettings settings,
            IUserRightsEvaluator userRightsEvaluator)
        {
            ViewModelAutoAdjustableWorkholder = _mainContainer.Resolve<ViewModelAutoAdjustableWorkholder>();
            ViewModelAutoAdjustableWorkholder.Initialize(simpleMoveApi, workholder, settings, userRightsEvaluator);
        }

        /// <summary>
        /// Only resolves the view model and forwards the given workholder and rights to Initialize.
        /// </summary>
        public void ResolveAndInitializeViewModelMockLeadframeWorkholder(IMockLeadframeWorkholderServiceUi workholder,
            IUserRightsEvaluator userRightsEvaluator)
        {
            ViewModelMockLeadframeWorkholderModule = _mainContainer.Resolve<ViewModelMockLeadframeWorkholderModule>();
            ViewModelMockLeadframeWorkholderModule.Initialize(workholder, userRightsEvaluator);
        }

        /// <summary>
        /// Follows the same pattern as the workholder: the view model comes from the application
        /// container and the service from the caller.
        /// </summary>
        public void ResolveAndInitializeViewModelMockSmemaModule(IMockSmemaSimpleInlineMachineServiceUi mockSmema,
            IUserRightsEvaluator userRightsEvaluator)
        {
            ViewModelMockSmemaModule = _mainContainer.Resolve<ViewModelMockSmemaModule>();
            ViewModelMockSmemaModule.Initialize(mockSmema, userRightsEvaluator);
        }

        /// <summary>
        /// Forwards the given digital IO service unchanged to the resolved view model.
        /// </summary>
        public void ResolveAndInitializeViewModelMockDigitalIoModule(IMockDigitalIoServiceUi mockDigitalIo,
            IUserRightsEvaluator userRightsEvaluator)
        {
            ViewModelMockDigitalIoModule = _mainContainer.Resolve<ViewModelMockDigitalIoModule>();
            ViewModelMockDigitalIoModule.Initialize(mockDigitalIo, userRightsEvaluator);
        }

        /// <summary>
        /// Forwards the communication service and the logger along with the clamper service; none
        /// of them is taken from the main resolver.
        /// </summary>
        public void ResolveAndInitializeViewModelAutoClamper(IAutoClamperServiceUi autoClamper,
            ICommunicationServiceAsync communication, IMainLoggerInterceptor logger,
            IUserRightsEvaluator userRightsEvaluator)
        {
            ViewModelAutoClamper = _mainContainer.Resolve<ViewModelAutoClamper>();
            ViewModelAutoClamper.Initialize(autoClamper, communication, logger, userRightsEvaluator);
        }
    }
}
