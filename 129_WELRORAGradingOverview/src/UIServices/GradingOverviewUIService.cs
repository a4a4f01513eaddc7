using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.GradingOverview.View;
using WELRORA.GradingOverview.ViewModels;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace WELRORA.GradingOverview.UIServices
{
    public class GradingOverviewUIService
    {
        /// <summary>
        /// Shows the grading overview as a dialog and returns when it is closed. Gradings are changed
        /// on the passed measurements.
        /// </summary>
        public void ShowGradingOverview(IList<ISPCMeasurementData> measurements, IList<ISPCResultcode> resultcodes, IList<ISPCResultcodeGroup> resultcodeGroups,
            IMethod method, User currentUser, IApplicationDirectories applicationDirectories, bool gradingAllowed)
        {
            ViewModelGradingOverview viewModel = new ViewModelGradingOverview(measurements, resultcodes, resultcodeGroups, method, currentUser, applicationDirectories, gradingAllowed);
            UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowGradingOverview { DataContext = viewModel });
        }
    }
}
