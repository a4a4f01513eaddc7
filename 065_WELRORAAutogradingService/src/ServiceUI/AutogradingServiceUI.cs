using WELRORA.Autograding.Service;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.AutogradingSettings;

namespace WELRORA.Autograding.ServiceUI
{
    /// <summary>Auto-grading as the test screen and the repository use it.</summary>
    public interface IAutogradingServiceUI
    {
        /// <summary>
        /// Grades the measurement with the method's auto-grading settings; with offline grading
        /// set, a live run (offline false) only marks it for grading later.
        /// </summary>
        void ExecuteAutograding(ISPCMeasurement measurement, IMethodWithAutoGrading method, IApplicationDirectories applicationDirectories, bool offline);
    }

    public class AutogradingServiceUI : IAutogradingServiceUI
    {
        private readonly IAutogradingService _autogradingService = new AutogradingService();

        public void ExecuteAutograding(ISPCMeasurement measurement, IMethodWithAutoGrading method, IApplicationDirectories applicationDirectories, bool offline)
        {
            _autogradingService.ExecuteClassificationScript(measurement, method, applicationDirectories, offline, _autogradingService);
        }
    }
}
