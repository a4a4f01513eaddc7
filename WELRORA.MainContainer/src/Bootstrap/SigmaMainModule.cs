/*
 * Builds, in one pass, the unbuilt set of registrations the application runs on. A fresh
 * GenericContainerBuilder gets the main resolver, the configuration reader, two keyed communicator
 * types, the service UIs by interface, and then one IApplicationServiceUi wrapper per module id.
 * The resolver and the configuration reader are container services themselves, so the application
 * reaches everything else through ISigmaMainResolver once that resolver holds the built container.
 * The keyed wrappers rely on the interface registrations above them, because each
 * ApplicationServiceUi<T> takes its T in the constructor.
 */
using WELRORA.AuthorizationService.ServiceUI;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.CameraService.VideoRecorder.ServiceUI;
using WELRORA.AutoClamperProtocol.ServiceUI;
using WELRORA.Autograding.ServiceUI;
using WELRORA.HalconScriptRunner.ServiceUI;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
using WELRORA.LeadframeLoadingAlgorithmService.ServiceUI;
using WELRORA.LightCurtain.ServiceUI;
using WELRORA.Loadport_OHT_AGV.ServiceUI;
using WELRORA.MainContainer.Resolver;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.Mock.BarcodeScanner.ServiceUI;
using WELRORA.Mock.CameraService.ServiceUI;
using WELRORA.Mock.DigitalIo.ServiceUI;
using WELRORA.Mock.LeadframeLoader.ServiceUI;
using WELRORA.Mock.LeadframeWorkholder.ServiceUI;
using WELRORA.Mock.LightCurtain.ServiceUI;
using WELRORA.Mock.SmemaSimpleInlineMachine.ServiceUI;
using WELRORA.Mock.Stacklight.ServiceUI;
using WELRORA.MockPtiRequestRecipeName.ServiceUI;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.Communicators;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.Communicators.TCP;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.QueryModel.ServiceUI;
using WELRORA.RecipeExecutionEngine.ServiceUI;
using WELRORA.RemoteService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.TableMapSetupWizard.ServiceUI;
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;

namespace WELRORA.MainContainer.Bootstrap
{
    /// <summary>
    /// Registers the services of the application. The main logger and the main exception handler
    /// interceptors are in every <see cref="GenericContainerBuilder"/> already. A service that runs
    /// one device is one instance per container; the barcode scanners (one at the load port, one at
    /// the leadframe loader) and the communicators (one link per resolve, made from the resolve's
    /// parameters) are new on every resolve. Every software module also gets an entry keyed by its
    /// <see cref="ServiceIds"/> value, so the main window can start the modules of the
    /// configuration by id.
    /// </summary>
    public class SigmaMainModule : ISigmaMainModule
    {
        /// <summary>
        /// Virtual, so a derived module can call base.Bootstrap() and add its own registrations to
        /// the returned builder.
        /// </summary>
        public virtual GenericContainerBuilder Bootstrap()
        {
            // A new builder on every call, so single-instance services are single only within the
            // container built from it. Bootstrapping twice gives two independent sets of device
            // services.
            var container = new GenericContainerBuilder();

            // Single instance, so the whole application shares one resolver and the container it
            // was loaded with. A second resolver instance would throw InvalidOperationException on
            // every resolve until it too got LoadSigmaMainResolver.
            container.RegisterSingleInstanceService<SigmaMainResolver, ISigmaMainResolver>();
            // Single instance, so the reader that ResolveApplicationConfigurationModule stores on
            // the resolver is the same object that any other resolve of
            // IApplicationConfigurationServiceUI returns.
            container.RegisterSingleInstanceService<ApplicationConfigurationServiceUI, IApplicationConfigurationServiceUI>();

            // Communicators, resolved by type with the link's settings as parameters.
            container.RegisterKeyedService<SocketClientCommunicationServiceAsync, ICommunicationServiceAsync>(CommunicationType.Socket_Client);
            // The two communicators use different key enums and different interfaces. A
            // ResolveServiceKeyed caller must pair them: ICommunicatorServiceBase with
            // CommunicatorTypes.TcpClientCommunicator, and ICommunicationServiceAsync with
            // CommunicationType.Socket_Client. The dictionary's keys must match the communicator's
            // constructor parameter names.
            container.RegisterKeyedService<TcpClientCommunicatorService, ICommunicatorServiceBase>(CommunicatorTypes.TcpClientCommunicator);

            // Service UIs.
            container.RegisterService<BarcodeScannerServiceUI, IBarcodeScannerServiceUI>();
            // The keyed wrapper below receives the same single-instance object that
            // ResolveService<T> returns, so settings made through either one land on one object.
            container.RegisterSingleInstanceService<LoadportOHTAGVServiceUI, ILoadportOHTAGVServiceUI>();
            container.RegisterSingleInstanceService<SecsGemUsingFablinkServiceUI, ISecsGemUsingFablinkServiceUI>();
            container.RegisterSingleInstanceService<TableMapSetupServiceUI, ITableMapSetupServiceUI>();
            container.RegisterSingleInstanceService<TouchdownPositionSensorServiceUI, ITouchdownPositionSensorServiceUI>();
            container.RegisterSingleInstanceService<MapVariableNameToFieldNameServiceUI, IMapVariableNameToFieldNameServiceUI>();
            container.RegisterSingleInstanceService<MockDigitalIoServiceUi, IMockDigitalIoServiceUi>();
            container.RegisterSingleInstanceService<WorkholderForLeadframesAutoAdjustableServiceUi, IWorkholderForLeadframesAutoAdjustableServiceUi>();
            // The Authorization, AutoClamperProtocol, SpcQueryModel, AutomationData, Remote,
            // LeadframeLoadingAlgorithm, RecipeExecution, AutomationRunOrEdit, HalconScriptRunner,
            // SubstrateMap and VideoRecording service UIs get no ServiceIds entry below. They are
            // reached only by type through ResolveService<T>, not through
            // ResolveService(ServiceIds).
            container.RegisterSingleInstanceService<AuthorizationServiceUi, IAuthorizationServiceUi>();
            container.RegisterSingleInstanceService<AutoClamperProtocolServiceUi, IAutoClamperProtocolServiceUi>();
            container.RegisterSingleInstanceService<AutogradingServiceUI, IAutogradingServiceUI>();
            container.RegisterSingleInstanceService<ImageProcessingServiceUI, IImageProcessingServiceUI>();
            container.RegisterSingleInstanceService<LightCurtainServiceUi, ILightCurtainServiceUi>();
            container.RegisterSingleInstanceService<SpcQueryModelServiceUI, ISpcQueryModelServiceUI>();
            container.RegisterSingleInstanceService<AutoClamperServiceUi, IAutoClamperServiceUi>();
            container.RegisterSingleInstanceService<AutomationDataServiceUI, IAutomationDataServiceUI>();
            container.RegisterSingleInstanceService<RemoteServiceUI, IRemoteServiceUI>();
            // Per resolve, like the real scanner. Each resolve gets a fresh
            // MockBarcodeScannerServiceUi, which must get its own Initialize call before it is
            // connected and has a barcode to return.
            container.RegisterService<MockBarcodeScannerServiceUi, IMockBarcodeScannerServiceUi>();
            container.RegisterSingleInstanceService<MockLeadframeWorkholderServiceUi, IMockLeadframeWorkholderServiceUi>();
            container.RegisterSingleInstanceService<MockLeadframeLoaderServiceUi, IMockLeadframeLoaderServiceUi>();
            container.RegisterSingleInstanceService<LeadframeLoadingAlgorithmServiceUi, ILeadframeLoadingAlgorithmServiceUi>();
            container.RegisterSingleInstanceService<MockLightCurtainServiceUi, IMockLightCurtainServiceUi>();
            container.RegisterSingleInstanceService<MockSmemaSimpleInlineMachineServiceUi, IMockSmemaSimpleInlineMachineServiceUi>();
            container.RegisterSingleInstanceService<MockPtiRequestRecipeNameServiceUi, IMockPtiRequestRecipeNameServiceUi>();
            container.RegisterSingleInstanceService<RecipeExecutionServiceUI, IRecipeExecutionServiceUI>();
            container.RegisterSingleInstanceService<AutomationRunOrEditServiceUI, IAutomationRunOrEditServiceUI>();
            container.RegisterSingleInstanceService<HalconScriptRunnerServiceUi, IHalconScriptRunnerServiceUi>();
            container.RegisterSingleInstanceService<SubstrateMapServiceUI, ISubstrateMapServiceUI>();
            container.RegisterSingleInstanceService<MockStacklightServiceUI, IMockStacklightServiceUI>();
            container.RegisterSingleInstanceService<MockCameraServiceUi, IMockCameraServiceUi>();
            container.RegisterSingleInstanceService<VideoRecordingServiceUi, IVideoRecordingServiceUi>();

            // The software modules by id.
            container.RegisterKeyedService<ApplicationServiceUi<IBarcodeScannerServiceUI>, IApplicationServiceUi>(ServiceIds.BarcodeScannerLoadport);
            // Same wrapper type as the line above, under a second id. Because
            // IBarcodeScannerServiceUI is registered per resolve, resolving BarcodeScannerLoadport
            // and BarcodeScannerLeadframeLoader builds two wrappers around two separate scanners.
            // Registering the scanner as single instance would make both ids drive one scanner
            // object.
            container.RegisterKeyedService<ApplicationServiceUi<IBarcodeScannerServiceUI>, IApplicationServiceUi>(ServiceIds.BarcodeScannerLeadframeLoader);
            // From here on each wrapper receives a single-instance service UI, so resolving an id
            // again yields a new wrapper around the same service object. When that object
            // implements IApplicationServiceUi, LoadSharedClassesAsync reaches it each time.
            container.RegisterKeyedService<ApplicationServiceUi<ILoadportOHTAGVServiceUI>, IApplicationServiceUi>(ServiceIds.Loadport);
            container.RegisterKeyedService<ApplicationServiceUi<ISecsGemUsingFablinkServiceUI>, IApplicationServiceUi>(ServiceIds.SecsGem);
            container.RegisterKeyedService<ApplicationServiceUi<ITableMapSetupServiceUI>, IApplicationServiceUi>(ServiceIds.TableMap);
            container.RegisterKeyedService<ApplicationServiceUi<ITouchdownPositionSensorServiceUI>, IApplicationServiceUi>(ServiceIds.TouchdownPositionSensor);
            container.RegisterKeyedService<ApplicationServiceUi<IMapVariableNameToFieldNameServiceUI>, IApplicationServiceUi>(ServiceIds.MapVariablesToFieldNames);
            container.RegisterKeyedService<ApplicationServiceUi<IMockDigitalIoServiceUi>, IApplicationServiceUi>(ServiceIds.MockDigitalIo);
            container.RegisterKeyedService<ApplicationServiceUi<IWorkholderForLeadframesAutoAdjustableServiceUi>, IApplicationServiceUi>(ServiceIds.AutoAdjustableWorkholder);
            container.RegisterKeyedService<ApplicationServiceUi<IAutoClamperServiceUi>, IApplicationServiceUi>(ServiceIds.AutoClamper);
            container.RegisterKeyedService<ApplicationServiceUi<IAutogradingServiceUI>, IApplicationServiceUi>(ServiceIds.AutoGrader);
            container.RegisterKeyedService<ApplicationServiceUi<IImageProcessingServiceUI>, IApplicationServiceUi>(ServiceIds.ImageProcessor);
            container.RegisterKeyedService<ApplicationServiceUi<ILightCurtainServiceUi>, IApplicationServiceUi>(ServiceIds.LightCurtain);
            container.RegisterKeyedService<ApplicationServiceUi<IMockBarcodeScannerServiceUi>, IApplicationServiceUi>(ServiceIds.MockBarcodeScanner);
            container.RegisterKeyedService<ApplicationServiceUi<IMockLeadframeWorkholderServiceUi>, IApplicationServiceUi>(ServiceIds.MockLeadframeWorkholder);
            container.RegisterKeyedService<ApplicationServiceUi<IMockLeadframeLoaderServiceUi>, IApplicationServiceUi>(ServiceIds.MockLeadframeLoader);
            container.RegisterKeyedService<ApplicationServiceUi<IMockLightCurtainServiceUi>, IApplicationServiceUi>(ServiceIds.MockLightCurtain);
            container.RegisterKeyedService<ApplicationServiceUi<IMockSmemaSimpleInlineMachineServiceUi>, IApplicationServiceUi>(ServiceIds.MockSmemaInlineMachine);
            container.RegisterKeyedService<ApplicationServiceUi<IMockPtiRequestRecipeNameServiceUi>, IApplicationServiceUi>(ServiceIds.MockPtiRequestRecipeName);
            container.RegisterKeyedService<ApplicationServiceUi<IMockStacklightServiceUI>, IApplicationServiceUi>(ServiceIds.MockStacklight);
            container.RegisterKeyedService<ApplicationServiceUi<IMockCameraServiceUi>, IApplicationServiceUi>(ServiceIds.MockCamera);

            // Nothing is resolved here, so further registrations, for example by an override, can
            // still be added before the builder is built and loaded into the resolver.
            return container;
        }
    }
}
