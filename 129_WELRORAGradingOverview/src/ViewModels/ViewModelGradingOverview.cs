using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.GradingOverview.Models;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.GradingOverview.ViewModels
{
    /// <summary>
    /// The rows of the grading overview. Gradings are edited on the passed measurement records
    /// themselves; the caller writes them back after the window closes.
    /// </summary>
    public class ViewModelGradingOverview : SimpleINotifyPropertyChangedImplementation
    {
        private readonly IApplicationDirectories _applicationDirectories;
        /// <summary>
        /// Static, so the chosen view is kept for the next overview.
        /// </summary>
        private static ENGradingViewOptions _viewOption;

        public User CurrentUser { get; }
        public IList<ISPCResultcode> Resultcodes { get; }
        public IList<ISPCResultcodeGroup> ResultcodeGroups { get; }
        public BindingList<ViewModelGradingInfo> CurrentGradingInfos { get; } = new BindingList<ViewModelGradingInfo>();

        public ENGradingViewOptions ViewOption
        {
            get { return _viewOption; }
            set
            {
                if (_viewOption != value)
                {
                    _viewOption = value;
                    OnPropertyChanged(nameof(ViewOption));
                }
            }
        }

        public ViewModelGradingOverview(IList<ISPCMeasurementData> measurements, IList<ISPCResultcode> resultcodes, IList<ISPCResultcodeGroup> resultcodeGroups,
            IMethod method, User currentUser, IApplicationDirectories applicationDirectories, bool gradingAllowed)
        {
            Resultcodes = resultcodes;
            ResultcodeGroups = resultcodeGroups;
            CurrentUser = currentUser;
            _applicationDirectories = applicationDirectories;
            if (measurements != null)
            {
                // Rows are ordered by sample and then by measurement number.
                foreach (ISPCMeasurementData measurement in measurements.OrderBy(m => m.SampleNr).ThenBy(m => m.MeasurementNr))
                {
                    CurrentGradingInfos.Add(new ViewModelGradingInfo(measurement, method, this) { GradingAllowed = gradingAllowed });
                }
            }
        }

        public IApplicationDirectories GetApplicationDirectories()
        {
            return _applicationDirectories;
        }
    }
}
