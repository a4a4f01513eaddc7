/*
 * Code-behind for a user control whose only logic is loading its XAML-defined content in the
 * constructor.
 */
using System.Windows.Controls;

namespace WELRORA.DynamicCalibrationEvaluator
{
    /// <summary>
    /// Interaction logic for UserControlManualControl.xaml
    /// </summary>
    public partial class UserControlManualControl : UserControl
    {
        public UserControlManualControl()
        {
            InitializeComponent();
        }
    }
}
