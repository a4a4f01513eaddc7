using AutomationModel.Entries;
using AutomationModel.Services;
using AutomationModel.Views;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// View model of <see cref="ViewWindowRunAutomation"/>: runs the automation from a start index,
    /// stops, pauses and resumes it.
    /// </summary>
    public class ViewModelWindowRunAutomation : ViewModelBase, IDisposable
    {
        private Automation _automation;
        private IndexedAutomation _indexedAutomation;
        private readonly string _startIndex;
        private readonly bool _startedFromEditor;
        private CancellationTokenSource _tokenSource;

        /// <param name="startedFromEditor">The editor keeps the automation after the window closes, so it is not disposed here.</param>
        public ViewModelWindowRunAutomation(Automation automation, IndexedAutomation indexedAutomation, string startIndex, bool startedFromEditor)
        {
            _automation = automation;
            _indexedAutomation = indexedAutomation;
            _startIndex = startIndex;
            _startedFromEditor = startedFromEditor;
        }

        public void Load()
        {
            _indexedAutomation.AutomationStartIndex = _startIndex;
        }

        /// <summary>
        /// Runs the automation once (or continuously, as its run settings say). A second call while
        /// a run is going on does nothing.
        /// </summary>
        public Task RunAutomationAsync()
        {
            if (_tokenSource != null)
            {
                return Task.CompletedTask;
            }

            _tokenSource = new CancellationTokenSource();
            return AutomationServices.RunAutomationAsync(_automation.GetTester(), _indexedAutomation, _automation.AutomationName,
                _automation.ActiveRunSettings, nameof(RunAutomationAsync), false, _tokenSource.Token);
        }

        public void ClearTokenSource()
        {
            _tokenSource?.Dispose();
            _tokenSource = null;
        }

        public Task Stop(string message)
        {
            _tokenSource?.Cancel();
            return AutomationServices.StopAutomation(_automation, message, nameof(Stop));
        }

        public void Pause()
        {
            _automation.ShouldPause = true;
            _automation.OperatorActionRequiredToResume = true;
        }

        public void Resume()
        {
            _automation.ShouldPause = false;
        }

        /// <summary>
        /// True when no sample definition of the automation has a current (open) sample.
        /// </summary>
        public bool CurrentSampleIsClosed()
        {
            return _automation.SampleDefinitions.All(s => s.GetCurrentSampleNr() == 0);
        }

        /// <summary>
        /// Lets the operator choose the cells of each enabled matrix element that is selected during the run.
        /// </summary>
        public void SelectMatrixLocation()
        {
            foreach (var element in _automation.GetEntriesOfType<MatrixElementEntry>().Where(e => e.SelectDuringRun && !e.IsDisabled))
            {
                var viewmodel = new ViewModelMatrixSelector();
                viewmodel.SetupMatrix(element);
                UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowMatrixSelection { DataContext = viewmodel });
            }
        }

        public void UnloadAutomation()
        {
            if (!_startedFromEditor)
            {
                _automation?.Dispose();
            }

            _automation = null;
            _indexedAutomation = null;
        }

        public void Dispose()
        {
            ClearTokenSource();
        }
    }
}
