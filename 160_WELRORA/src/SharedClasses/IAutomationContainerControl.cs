/*
 * Contract for the automation container. It saves measurements for an automation run, manages the
 * current sample by number, and runs picture and grading passes. It also exports run data and
 * hands out its base WPF element. Saving a single measurement yields the stored SPC measurement
 * paired with its save state, and that same pair is what DisableMeasurement accepts. Sample
 * numbers link the open, close, picture, grading and file-name members.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.AutoFocus.Models;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public interface IAutomationContainerControl
    {
        void ResetRunStatistics();
        /// <summary>
        /// Returns the pair that DisableMeasurement expects, unlike the list overload, which
        /// returns nothing.
        /// </summary>
        Tuple<ISPCMeasurement, ENMeasurementSavedStates> AutomationMeasurementSave(IMeasurement measurement, double corrFactor, int automationNr, int runNr, bool export, string matrixLocationsIdentifier);
        void DisableMeasurement(Tuple<ISPCMeasurement, ENMeasurementSavedStates> measurementwithsavestate);
        void AutomationMeasurementSave(List<IMeasurement> measurements, double corrFactor, int automationNr, int runNr, bool export, string matrixLocationsIdentifier);
        void CloseCurrentSample(int sampleNr);
        void OpenCurrentSample(int sampleNr);
        /// <summary>
        /// The result is nullable, so callers must handle a null sample number.
        /// </summary>
        int? NewCurrentSample(IMethod method, int? formNr, string info, IDictionary<string, string> formItems, Dictionary<int, int> prefilledFormValues, IDictionary<string, string> cacheForFieldItems, string stringForParser);
        int VerifyRunNumber(int automationNr, int runnr);
        UIElement GetBaseControl();
        void FilterMatrixSelection(List<string> postfix);
        string GetSelectedItemsMatrixPostFix();
        string GetMeasurementFileNameWithAdditionalInfo(int sampleNr, int measurementNr);
        Task PictureRunAsync(int sampleNr, StagePosition stagePos, FocusFindingModel focusFindingModel, double safezheight);
        /// <summary>
        /// This overload takes explicit positions, each paired with its picture file name, instead
        /// of a sample number and focus model.
        /// </summary>
        Task PictureRunAsync(List<Tuple<Position, string>> positionsandfilenames, StagePosition stagePos, double safezheight);
        Task PerformAutoGradingPictureRunAsync(int samplenr, StagePosition stageposition, bool autofocus, List<double> relativestartheights, List<double> relativeendheights);
        void UpdatePicturesOnScreen(int sampleNr);
        void PerformGradingRun(int sampleNr, GradingRunSettings gradingRunSettings);
        /// <summary>
        /// Both numbers default to null when omitted.
        /// </summary>
        void PerformGradingOverview(int? automationNr = null, int? runNr = null);
        void DisposeDataContext();
        void ExecuteAutoGrading(int SampleNr);
        Task ExportAutomationDataAsync(int automationNr, int runNr, string filter, bool filterWithExactMatch, bool filterDesignation);
    }
}
