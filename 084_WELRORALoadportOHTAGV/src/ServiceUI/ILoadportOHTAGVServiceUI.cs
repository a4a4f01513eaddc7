/*
 * Declares the UI-side load port facade. It extends ILoadport, takes an extra container builder at
 * initialization, and repeats the service's cycle, wait, safety and messaging members at this
 * level.
 */
using System.Threading;
using WELRORA.ApplicationService.Models;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Loadport_OHT_AGV.ServiceUI
{
    /// <summary>
    /// The load port as the application service "Loadport" offers it to the main program.
    /// </summary>
    public interface ILoadportOHTAGVServiceUI : ILoadport
    {
        /// <summary>
        /// Settable, unlike the other members, so its value is assigned from outside the
        /// implementation.
        /// </summary>
        ServiceIds ServiceId { get; set; }

        /// <summary>
        /// Takes the parameters of ILoadportOHTAGVService.InitializeLoadport in the same order,
        /// with sigmaMainNugetPackageModuleContainer, a container builder, inserted third.
        /// </summary>
        void InitializeLoadportOHTAGVServiceUI(ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUI,
                                               ISystemStateManager systemStateManager,
                                               GenericContainerBuilder sigmaMainNugetPackageModuleContainer,
                                               Loadport loadport,
                                               LoadportServiceSettings loadportConfigModel,
                                               CancellationToken cancellationToken);

        void LoadToDecenter(CancellationToken cancellationToken);
        void LoadToLeadframeLoader(CancellationToken cancellationToken);
        /// <summary>
        /// The maintenance screen calls the two unload moves without a token.
        /// </summary>
        void UnloadFromDecenter(CancellationToken cancellationToken = default(CancellationToken));
        void UnloadFromLeadframeLoader(CancellationToken cancellationToken = default(CancellationToken));

        void WaitMoveMagazineToLeadframeLoaderReady(double maxWaitTime, CancellationToken cancellationToken);
        void WaitMoveMagazineToLoadReady(double maxWaitTime, CancellationToken cancellationToken);
        void WaitMoveMagazineToUnloadReady(double maxWaitTime, CancellationToken cancellationToken);

        /// <summary>
        /// Returns void, while the service's NotifyUnsafe returns a Task, so callers of this member
        /// have nothing to await.
        /// </summary>
        void NotifyUnsafe(bool @unsafe);
        void ResetSafetyAndContinue();
        void ResetSafetyAndStop();

        void OnlineStateChanged(bool newState);
        void ParseMessage(string jsonString);
        void Receive(byte[] bytes);
        void Send(string message);
        void Send(byte[] message);
        void SendWatchdogMessage();
        void Test();
    }
}
