using System.Windows;

namespace WELRORA.Methods.View {
    /// <summary>
    /// The View that contains the Force Gauge monitor
    /// </summary>
    public partial class ViewForceGaugeMonitor : Window {
        /// <summary>
        /// This window only displays data; every value shown is bound from the DataContext.
        /// </summary>
        public ViewForceGaugeMonitor() {
            InitializeComponent();
        }
    }
}
