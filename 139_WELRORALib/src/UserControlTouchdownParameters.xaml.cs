using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace WELRORA.Lib
{
    /// <summary>
    /// Edits the touchdown parameters it is given (its DataContext).
    /// </summary>
    [ComVisible(false)]
    public partial class UserControlTouchdownParameters : UserControl
    {
        public UserControlTouchdownParameters(TouchdownParameters touchdownParameters, MachineParameters machineParameters)
        {
            InitializeComponent();
            DataContext = touchdownParameters;
        }
    }
}
