using System.Windows.Controls;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The MU setup screen: the properties panel of the tester's measurement unit, as the tester's
    /// own overview shows it. Without a measurement unit the screen stays empty.
    /// </summary>
    public partial class UserControlMUSetup : UserControl
    {
        public UserControlMUSetup(ITester tester, IUserRightsEvaluator userRightsEvaluator)
        {
            InitializeComponent();
            placeHolderMUProperties.Content = tester?.MeasurementUnit?.GetUserControlProperties(tester, tester, tester, userRightsEvaluator, (MachineParameters)Context.GetInstance().MachineParameters);
        }
    }
}
