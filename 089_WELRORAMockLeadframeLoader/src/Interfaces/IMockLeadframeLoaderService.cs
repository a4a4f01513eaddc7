/*
 * Declares the operations of the simulated loader: moving magazines in and out, checking and
 * setting recipes, and moving strips between magazine slots and the tester. Initialize stores the
 * collaborators that the other members use, so it has to be called first. LoadSubstrate and
 * UnloadSubstrate hand the work to the loading algorithm; the Transfer members perform the single
 * steps.
 */
using System.Threading;
using WELRORA.LeadframeLoadingAlgorithmService.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.LeadframeLoader.Interfaces
{
    /// <summary>
    /// The simulated leadframe loader: a magazine of slots with strips that are moved to the
    /// tester and back with the loading algorithm.
    /// </summary>
    public interface IMockLeadframeLoaderService
    {
        void Initialize(ILeadframeLoadingAlgorithmServiceUi loadingAlgorithm, IMainLoggerInterceptor logger, ILoadport loadport,
            ISecsGemUsingFablinkServiceUI secsGemUsingFablink, IMockLeadframeLoaderParameterService parameterService, ITester bondTester);
        void LoadCarrier(CancellationToken cancellationToken);
        void UnloadCarrier(CancellationToken cancellationToken);
        /// <summary>
        /// Returns whatever the loading algorithm's Load returns for this slot; slot numbers start
        /// at 1.
        /// </summary>
        string LoadSubstrate(int slotNr, bool stripIdRequired, CancellationToken cancellationToken);
        bool UnloadSubstrate(CancellationToken cancellationToken);
        void CheckMagazineParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderNeedsToBeAdjusted);
        void CheckStateForLoadingOrUnloading(CancellationToken cancellationToken);
        void DischargeMagazine(CancellationToken cancellationToken);
        void InfeedMagazine(CancellationToken cancellationToken);
        void PrepareTransferLeadframeFromTesterToLoader(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken);
        void ReadSlotsWithSlotSensor(CancellationToken cancellationToken);
        /// <summary>
        /// The out flag is set before the recipes are stored, so it describes the state before this
        /// call.
        /// </summary>
        void SetRecipeParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderWillBeAdjusted, CancellationToken cancellationToken);
        void TransferLeadframeFromTesterToLoader(CancellationToken cancellationToken);
        /// <summary>
        /// slotNr starts at 1; a slot outside the magazine and an empty slot are reported as
        /// different errors.
        /// </summary>
        void TransferLeadframeFromLoaderToTester(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, int slotNr, CancellationToken cancellationToken);
        void ChangeMagazine(CancellationToken cancellationToken);
        void CheckSelectedLeadframe(string nameLeadFrame, bool overwriteCurrentlySelectedLeadframe);
    }
}
