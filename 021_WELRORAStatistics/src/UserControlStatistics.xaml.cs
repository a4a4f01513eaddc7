using System.Windows.Controls;

namespace WELRORA.Statistics {
    /// <summary>
    /// Panel with the figures of the GeneralStatistics that is its DataContext.
    /// </summary>
    public partial class UserControlStatistics : UserControl {
        public UserControlStatistics() {
            InitializeComponent();
        }
    }
}
