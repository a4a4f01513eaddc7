/*
 * Declares the resolver surface used to build the application's main module. It holds service UI
 * properties for the barcode scanners, field name mapping, SECS/GEM and the touchdown sensor, plus
 * the main resolver. It also holds a view model property for each maintenance module, a loading
 * method that takes a container builder, and ResolveAndInitialize methods for the module view
 * models. Every property has a public setter, so any holder of the interface can replace a service
 * or view model. Every ResolveAndInitialize method takes an IUserRightsEvaluator, and most also
 * take the module's settings or service.
 */
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.CondorSigma.ViewModels.Maintenance;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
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
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The application's resolver (<see cref="Bootstrapper.SigmaApplicationResolver"/>): the main
    /// module's services and the maintenance view models, each initialized with its service.
    /// </summary>
    public interface ISigmaApplicationResolver
    {
        /// <summary>
        /// There are two scanner service UIs of the same type, one for the loadport and one for the
        /// leadframe loader.
        /// </summary>
        IBarcodeScannerServiceUI LoadportBarcodeScannerServiceUI { get; set; }
        IBarcodeScannerServiceUI LeadframeLoaderBarcodeScannerServiceUI { get; set; }
        IMapVariableNameToFieldNameServiceUI MapVariableNameToFieldNameServiceUI { get; set; }
        MainContainer.Resolver.ISigmaMainResolver SigmaMainResolver { get; set; }
        ISecsGemUsingFablinkServiceUI SecsGemUsingFablinkServiceUI { get; set; }
        ITouchdownPositionSensorServiceUI TouchdownPositionSensorServiceUI { get; set; }

        /// <summary>
        /// Both barcode view models share one type and one ResolveAndInitialize method, whose
        /// signature does not say which of them it fills.
        /// </summary>
        ViewModelBarcodeScannerModule ViewModelLeadframeLoaderBarcodeScannerModule { get; set; }
        ViewModelBarcodeScannerModule ViewModelLoadportBarcodeScannerModule { get; set; }
        ViewModelLoadportModule ViewModelLoadportModule { get; set; }
        ViewModelSecsGemImplUsingFabLinkModule ViewModelSecsGemImplUsingFabLinkModule { get; set; }
        ViewModelTableMapModule ViewModelTableMapModule { get; set; }
        ViewModelTouchdownPositionSensorModule ViewModelTouchdownPositionSensorModule { get; set; }
        ViewModelMockLightCurtainModule ViewModelMockLightCurtainModule { get; set; }
        ViewModelMockLeadframeWorkholderModule ViewModelMockLeadframeWorkholderModule { get; set; }
        ViewModelMockSmemaModule ViewModelMockSmemaModule { get; set; }
        ViewModelMockDigitalIoModule ViewModelMockDigitalIoModule { get; set; }
        ViewModelAutoClamper ViewModelAutoClamper { get; set; }
        ViewModelAutoAdjustableWorkholder ViewModelAutoAdjustableWorkholder { get; set; }

        /// <summary>
        /// Receives a GenericContainerBuilder rather than a built container.
        /// </summary>
        void LoadSigmaApplicationResolver(GenericContainerBuilder container);

        void ResolveAndInitializeViewModelBarcodeScannerModule(BarcodeScannerServiceSettings barcodeScannerConfigModel, IUserRightsEvaluator userRightsEvaluator);

        void ResolveAndInitializeViewModelTouchdownPositionSensorModule(TouchdownPositionSensorServiceSettings touchdownPositionSensorServiceSettings,
            IUserRightsEvaluator userRightsEvaluator);

        /// <summary>
        /// Besides its settings, the loadport view model is given the SECS/GEM service UI and the
        /// system state manager.
        /// </summary>
        void ResolveAndInitializeViewModelLoadportModule(ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUi, ISystemStateManager systemStateManager,
            LoadportServiceSettings loadportConfigModel, IUserRightsEvaluator userRightsEvaluator);

        /// <summary>
        /// The SECS/GEM view model gets the tester and the substrate map service UI together with
        /// its settings.
        /// </summary>
        void ResolveAndInitializeViewModelSecsGemImplUsingFabLinkModule(IUserRightsEvaluator userRightsEvaluator, ITester tester,
            ISubstrateMapServiceUI substrateMapServiceUi, SecsGemServiceSettings secsGemConfigModel);

        /// <summary>
        /// The table map receives the stage positions with cameras as a list, together with the
        /// tester and the machine parameters.
        /// </summary>
        void ResolveAndInitializeViewModelTableMapModule(ITester tester, IMachineParameters machineParameters,
            IList<IStagePositionWithCamera> stagePositionWithCameras, IUserRightsEvaluator userRightsEvaluator, TableMapServiceSettings tableMapConfigModel);

        /// <summary>
        /// The mock light curtain needs nothing but the user rights.
        /// </summary>
        void ResolveAndInitializeViewModelMockLightCurtainModule(IUserRightsEvaluator userRightsEvaluator);

        /// <summary>
        /// The auto-adjustable workholder gets its service UI, the simple move API and its own
        /// settings.
        /// </summary>
        void ResolveAndInitializeViewModelAutoAdjustableWorkholder(IWorkholderForLeadframesAutoAdjustableServiceUi workholder, ISimpleMoveApi simpleMoveApi,
            AutoAdjustableWorkholderSettings settings, IUserRightsEvaluator userRightsEvaluator);

        /// <summary>
        /// The mock modules each get only their service UI and the user rights.
        /// </summary>
        void ResolveAndInitializeViewModelMockLeadframeWorkholder(IMockLeadframeWorkholderServiceUi workholder, IUserRightsEvaluator userRightsEvaluator);

        void ResolveAndInitializeViewModelMockSmemaModule(IMockSmemaSimpleInlineMachineServiceUi mockSmema, IUserRightsEvaluator userRightsEvaluator);

        void ResolveAndInitializeViewModelMockDigitalIoModule(IMockDigitalIoServiceUi mockDigitalIo, IUserRightsEvaluator userRightsEvaluator);

        /// <summary>
        /// The auto clamper takes a communication service and a logger interceptor in addition to
        /// its service UI.
        /// </summary>
        void ResolveAndInitializeViewModelAutoClamper(IAutoClamperServiceUi autoClamper, ICommunicationServiceAsync communication,
            IMainLoggerInterceptor logger, IUserRightsEvaluator userRightsEvaluator);
    }
}
