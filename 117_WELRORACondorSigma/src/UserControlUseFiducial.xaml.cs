/*
 * Shows one fiducial entry by making the UseFiducialEntry passed to the constructor the data
 * context for its XAML.
 */
using System.Windows.Controls;
using AutomationModel.Entries;

namespace WELRORA.CondorSigma
{
    public partial class UserControlUseFiducial : UserControl
    {
        public UserControlUseFiducial(UseFiducialEntry fiducial)
        {
            InitializeComponent();

            this.DataContext = fiducial;
        }
    }
}
