/*
 * Simulates a leadframe loader with an array of slot flags and the number of the slot whose strip
 * is out, both guarded by one lock. LoadCarrier fills every slot, using the magazine size from the
 * parameter service, and UnloadCarrier drops the array. Strips then move one at a time:
 * TransferLeadframeFromLoaderToTester empties a slot and records it,
 * PrepareTransferLeadframeFromTesterToLoader checks that this slot is still free, and
 * TransferLeadframeFromTesterToLoader fills it again. Loading, unloading and the recipe checks
 * read the recipe the machine is set up for from the parameter service's model.
 */
namespace WELRORA.Mock.LeadframeLoader.Services
{
    using System.Linq;
    using System.Threading;
    using CoreCondorSigma;
    using LeadframeLoadingAlgorithmService.ServiceUI;
    using Mock.LeadframeLoader.Interfaces;
    using NuGet.MainLogger.Services;
    using SecsGemUsingFabLink.ServiceUI;
    using SharedClasses;
    using SigmaInterfaces;
    using UtilsManaged;

    /// <summary>
    /// The simulated leadframe loader: a magazine with one strip per slot once it is loaded. A
    /// strip leaves its slot for the tester and goes back into the same slot; an empty slot or a
    /// missing magazine stops the loading. Loading and unloading run the loading algorithm, which
    /// calls back into the transfer members.
    /// </summary>
    internal class MockLeadframeLoaderService : IMockLeadframeLoaderService
    {
        private ILeadframeLoadingAlgorithmServiceUi _loadingAlgorithm;
        private IMainLoggerInterceptor _logger;
        private IMockLeadframeLoaderParameterService _parameterService;
        /// <summary>
        /// Guards _slots and _slotOfStripOnTester together, because the transfer steps read one of
        /// them and write the other.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>Per slot (index 0 is slot 1): a strip is in it. Null while no magazine is loaded.</summary>
        private bool[] _slots;

        /// <summary>The slot the strip now on the tester came from (0: none).</summary>
        private int _slotOfStripOnTester;

        /// <summary>
        /// Must run before the other members, since they dereference the stored parameter service
        /// and loading algorithm. Only _logger is used with ?., so a null logger is tolerated.
        /// </summary>
        public void Initialize(ILeadframeLoadingAlgorithmServiceUi loadingAlgorithm, IMainLoggerInterceptor logger, ILoadport loadport,
            ISecsGemUsingFablinkServiceUI secsGemUsingFablink, IMockLeadframeLoaderParameterService parameterService, ITester bondTester)
        {
            _loadingAlgorithm = loadingAlgorithm;
            _logger = logger;
            _parameterService = parameterService;
        }

        public void LoadCarrier(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Read outside the lock. A size of 0 gives an empty array: the magazine counts as
            // present, but every slot number is then out of range. A negative size makes
            // Enumerable.Repeat throw ArgumentOutOfRangeException before _slots changes.
            int nrOfSlots = _parameterService.GetNumberOfLeadframesInMagazine();
            lock (_lock)
            {
                // The new array marks every slot full, including the slot whose strip is still on
                // the tester, and _slotOfStripOnTester keeps its value.
                _slots = Enumerable.Repeat(true, nrOfSlots).ToArray();
            }
            Utils.ReportProgress($"Magazine with {nrOfSlots} strips loaded");
        }

        public void UnloadCarrier(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (_lock)
            {
                // Null is the no-magazine state that CheckStateForLoadingOrUnloading tests for.
                _slots = null;
            }
            Utils.ReportProgress("Magazine unloaded");
        }

        public string LoadSubstrate(int slotNr, bool stripIdRequired, CancellationToken cancellationToken)
        {
            var model = _parameterService.GetModel();
            // Uses the recipe the machine is set up for, not one passed in, and returns the
            // algorithm's result as it is.
            return _loadingAlgorithm.Load(slotNr, model.LeadframeParametersMachineIsSetupFor, model.MagazineParametersMachineIsSetupFor,
                model.ParametersForHandlingLeadframes, stripIdRequired, cancellationToken);
        }

        public bool UnloadSubstrate(CancellationToken cancellationToken)
        {
            var model = _parameterService.GetModel();
            return _loadingAlgorithm.Unload(model.LeadframeParametersMachineIsSetupFor, model.ParametersForHandlingLeadframes, cancellationToken);
        }

        /// <summary>
        /// The loader must be adjusted when it is not set up for the magazine yet.
        /// </summary>
        public void CheckMagazineParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderNeedsToBeAdjusted)
        {
            var current = _parameterService.GetModel().MagazineParametersMachineIsSetupFor;
            // Only the names are compared. Example: set up for magazine "A" and asked for "A"
            // gives false; asked for "B", or with nothing set up, it gives true.
            leadframeLoaderNeedsToBeAdjusted = current == null || current.Name != magazineParameters.Name;
        }

        public void CheckStateForLoadingOrUnloading(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (_lock)
            {
                if (_slots == null)
                {
                    // The slot members call this first, so they fail with this error instead of a
                    // NullReferenceException on _slots.
                    throw new ErrorLoadingLeadframeException("No magazine in the leadframe loader", SubstrateLoadingErrors.NoSubstratePresent);
                }
            }
        }

        public void DischargeMagazine(CancellationToken cancellationToken)
        {
            UnloadCarrier(cancellationToken);
        }

        public void InfeedMagazine(CancellationToken cancellationToken)
        {
            LoadCarrier(cancellationToken);
        }

        public void ChangeMagazine(CancellationToken cancellationToken)
        {
            // Unloading and then loading leaves the new magazine full, whatever was taken out of
            // the old one.
            UnloadCarrier(cancellationToken);
            LoadCarrier(cancellationToken);
        }

        public void ReadSlotsWithSlotSensor(CancellationToken cancellationToken)
        {
            CheckStateForLoadingOrUnloading(cancellationToken);
            lock (_lock)
            {
                // Example: with 10 slots and the strip of slot 3 on the tester, this reports "9 of
                // 10 slots hold a strip".
                Utils.ReportProgress($"{_slots.Count(s => s)} of {_slots.Length} slots hold a strip");
            }
        }

        public void SetRecipeParameters(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, out bool leadframeLoaderWillBeAdjusted, CancellationToken cancellationToken)
        {
            // The flag is computed before the new recipes are stored, so it compares against the
            // previous magazine. If cancellation happens at the next line, both recipes stay as
            // they were.
            CheckMagazineParameters(leadframeParameters, magazineParameters, out leadframeLoaderWillBeAdjusted);
            cancellationToken.ThrowIfCancellationRequested();
            _parameterService.SetLeadframeParameters(leadframeParameters);
            _parameterService.SetMagazineParameters(magazineParameters);
        }

        public void CheckSelectedLeadframe(string nameLeadFrame, bool overwriteCurrentlySelectedLeadframe)
        {
            var current = _parameterService.GetModel().LeadframeParametersMachineIsSetupFor;
            // A matching name means nothing to do. With nothing set up, current is null and the
            // name comparison is skipped.
            if (current != null && current.Name == nameLeadFrame)
            {
                return;
            }
            if (!overwriteCurrentlySelectedLeadframe)
            {
                throw new LeadframeLoaderException($"The leadframe loader is set up for '{current?.Name}', not for '{nameLeadFrame}'", ApplicationErrors.WrongLeadframeSelected);
            }
            // Only the leadframe recipe changes here; the magazine recipe stays as it is.
            _parameterService.SetLeadframeParameters(_parameterService.LookupLeadframeParameters(nameLeadFrame));
        }

        /// <summary>
        /// Takes the strip out of the slot (slot 1 is the first); an empty slot stops the loading.
        /// </summary>
        public void TransferLeadframeFromLoaderToTester(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, int slotNr, CancellationToken cancellationToken)
        {
            CheckStateForLoadingOrUnloading(cancellationToken);
            lock (_lock)
            {
                // Slot numbers start at 1: with 10 slots, 1 to 10 pass and 0 or 11 throw.
                if (slotNr < 1 || slotNr > _slots.Length)
                {
                    throw new LeadframeLoaderException($"Slot {slotNr} is not in the magazine (1 .. {_slots.Length})", ApplicationErrors.LeadframeSlotNumberNotValid);
                }
                if (!_slots[slotNr - 1])
                {
                    throw new ErrorLoadingLeadframeException($"No strip in slot {slotNr}", SubstrateLoadingErrors.NoSubstratePresent);
                }
                // The slot is emptied and recorded under one lock, so the return trip sees both
                // changes together. Only one strip is tracked: a second transfer before the return
                // overwrites _slotOfStripOnTester.
                _slots[slotNr - 1] = false;
                _slotOfStripOnTester = slotNr;
            }
            _logger?.Logger.Information($"Mock leadframe loader: strip of slot {slotNr} moved to the tester");
        }

        public void PrepareTransferLeadframeFromTesterToLoader(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken)
        {
            CheckStateForLoadingOrUnloading(cancellationToken);
            lock (_lock)
            {
                // Fails when no strip is out (value 0), or when its slot has been filled again in
                // the meantime, for example by LoadCarrier or ChangeMagazine.
                if (_slotOfStripOnTester == 0 || _slots[_slotOfStripOnTester - 1])
                {
                    throw new LeadframeLoaderException("No free slot to take the strip back", ApplicationErrors.UnloadingLeadframeError);
                }
            }
        }

        public void TransferLeadframeFromTesterToLoader(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            int slotNr;
            lock (_lock)
            {
                // Relies on PrepareTransferLeadframeFromTesterToLoader having passed. With no
                // strip out, slotNr is 0 and index -1 throws IndexOutOfRangeException.
                slotNr = _slotOfStripOnTester;
                _slots[slotNr - 1] = true;
                _slotOfStripOnTester = 0;
            }
            _logger?.Logger.Information($"Mock leadframe loader: strip back in slot {slotNr}");
        }
    }
}
