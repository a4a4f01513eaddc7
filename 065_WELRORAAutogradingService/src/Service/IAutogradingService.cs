using WELRORA.Autograding.Models;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.AutogradingSettings;

namespace WELRORA.Autograding.Service
{
    /// <summary>
    /// Auto-grading of a measurement: run the method's classification script on its pictures and
    /// turn the script's outputs into a result code and measurement results.
    /// </summary>
    public interface IAutogradingService
    {
        void ExecuteClassificationScript(ISPCMeasurement mes, IMethodWithAutoGrading method, IApplicationDirectories applicationDirectories, bool offline, IAutogradingService autogradingService);
        void SaveMeasurementResults(ISPCMeasurement mes, ClassificationScriptOutputModel outputModel, AutogradingSettings autoGradingSettings);
        void SetMesurementToOfflineGrading(ISPCMeasurement mes);
        void ConvertResultsToResultCodePull(ClassificationScriptOutputModel output, AutogradingSettings autogradingSettings, ISPCMeasurement mes);
        void ConvertResultsToResultCode(ClassificationScriptOutputModel output, AutogradingSettings autogradingSettings, ISPCMeasurement mes);
        ClassificationScriptInputModel AutograddingSettingsToInputModel(AutogradingSettings autogradingSettings, IApplicationDirectories applicationDirectories, ISPCMeasurement mes);
        void SaveGradedPicturePath(ISPCMeasurement mes, IApplicationDirectories applicationDirectories, ClassificationScriptInputModel input);
    }
}
