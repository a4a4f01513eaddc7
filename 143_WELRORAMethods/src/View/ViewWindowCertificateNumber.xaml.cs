using System.Windows;

namespace WELRORA.Methods.View {
    /// <summary>
    /// Interaction logic for ViewWindowCertificateNumber.xaml
    /// </summary>
    public partial class ViewWindowCertificateNumber : Window {
        /// <summary>
        /// Loading, focus and the OK and Cancel buttons are bound to commands in the XAML.
        /// </summary>
        public ViewWindowCertificateNumber() {
            InitializeComponent();
        }
    }
}
