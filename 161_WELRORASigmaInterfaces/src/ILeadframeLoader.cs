/*
 * Controls a leadframe loader. It manages named leadframe and magazine parameter sets, checks and
 * applies recipes, feeds in and discharges magazines, and transfers leadframes between loader and
 * tester. Parameter sets are added, looked up by name, edited by passing the old and new versions,
 * and removed. Methods that drive hardware take a cancellation token. Whether the loader needs
 * adjusting is reported through out flags rather than return values.
 */
using System.Collections.Generic;
using WELRORA.NuGet.MainExceptionHandler.Helper;
using System.Threading;

namespace WELRORA.SigmaInterfaces
{
    public interface ILeadframeLoader : ILoader
    {
        /// <summary>
        /// State flags for the connection, the running system, adjustability, a loaded leadframe
        /// and readiness for loading.
        /// </summary>
        bool Connected { get; }
        bool SystemRunning { get; }
        bool IsAdjustable { get; }
        bool LeadframeLoaded { get; }
        string NameOfLastLeadframeParameters { get; }
        bool ReadyForLoading { get; }
        bool SupportsMagazineInfeedDischarge { get; }
        /// <summary>
        /// The leadframe and magazine parameter sets the machine is set up for, plus the parameters
        /// used for handling leadframes.
        /// </summary>
        ILeadframeParameters LeadframeParametersMachineIsSetupFor { get; }
        IMagazineParameters MagazineParametersMachineIsSetupFor { get; }
        IParametersForHandlingLeadframes LeadframeParametersForHandling { get; }
        void AddLeadframeParameter(ILeadframeParameters leadframeParameters);
        void SetLeadframeParameters(ILeadframeParameters leadframeParameters);
        void RemoveLeadframeParameter(ILeadframeParameters leadframeParameters);
        ILeadframeParameters LookupLeadframeParameters(string name);
        void AddMagazineParameter(IMagazineParameters magazineParameters);
        void RemoveMagazineParameter(IMagazineParameters magazineParameters);
        IMagazineParameters LookupMagazineParameters(string name);
        /// <summary>
        /// Checks a leadframe and magazine pair and reports through the out flag whether the loader
        /// must be adjusted for it.
        /// </summary>
        void CheckMagazineParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderNeedsToBeAdjusted);
        void CheckStateForLoadingOrUnloading(CancellationToken cancellationToken);
        void DischargeMagazine(CancellationToken cancellationToken);
        void InfeedMagazine(CancellationToken cancellationToken);
        /// <summary>
        /// Only this prepare step receives the leadframe parameters;
        /// TransferLeadframeFromTesterToLoader takes just a token.
        /// </summary>
        void PrepareTransferLeadframeFromTesterToLoader(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken);
        void ReadSlotsWithSlotSensor(CancellationToken cancellationToken);
        /// <summary>
        /// Applies a leadframe and magazine pair as the recipe; the out flag says whether applying
        /// it will adjust the loader.
        /// </summary>
        void SetRecipeParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters,
            out bool leadframeLoaderWillBeAdjusted, CancellationToken cancellationToken);
        void TransferLeadframeFromTesterToLoader(CancellationToken cancellationToken);

        /// <summary>
        /// Marked to skip exception-handling interception; it takes the slot number to transfer
        /// from as well as both parameter sets.
        /// </summary>
        [SkipExceptionHandlingInterception]
        void TransferLeadframeFromLoaderToTester(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, int slotNr, CancellationToken cancellationToken);

        void ChangeMagazine(CancellationToken cancellationToken);
        void CheckSelectedLeadframe(string nameLeadFrame, bool overwriteCurrentlySelectedLeadframe);
        /// <summary>
        /// Edits take both the old and the new parameter object, so the old one can be found and
        /// replaced.
        /// </summary>
        void EditLeadframeParameter(ILeadframeParameters removedLeadframeParameters, ILeadframeParameters editedLeadframeParameters);
        void EditMagazineParameter(IMagazineParameters removedMagazineParameters, IMagazineParameters editedMagazineParameters);
        void EditParametersForHandlingLeadframes(IParametersForHandlingLeadframes parametersForHandlingLeadframes);
        IEnumerable<string> GetConfigFilesLeadFrameLoader();
        List<string> GetNamesOfLeadframes();
        ILeadframeParameters GetLastLeadframeParameters();
        void InitLeadframeDataStructures();
        IEnumerable<ILeadframeParameters> GetLeadframeParameters();
        IEnumerable<IMagazineParameters> GetMagazineParameters();
        /// <summary>
        /// Counts of elements in a row and of leadframes in a magazine.
        /// </summary>
        int GetNumberOfElementsInARow();
        int GetNumberOfLeadframesInMagazine();
    }
}
