using System.Windows;

namespace WELRORA.CameraService.UI.Views {
    /// <summary>
    /// Interaction logic for WindowCalibrateObjectDimensions.xaml.
    /// </summary>
    public partial class WindowCalibrateObjectDimensions : Window {
        /// <summary>
        /// Constructor for the object dimension calibration window.
        /// </summary>
        public WindowCalibrateObjectDimensions() {
            // Builds the calibration window from the XAML; named elements are not available until
            // this call has completed.
            InitializeComponent();
        }
    }
}
