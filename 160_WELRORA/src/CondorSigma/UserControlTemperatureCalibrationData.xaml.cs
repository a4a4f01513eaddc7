/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace WELRORA.CondorSigma
{
    public partial class UserControlTemperatureCalibrationData: UserControl {
        public UserControlTemperatureCalibrationData() {
            InitializeComponent();
        }
    }
}
