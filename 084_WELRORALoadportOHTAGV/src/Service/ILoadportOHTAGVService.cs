/*
 * Declares the load port service that the PLC group talks back to. InitializeLoadport supplies the
 * host link, the system state, the load port model and the settings. The cycle and wait methods
 * move magazines, the safety methods handle an opened safety circuit, and the messaging members
 * carry raw and JSON traffic to and from the PLC.
 */
using System.Threading;
using System.Threading.Tasks;
using WELRORA.ApplicationService.Models;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Loadport_OHT_AGV.Service
{
    /// <summary>
    /// The load port: its cycles (load, unload, decenter, leadframe loader), the safety reset and
    /// the messages to and from its PLC.
    /// </summary>
    public interface ILoadportOHTAGVService
    {
        void InitializeLoadport(ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUI, ISystemStateManager systemStateManager, Loadport loadport, LoadportServiceSettings loadportConfigModel, CancellationToken cancellationToken);

        void Load(CancellationToken cancellationToken);
        void LoadToDecenter(CancellationToken cancellationToken);
        void LoadToLeadframeLoader(CancellationToken cancellationToken);
        void Unload(CancellationToken cancellationToken);
        void UnloadFromDecenter(CancellationToken cancellationToken);
        void UnloadFromLeadframeLoader(CancellationToken cancellationToken);

        void WaitMoveMagazineToLeadframeLoaderReady(double maxWaitTime, CancellationToken cancellationToken);
        void WaitMoveMagazineToLoadReady(double maxWaitTime, CancellationToken cancellationToken);
        void WaitMoveMagazineToUnloadReady(double maxWaitTime, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a Task, unlike the UI interface's void version; GroupPLC calls it with true when
        /// the safety circuit opens and false when it closes.
        /// </summary>
        Task NotifyUnsafe(bool @unsafe);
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
