using System.Windows;
using WELRORA.SharedClasses.Calibration;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowCalibrationAdvancedInfo.xaml
    /// </summary>
    public partial class WindowCalibrationAdvancedInfo : Window
    {
        public WindowCalibrationAdvancedInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Owner must be set before showing for CenterOwner to work. The ContentControl displays
        /// the measurements object passed as DataContext.
        /// </summary>
        public WindowCalibrationAdvancedInfo(Window owner, CalibrationMeasurements calibrationMeasurements) : this() // Default values need to be evaluated last! See http://msdn.microsoft.com/en-US/library/tydf6dzb.aspx
        {
            Owner = owner;

            DataContext = calibrationMeasurements;
        }
    }
}
