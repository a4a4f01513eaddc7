/*
 * A WPF user control whose content is defined in XAML markup; this code-behind adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interaction logic for UserControlStepbackParametersZY.xaml
    /// </summary>
    public partial class UserControlStepbackParametersZY : UserControl
    {
        public UserControlStepbackParametersZY()
        {
            // Loads the XAML content; named elements from the markup stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
