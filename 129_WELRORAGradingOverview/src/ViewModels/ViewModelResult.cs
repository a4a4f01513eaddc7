using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.GradingOverview.ViewModels
{
    /// <summary>
    /// One stored result of a graded measurement, formatted in the user's unit for its result type.
    /// </summary>
    public class ViewModelResult : SimpleINotifyPropertyChangedImplementation
    {
        public TestResultType ResultType { get; }
        public string ResultName { get; }
        public string Unit { get; }
        public string ValueString { get; }
        /// <summary>True when the method's SPC warnings count the value as a failure.</summary>
        public bool Fail { get; }

        public ViewModelResult(ISPCMeasurementResult result, User user, IMethod method)
        {
            ResultType = (TestResultType)result.ResultNr;
            // Sets the shared unit preset for this result type; the lines below read it back.
            TestResultUnitSettings.SetUserUnitforTestResult(user, ResultType);
            Unit = UnitCurrentTestResultPreset.Unit;
            ValueString = (string)new FormatterCurrentTestresultUserPreference().Convert(result.Result, typeof(string), null, UnitCurrentTestResultPreset.Culture);
            TestResultDefinition definition = method?.TestResultDefinitions?.Find(d => d.TestResultType == ResultType);
            ResultName = string.IsNullOrEmpty(definition?.Description) ? TestResultTypeClass.TestResultTypeToTranslatableString(ResultType) : definition.Description;
            Fail = method?.SPCWarnings != null && method.SPCWarnings.CheckIfValueIsFail(result.Result, 1.0, ResultType, StatisticsType.Value);
        }
    }
}
