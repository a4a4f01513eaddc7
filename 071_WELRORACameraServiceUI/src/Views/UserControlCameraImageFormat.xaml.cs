using System.Windows.Controls;

namespace WELRORA.CameraService.UI.Views {
    /// <summary>
    /// Interaction logic for UserControlCameraImageFormat.xaml.
    /// </summary>
    public partial class UserControlCameraImageFormat : UserControl {
        /// <summary>
        /// Constructor for imaging format.
        /// </summary>
        public UserControlCameraImageFormat() {
            // Builds the image format controls from the XAML, so named elements are null before
            // this call.
            InitializeComponent();
        }
    }
}
