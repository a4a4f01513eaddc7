/*
 * Thin facade the application uses to drive the loadport: it wires up the service once, then
 * forwards every command and query to it. InitializeLoadportOHTAGVServiceUI builds the setup
 * container and binds the shared Loadport model. It makes sure the model has a communicator,
 * resolves the service and initializes it with that same model. Until that has run, both private
 * references are null and every other member throws NullReferenceException. The Ready properties
 * read straight from the model, so they show whatever was last written there.
 */
using System.Threading;
using System.Collections.Generic;

using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.Loadport_OHT_AGV.Service;
using WELRORA.Loadport_OHT_AGV.Bootstrap;

using WELRORA.ApplicationService.Models;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.Communicators;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Loadport_OHT_AGV.ServiceUI
{
    public class LoadportOHTAGVServiceUI : ILoadportOHTAGVServiceUI, ILoadport
    {
        /// <summary>
        /// Defaults to ServiceIds.Loadport; the public setter allows a different id.
        /// </summary>
        public ServiceIds ServiceId { get; set; } = ServiceIds.Loadport;

 

        ILoadportOHTAGVService _loadportOHTAGVService;
        /// <summary>
        /// The same Loadport instance the service is initialized with, read directly by the Ready
        /// properties.
        /// </summary>
        Loadport _loadport;

        public bool ReadyForLoading =>
            _loadport.ReadyForLoading;

        public bool ReadyForUnloading =>
            _loadport.ReadyForUnloading;

        public bool ReadyForLeadframeLoaderProcessing =>
            _loadport.ReadyForLeadframeLoaderProcessing;

        public void InitializeLoadportOHTAGVServiceUI(ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUI,
                                                       ISystemStateManager systemStateManager,
                                                       GenericContainerBuilder sigmaMainNugetPackageModuleContainer,
                                                       Loadport loadport,
                                                       LoadportServiceSettings loadportConfigModel,
                                                       CancellationToken cancellationToken)
        {
            // Bootstrap registers the setup services; Build must run before the Resolve call
            // below.
            GenericContainerBuilder containerBuilderSetup = new LoadportSetupContainer().Bootstrap();

            containerBuilderSetup.Build();

            _loadport = loadport;
            // An existing communicator is kept, so repeated initialization reuses the same object.
            // Only when none is set is a TCP communicator resolved by key from the main container,
            // with host, address, port and buffer size taken from the settings and
            // connectTimeoutInSeconds passed as 0.
            _loadport._communicatorToDevice = _loadport._communicatorToDevice ??
                                              sigmaMainNugetPackageModuleContainer.ResolveKeyed<ICommunicatorServiceBase>(
                                                  CommunicatorTypes.Tcp, new Dictionary<string, object>
                                                  {
                                                      { "hostName", loadportConfigModel.HostName },
                                                      { "ipAddress", loadportConfigModel.IpAddress },
                                                      { "port", loadportConfigModel.PortNumber },
                                                      { "inBufferSize", loadportConfigModel.InBufferSize },
                                                      { "connectTimeoutInSeconds", 0 },
                                                  });

            //it must be resolved as instance because Loadport must change the instance and NOT only the content of the instance
            //(containerBOOTSTRAP must be done before, else there will be not such service exception)
            _loadportOHTAGVService = containerBuilderSetup.Resolve<ILoadportOHTAGVService>();

            // Passing the same model means the service and this facade read and write one shared
            // state object.
            _loadportOHTAGVService.InitializeLoadport(secsGemUsingFablinkServiceUI, systemStateManager, _loadport, loadportConfigModel, cancellationToken);
        }

        /// <summary>
        /// This and the members below forward their arguments, cancellation tokens included,
        /// unchanged to the service; the facade adds no checks of its own.
        /// </summary>
        public void Load(CancellationToken cancellationToken) => _loadportOHTAGVService.Load(cancellationToken);

        public void LoadToDecenter(CancellationToken cancellationToken) => _loadportOHTAGVService.LoadToDecenter(cancellationToken);

        public void LoadToLeadframeLoader(CancellationToken cancellationToken) => _loadportOHTAGVService.LoadToLeadframeLoader(cancellationToken);

        public void NotifyUnsafe(bool @unsafe) => _loadportOHTAGVService.NotifyUnsafe(@unsafe);

        public void OnlineStateChanged(bool newState) => _loadportOHTAGVService.OnlineStateChanged(newState);

        /// <summary>
        /// Takes raw JSON text, unlike the parts' ParseMessage methods, which take an already
        /// parsed JObject.
        /// </summary>
        public void ParseMessage(string jsonString) => _loadportOHTAGVService.ParseMessage(jsonString);

        public void Receive(byte[] bytes) => _loadportOHTAGVService.Receive(bytes);

        public void ResetSafetyAndContinue() => _loadportOHTAGVService.ResetSafetyAndContinue();

        public void ResetSafetyAndStop() => _loadportOHTAGVService.ResetSafetyAndStop();

        public void Send(string message) => _loadportOHTAGVService.Send(message);

        public void Send(byte[] message) => _loadportOHTAGVService.Send(message);

        public void SendWatchdogMessage() => _loadportOHTAGVService.SendWatchdogMessage();

        public void Test() => _loadportOHTAGVService.Test();

        public void Unload(CancellationToken cancellationToken) => _loadportOHTAGVService.Unload(cancellationToken);

        public void UnloadFromDecenter(CancellationToken cancellationToken) => _loadportOHTAGVService.UnloadFromDecenter(cancellationToken);

        public void UnloadFromLeadframeLoader(CancellationToken cancellationToken) => _loadportOHTAGVService.UnloadFromLeadframeLoader(cancellationToken);

        /// <summary>
        /// maxWaitTime is passed through as given; its unit and handling are decided by the
        /// service.
        /// </summary>
        public void WaitMoveMagazineToLeadframeLoaderReady(double maxWaitTime, CancellationToken cancellationToken) =>
            _loadportOHTAGVService.WaitMoveMagazineToLeadframeLoaderReady(maxWaitTime, cancellationToken);

        public void WaitMoveMagazineToLoadReady(double maxWaitTime, CancellationToken cancellationToken) => _loadportOHTAGVService.WaitMoveMagazineToLoadReady(maxWaitTime, cancellationToken);

        public void WaitMoveMagazineToUnloadReady(double maxWaitTime, CancellationToken cancellationToken) =>
            _loadportOHTAGVService.WaitMoveMagazineToUnloadReady(maxWaitTime, cancellationToken);
    }
}
