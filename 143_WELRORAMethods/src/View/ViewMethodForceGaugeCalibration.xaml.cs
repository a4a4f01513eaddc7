/*
 * Code-behind for a user control that only loads its XAML layout and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace WELRORA.Methods.View {
    /// <summary>
    /// Interaction logic for ViewMethodForceGaugeCalibration.xaml
    /// </summary>
    public partial class ViewMethodForceGaugeCalibration : UserControl {
        public ViewMethodForceGaugeCalibration() {
            InitializeComponent();
        }
    }
}
