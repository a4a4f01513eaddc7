/*
 * Code-behind that only loads the measurement test results XAML.
 */
using System.Windows.Controls;

namespace WELRORA.SharedClasses
{
    public partial class UserControlMeasurementTestResults : UserControl
    {
        public UserControlMeasurementTestResults()
        {
            InitializeComponent();
        }
    }
}
