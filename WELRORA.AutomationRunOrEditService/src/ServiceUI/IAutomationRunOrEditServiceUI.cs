using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.AutomationRunOrEditService.ServiceUI
{
    /// <summary>
    /// Holds the one automation program that is loaded to be run (run window) or edited (editor
    /// control); Initialize must run before any other member.
    /// </summary>
    public interface IAutomationRunOrEditServiceUI
    {
        void Initialize(IAutomationModelServices automationModelServices);
        IAutomationModelServices GetAutomationModelServices();

        bool EditMode();
        void SetEditMode(bool editMode);

        bool IsAutomationWithAutomationNrAlreadyLoaded(int automationNr);
        /// <summary>
        /// optionalStartParameters may hold "SlotNumbers" (comma separated) for remotely controlled
        /// leadframe loading; null when there are none.
        /// </summary>
        void LoadAutomationProgram(string automationName, int automationNr, byte[] automation, ITester tester,
            IMapVariableNameToFieldNameServiceUI mappingService, IDictionary<string, string> optionalStartParameters = null);
        void PrepareAutomationAsEasyAutomation(bool pull, double lowerLimit, double safeHeight, double alignmentHeight, double sampleHeight);
        void SaveCurrentAutomation();
        void ClearCurrentAutomation();

        void ShowRunAutomationWindow(Window parentWindow);
        void ClearRunWindow();
        Task RunCurrentAutomationAsync();
        void PauseCurrentAutomation();
        void ResumeCurrentAutomation();
        Task StopCurrentAutomationAsync(string message);
        /// <summary>
        /// Item1: passed (not aborted, no failures), Item2: tests done, Item3: failed tests of the last run.
        /// </summary>
        Tuple<bool, int, int> GetRunStatisticsFromCurrentAutomation();

        UserControl GetAutomationEditorControl(IUserRightsEvaluator userRightsEvaluator, Window parentWindow);
    }
}
