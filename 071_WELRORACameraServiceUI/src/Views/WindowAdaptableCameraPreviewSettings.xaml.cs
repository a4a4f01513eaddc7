using System.Windows;
using WELRORA.CameraService.UI.Helper;

namespace WELRORA.CameraService.UI.Views {
    /// <summary>
    /// Interaction logic for WindowAdaptableCameraPreviewSettings.xaml.
    /// </summary>
    public partial class WindowAdaptableCameraPreviewSettings : Window, IView {
        /// <summary>
        /// Constructor for adaptable image preview settings including brightness, camera parameters and image format.
        /// </summary>
        public WindowAdaptableCameraPreviewSettings() {
            // Loads the settings layout from the XAML, which hosts the brightness, parameter and
            // format panels; named elements are null until it runs.
            InitializeComponent();
        }
    }
}
