using System.Windows.Controls;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlExecCombinedEntry.xaml
    /// </summary>
    public partial class UserControlExecCombinedEntry : UserControl
    {
        /// <summary>
        /// Has only the designer constructor. All content comes from XAML and the DataContext it
        /// inherits.
        /// </summary>
        public UserControlExecCombinedEntry()
        {
            // InitializeComponent 
            InitializeComponent();
        }
    }
}
