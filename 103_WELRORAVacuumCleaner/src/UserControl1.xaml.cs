using System.Windows;
using System.Windows.Controls;

namespace WELRORA.VacuumCleaner
{
    /// <summary>
    /// Interaction logic for UserControl1
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the two-row, two-column grid declared in the XAML.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
