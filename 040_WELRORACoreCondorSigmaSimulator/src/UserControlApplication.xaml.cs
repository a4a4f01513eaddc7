using System.Windows.Controls;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Shows the application under test (its DataContext). Load and Unload raise Open and Close,
    /// which the simulator panel around it handles.
    /// </summary>
    internal partial class UserControlApplication : UserControl
    {
        public UserControlApplication()
        {
            InitializeComponent();
        }
    }
}
