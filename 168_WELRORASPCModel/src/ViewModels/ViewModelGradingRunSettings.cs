using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Settings of a grading run as edited in ViewWindowGradingRunSettings. The window sets
    /// Confirmed on OK; the settings object is edited in place.
    /// </summary>
    public class ViewModelGradingRunSettings : SimpleINotifyPropertyChangedImplementation
    {
        public GradingRunSettings GradingRunSettings { get; }
        public ITester Tester { get; }
        public bool Confirmed { get; set; }

        public ViewModelGradingRunSettings(GradingRunSettings gradingRunSettings, ITester tester)
        {
            GradingRunSettings = gradingRunSettings;
            Tester = tester;
        }
    }
}
