/*
 * Holds one loaded automation together with its indexed tree and number, and serves them to a run
 * window and to an editor control. LoadAutomationProgram disposes the previous automation, points
 * the model services at the new one, builds it from bytes and indexes it. The run window is
 * single: showing it again only restores and activates it, and its Closed handler clears the
 * window and view model that Run, Pause, Resume and Stop use. Initialize must come before loading
 * or saving, because both use the model services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AutomationModel;
using AutomationModel.Entries;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.AutomationRunOrEditService.ServiceUI
{
    /// <summary>
    /// Owns the loaded automation: the run window and the editor control work on the same instance,
    /// which is only disposed when another program is loaded over it.
    /// </summary>
    public class AutomationRunOrEditServiceUI : IAutomationRunOrEditServiceUI
    {
        private const string SlotNumbersParameter = "SlotNumbers";

        private IAutomationModelServices _automationModelServices;
        private bool _editMode;
        private Automation _automation;
        private IndexedAutomation _indexedAutomation;
        /// <summary>
        /// Null while nothing is loaded; it is set and cleared together with _automation.
        /// </summary>
        private int? _automationNr;
        private ViewWindowRunAutomation _runWindow;
        private ViewModelWindowRunAutomation _runViewModel;

        public void Initialize(IAutomationModelServices automationModelServices)
        {
            _automationModelServices = automationModelServices;
        }

        public IAutomationModelServices GetAutomationModelServices() => _automationModelServices;

        public bool EditMode() => _editMode;

        public void SetEditMode(bool editMode)
        {
            _editMode = editMode;
        }

        public bool IsAutomationWithAutomationNrAlreadyLoaded(int automationNr)
        {
            // True only for a loaded automation with that number; after UnloadAutomation both
            // fields are null, so this returns false.
            return _automation != null && _automationNr == automationNr;
        }

        public void LoadAutomationProgram(string automationName, int automationNr, byte[] automation, ITester tester,
            IMapVariableNameToFieldNameServiceUI mappingService, IDictionary<string, string> optionalStartParameters = null)
        {
            // The old automation is disposed before the new one is built, so if building throws,
            // nothing stays loaded.
            UnloadAutomation();

            // The services must name this automation before it takes them over, as they hand the
            // remote host parameters to its run settings.
            _automationModelServices.SetAutomation(automationName, automationNr, tester);
            var loaded = new Model().GetAutomation(automation, tester);
            loaded.AutomationName = automationName;
            loaded.AutomationNumber = automationNr;
            loaded.SetAutomationModelServices(_automationModelServices);
            loaded.ActiveRunSettings.MappingVariableNameToFieldNameServiceUI = mappingService;

            // Example: "3,5" gives slots [3, 5]. An empty or non-numeric item makes int.Parse
            // throw, and then nothing is loaded.
            if (optionalStartParameters != null && optionalStartParameters.TryGetValue(SlotNumbersParameter, out string slotIDs))
            {
                // Every comma separated item must be a number; the same slots go to every remotely
                // controlled load entry.
                List<int> slotNumbers = slotIDs.Split(',').Select(int.Parse).ToList();
                foreach (var entry in loaded.GetEntriesOfType<IRemoteControlledLeadframeLoadEntry>())
                {
                    entry.SetRemotelyControlledSlotNumbers(slotNumbers);
                }
            }

            // The three fields are assigned only after indexing succeeds, so they never describe
            // half a load.
            loaded.AutomationTreeStructureToIndexedAutomationTreeStructure(out IndexedAutomationEntryContainer indexed);
            _automation = loaded;
            _indexedAutomation = (IndexedAutomation)indexed;
            _automationNr = automationNr;
        }

        /// <summary>
        /// Requires a loaded automation. The heights are set, and then the index is rebuilt so that
        /// any added entry is in it.
        /// </summary>
        public void PrepareAutomationAsEasyAutomation(bool pull, double lowerLimit, double safeHeight, double alignmentHeight, double sampleHeight)
        {
            _automation.EasyAutomation.IsEnabled = true;
            _automation.EasyAutomation.SafeHeight = safeHeight;
            _automation.EasyAutomation.AlignmentHeight = alignmentHeight;
            _automation.EasyAutomation.SampleHeight = sampleHeight;
            // Only a pull (hook) test has the extra step that sets the lower limit.
            if (pull)
            {
                var entry = new LowerLimitEntry { ZPosition = lowerLimit };
                entry.SetParent(_automation);
                _automation.AutomationEntries.Add(entry);
            }
            // Calling this twice with pull true appends a second LowerLimitEntry.
            _automation.AutomationTreeStructureToIndexedAutomationTreeStructure(out IndexedAutomationEntryContainer indexed);
            _indexedAutomation = (IndexedAutomation)indexed;
        }

        public void SaveCurrentAutomation()
        {
            if (_automation == null)
            {
                return;
            }
            // The services may have been pointed at another automation since this one was loaded.
            _automationModelServices.SetAutomation(_automation.AutomationName, _automationNr, _automation.GetTester());
            byte[] bytes = _automation.GetByteArray();
            // Saves only when the services report that storage is required; a null byte array is
            // never saved.
            if (bytes != null && _automationModelServices.CheckIfStorageIsRequired(bytes))
            {
                _automationModelServices.SaveAutomation(bytes);
            }
        }

        public void ClearCurrentAutomation()
        {
            // Drops the remote online link the automation took over when it was loaded.
            if (_automation?.ActiveRunSettings != null)
            {
                _automation.ActiveRunSettings.RemoteHostParameters = null;
            }
        }

        public void ShowRunAutomationWindow(Window parentWindow)
        {
            if (_runWindow != null)
            {
                if (_runWindow.WindowState == WindowState.Minimized)
                {
                    _runWindow.WindowState = WindowState.Normal;
                }
                _runWindow.Activate();
                return;
            }
            if (_automation == null)
            {
                return;
            }

            // Started as from the editor: this service keeps the automation after the window closes.
            var viewModel = new ViewModelWindowRunAutomation(_automation, _indexedAutomation, _indexedAutomation.GetAutomationStartIndex(), true);
            var window = new ViewWindowRunAutomation(viewModel) { Owner = parentWindow };
            // Clears the fields only if they still refer to this window, so a Closed event from an
            // older window does not clear a newer one.
            window.Closed += (s, e) =>
            {
                if (_runWindow == window)
                {
                    _runWindow = null;
                    _runViewModel = null;
                }
            };
            _runWindow = window;
            _runViewModel = viewModel;
            window.Show();
        }

        public void ClearRunWindow()
        {
            // Closing raises Closed, which resets _runWindow and _runViewModel.
            _runWindow?.Close();
        }

        /// <summary>
        /// Throws unless a run window is open. The window becomes the parent window for run
        /// settings, and the token source is cleared whether the run ends, fails or is cancelled.
        /// Because of ConfigureAwait(false), the finally block may run off the UI thread.
        /// </summary>
        public async Task RunCurrentAutomationAsync()
        {
            var viewModel = _runViewModel ?? throw new InvalidOperationException("No automation run window is open");
            GenericRunSettings.ParentWindow = _runWindow;
            try
            {
                await viewModel.RunAutomationAsync().ConfigureAwait(false);
            }
            finally
            {
                viewModel.ClearTokenSource();
            }
        }

        public void PauseCurrentAutomation()
        {
            _runViewModel?.Pause();
        }

        public void ResumeCurrentAutomation()
        {
            _runViewModel?.Resume();
        }

        public Task StopCurrentAutomationAsync(string message)
        {
            // Without a run window this returns a completed task, so callers can always await it.
            return _runViewModel?.Stop(message) ?? Task.CompletedTask;
        }

        public Tuple<bool, int, int> GetRunStatisticsFromCurrentAutomation()
        {
            // Returns (pass, measurements, failures), or (false, 0, 0) with no automation or
            // storage. For example, 10 measurements with 0 failed and no abort give (true, 10, 0);
            // with 2 failed the result is (false, 10, 2).
            RunStorage storage = _automation?.RunAutomationStorage;
            if (storage == null)
            {
                return Tuple.Create(false, 0, 0);
            }
            bool pass = !storage.AutomationAborted && storage.TotalNrFailedMeasLastRun == 0;
            return Tuple.Create(pass, storage.TotalNrMeasurements, storage.TotalNrFailedMeasLastRun);
        }

        /// <summary>
        /// Each call builds a new editor view model over the same automation and index that the run
        /// window uses.
        /// </summary>
        public UserControl GetAutomationEditorControl(IUserRightsEvaluator userRightsEvaluator, Window parentWindow)
        {
            // The control registers its own window as the parent of run settings once loaded.
            return new ViewUserControlAutomationEditor(new ViewModelAutomationEditor(_automation, _indexedAutomation, userRightsEvaluator));
        }

        /// <summary>
        /// Disposes the current automation and clears its fields; an open run window is left as it
        /// is.
        /// </summary>
        private void UnloadAutomation()
        {
            _automation?.Dispose();
            _automation = null;
            _indexedAutomation = null;
            _automationNr = null;
        }
    }
}
