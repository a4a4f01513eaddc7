using System.Windows.Controls;

namespace WELRORA.CameraService.UI.Views {
    /// <summary>
    /// Interaction logic for UserControlDrawingTools.xaml.
    /// </summary>
    public partial class UserControlDrawingTools : UserControl {
        /// <summary>
        /// Constructor for drawing tools.
        /// </summary>
        public UserControlDrawingTools() {
            // Builds the drawing tool controls from the XAML; named elements exist only after this
            // call returns.
            InitializeComponent();
        }
    }
}
