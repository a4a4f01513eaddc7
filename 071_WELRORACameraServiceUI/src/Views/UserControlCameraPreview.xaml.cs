using System.Windows.Controls;

namespace WELRORA.CameraService.UI.Views {
    /// <summary>
    /// Interaction logic for UserControlCameraPreview.xaml.
    /// </summary>
    public partial class UserControlCameraPreview : UserControl {
        /// <summary>
        /// Constructor for the camera preview.
        /// </summary>
        public UserControlCameraPreview() {
            // Loads the preview layout from the XAML; named elements cannot be used before this
            // line runs.
            InitializeComponent();
        }
    }
}
