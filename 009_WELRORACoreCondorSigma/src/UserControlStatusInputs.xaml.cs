/*
 * Loads the markup of an input status view and adds no code-behind logic.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlStatusInputs.xaml
    /// </summary>
    public partial class UserControlStatusInputs : UserControl
    {
        public UserControlStatusInputs()
        {
            InitializeComponent();
        }

    }
}
