/*
 * Code-behind for a calibration data view. The data object passed in becomes the DataContext, so
 * the XAML bindings read it directly.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Interaktionslogik für UserControlBaseCalibrationData.xaml
    /// </summary>
    internal partial class UserControlBaseCalibrationData : UserControl
    {
        private BaseCalibrationData baseCalibrationData;

        public UserControlBaseCalibrationData()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent before the DataContext is assigned.
        /// </summary>
        public UserControlBaseCalibrationData(BaseCalibrationData baseCalibrationData) : this()
        {
            this.baseCalibrationData = baseCalibrationData;
            DataContext = baseCalibrationData;
        }
    }
}
