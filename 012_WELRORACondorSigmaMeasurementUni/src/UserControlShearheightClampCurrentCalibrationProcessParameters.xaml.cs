/*
 * Code-behind for the calibration parameters view; it only loads its XAML layout and holds no
 * state or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
namespace WELRORA.CondorSigmaMeasurementUnits {
    /// <summary>
    /// Interaction logic for UserControlShearheightClampCurrentCalibrationProcessParameters.xaml
    /// </summary>
    public partial class UserControlShearheightClampCurrentCalibrationProcessParameters : UserControl
    {
        public UserControlShearheightClampCurrentCalibrationProcessParameters()
        {
            InitializeComponent();
        }
    }
}
