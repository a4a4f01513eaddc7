using System.Windows.Controls;

namespace WELRORA.CameraService.UI.Views {
    /// <summary>
    /// Interaction logic for UserControlCameraImageBrightness.xaml
    /// </summary>
    public partial class UserControlCameraImageBrightness : UserControl {
        /// <summary>
        /// Constructor for imaging brightness.
        /// </summary>
        public UserControlCameraImageBrightness() {
            // Loads the compiled XAML and builds the brightness controls; named elements stay null
            // until this call has run.
            InitializeComponent();
        }
    }
}
