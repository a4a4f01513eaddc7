using System.Windows;

namespace WELRORA.Methods.View {
    /// <summary>
    /// The View for the Force Gage input window.
    /// I.E. this View is opened when the Calibration mode has been started.
    /// </summary>
    public partial class ViewForceGageInput : Window {
        public ViewForceGageInput() {
            InitializeComponent();
        }

        /// <summary>
        /// The Close button closes the window directly, bypassing the ViewModel commands, so
        /// Confirmed is left unchanged.
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
