using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Interaction logic for UserControlAssemblySetupMUToolPositionTiltStatusCheck.xaml
    /// </summary>
    public partial class UserControlAssemblySetupMUToolPositionTiltStatusCheck : UserControl
    {  
    }
}
