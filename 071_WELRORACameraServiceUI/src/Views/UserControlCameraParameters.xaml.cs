using System.Windows.Controls;

namespace WELRORA.CameraService.UI.Views {
    /// <summary>
    /// Interaction logic for UserControlCameraParameters.xaml
    /// </summary>
    public partial class UserControlCameraParameters : UserControl {
        /// <summary>
        /// Constructor for camera parameters.
        /// </summary>
        public UserControlCameraParameters() {
            // Creates the parameter controls defined in the XAML; any code touching named elements
            // must follow this.
            InitializeComponent();
        }
    }
}
