using System.Windows;

namespace WELRORA.CameraService.UI.Views {
    /// <summary>
    /// Interaction logic for WindowColorCorrectionMatrix.xaml.
    /// </summary>
    public partial class WindowColorCorrectionMatrix : Window {
        /// <summary>
        /// Constructor for the color correction matrix settings.
        /// </summary>
        public WindowColorCorrectionMatrix() {
            // Loads the matrix editor layout from the XAML; code using named elements must run
            // after this call.
            InitializeComponent();
        }
    }
}
