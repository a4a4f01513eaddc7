/*
 * User control for the SPC test screen that wraps a ViewModelTestScreen and exposes it to
 * automation through IAutomationContainerControl and IMeasurementsCurrentSampleProvider. Grid and
 * list selection handlers copy the user's choice into the view model's selection lists, so
 * commands there act on what is highlighted. Nearly every interface member forwards straight to
 * the view model, sometimes under a different method name. DisposeDataContext tears the pair down
 * and nulls the view model, so only the selection handlers and DisposeDataContext itself stay
 * usable afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCModel.ViewModels;

using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;
using WELRORA.AutoFocus.Models;
using WELRORA.MoveApi;

using static WELRORA.UtilsManaged.Utils;

namespace WELRORA.SPCModel.Views
{
    public partial class ViewTestScreen : UserControl, IAutomationContainerControl, IMeasurementsCurrentSampleProvider
    {
        /// <summary>
        /// Same object as the DataContext. It is set once in the constructor and cleared only by
        /// DisposeDataContext.
        /// </summary>
        private ViewModelTestScreen _viewmodel;

        public ViewTestScreen(ViewModelTestScreen viewmodel)
        {
            InitializeComponent();
            _viewmodel = viewmodel;
            this.DataContext = viewmodel;
        }

        /// <summary>
        /// The rows chosen in the measurement grid are the measurements the commands act on.
        /// </summary>
        private void xcdgMeasurementData_SelectionChanged(object sender, Xceed.Wpf.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            // Selection events can still fire after DisposeDataContext, and this guard skips them.
            if (_viewmodel == null) return;
            // The list is cleared and refilled, so it mirrors the grid: selecting two rows after
            // four leaves exactly two. OfType drops any item that is not an ISPCMeasurement.
            _viewmodel.SelectedSPCMeasurements.Clear();
            _viewmodel.SelectedSPCMeasurements.AddRange(xcdgMeasurementData.SelectedItems.OfType<ISPCMeasurement>().ToList());
            // The single selected item becomes null when nothing is selected or the item is not an
            // ISPCMeasurement.
            _viewmodel.SelectedSPCMeasurement = xcdgMeasurementData.SelectedItem as ISPCMeasurement;
        }

        private void xcdgSampleData_SelectionChanged(object sender, Xceed.Wpf.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            if (_viewmodel == null) return;
            // Same clear-and-refill rule as the measurement grid, here for samples.
            _viewmodel.SelectedSPCSamples.Clear();
            _viewmodel.SelectedSPCSamples.AddRange(xcdgSampleData.SelectedItems.OfType<ISPCSample>().ToList());
            _viewmodel.SelectedSPCSample = xcdgSampleData.SelectedItem as ISPCSample;
        }

        /// <summary>
        /// The pictures chosen in the list are the ones delete acts on.
        /// </summary>
        private void lbMeasurementImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewmodel == null) return;
            // Only string items are kept, so the list holds the image entries exactly as the list
            // box shows them.
            _viewmodel.SelectedViewMeasurementImageFiles.Clear();
            _viewmodel.SelectedViewMeasurementImageFiles.AddRange(lbMeasurementImages.SelectedItems.OfType<string>().ToList());
        }

        public void ResetRunStatistics()
        {
            // There is no null guard here or in the other forwards, so calling them after
            // DisposeDataContext throws.
            _viewmodel.ResetRunStatistics();
        }

        public Tuple<ISPCMeasurement, ENMeasurementSavedStates> AutomationMeasurementSave(CondorSigma.IMeasurement measurement,
                                                                                         double corrFactor,
                                                                                         int automationNr,
                                                                                         int runNr,
                                                                                         bool export,
                                                                                         string matrixLocationsIdentifier)
        {
            // The single-measurement save returns the stored measurement with its save state,
            // which DisposeDataContext's neighbour DisableMeasurement accepts back.
            return _viewmodel.AutomationMeasurementSave(measurement, corrFactor, automationNr, runNr, export, matrixLocationsIdentifier);
        }

        public void AutomationMeasurementSave(List<CondorSigma.IMeasurement> measurements,
                                              double corrFactor,
                                              int automationNr,
                                              int runNr,
                                              bool export,
                                              string matrixLocationsIdentifier)
        {
            // The list variant forwards the same settings for every measurement and returns
            // nothing to the caller.
            _viewmodel.AutomationMeasurementSave(measurements, corrFactor, automationNr, runNr, export, matrixLocationsIdentifier);
        }

        public string GetMeasurementFileNameWithAdditionalInfo(int sampleNr, int measurementNr)
        {
            return _viewmodel.GetMeasurementFileNameWithAdditionalInfo(sampleNr, measurementNr);
        }

        public void CloseCurrentSample(int sampleNr)
        {
            _viewmodel.CloseCurrentSample(sampleNr);
        }

        public void DisableMeasurement(Tuple<ISPCMeasurement, ENMeasurementSavedStates> measurementwithsavestate)
        {
            _viewmodel.DisableMeasurement(measurementwithsavestate);
        }

        public int VerifyRunNumber(int automationNr, int runnr)
        {
            // Returns whatever run number the view model settles on for the given automation and
            // run.
            return _viewmodel.VerifyRunNumber(automationNr, runnr);
        }

        public void FilterMatrixSelection(List<string> postfix)
        {
            _viewmodel.FilterMatrixSelection(postfix);
        }

        public UIElement GetBaseControl()
        {
            // Automation hosts the control itself, so the returned element is this view.
            return this;
        }

        public string GetSelectedItemsMatrixPostFix()
        {
            return _viewmodel.GetSelectedItemsMatrixPostFix();
        }

        public int? NewCurrentSample(IMethod method,
                                     int? formNr,
                                     string info,
                                     IDictionary<string, string> formItems, 
                                     Dictionary<int, int> prefilledFormValues,
                                     IDictionary<string, string> cacheForFieldItems,
                                     string stringForParser)
        {
            // The new sample number comes back nullable from the view model and is passed through
            // unchanged.
            return _viewmodel.NewCurrentSample(method, formNr, info, formItems, prefilledFormValues, cacheForFieldItems, stringForParser);
        }

        public void OpenCurrentSample(int sampleNr)
        {
            _viewmodel.OpenCurrentSample(sampleNr);
        }

        public void PerformGradingRun(int sampleNr, GradingRunSettings gradingRunSettings)
        {
            // Automation's grading run maps to the view model's PerformGradingRunFromAutomation.
            _viewmodel.PerformGradingRunFromAutomation(sampleNr, gradingRunSettings);
        }

        public void PerformGradingOverview(int? automationNr = null, int? runNr = null)
        {
            // Unlike the other forwards, this call is routed through
            // TaskServices.PerformInvokeDispatcherAction, passing its own name and true.
            TaskServices.PerformInvokeDispatcherAction(() => _viewmodel.ShowGradingOverview(automationNr, runNr), nameof(PerformGradingOverview), true);
        }

        public Task PictureRunAsync(int sampleNr, StagePosition stagePos, FocusFindingModel focusFindingModel, double safezheight)
        {
            return _viewmodel.PictureRunAsync(sampleNr, stagePos, focusFindingModel, safezheight);
        }

        public Task PictureRunAsync(List<Tuple<Position, string>> positionsandfilenames, StagePosition stagePos, double safezheight)
        {
            // This overload maps to PictureRunBeforeTestingAsync and takes explicit positions with
            // file names instead of a sample number.
            return _viewmodel.PictureRunBeforeTestingAsync(positionsandfilenames, stagePos, safezheight);
        }

        public void UpdatePicturesOnScreen(int sampleNr)
        {
            _viewmodel.UpdatePicturesOnScreen(sampleNr);
        }

        public Task PerformAutoGradingPictureRunAsync(int samplenr, StagePosition stageposition, bool autofocus, List<double> relativestartheights, List<double> relativeendheights)
        {
            return _viewmodel.PerformAutoGradingPictureRunAsync(samplenr, stageposition, autofocus, relativestartheights, relativeendheights);
        }

        public void DisposeDataContext()
        {
            // Both collections are emptied before disposal, and the null-conditional calls make a
            // second call skip these steps.
            _viewmodel?.AvailableMeasurements?.Clear();
            _viewmodel?.AvailableSamples?.Clear();
            (this.DataContext as IDisposable)?.Dispose();
            this.DataContext = null;
            // Nulling the field makes the selection handlers return early from now on.
            _viewmodel = null;
            // CollectGarbage comes from the static import of Utils and runs after all references
            // here are dropped.
            CollectGarbage();
        }

        public void ExecuteAutoGrading(int SampleNr)
        {
            
            // Forwards without any check of the sample number.
            _viewmodel.ExecuteAutoGrading(SampleNr);
        }

        public List<Position> GetStartMeasurementPositionsCurrentSample()
        {
            return _viewmodel.GetStartMeasurementPositionsCurrentSample();
        }
        public Task ExportAutomationDataAsync(int automationNr, int runNr, string filter, bool filterWithExactMatch, bool filterDesignation)
        {
            // The filter text and both flags are forwarded unchanged.
            return _viewmodel.ExportAutomationDataAsync(automationNr, runNr, filter, filterWithExactMatch, filterDesignation);
        }
    }
}
