using System.Windows.Controls;
using WELRORA.LeadframeDatastructures;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Edits one magazine recipe. Its length and width are editable only for a loader that adjusts itself.
    /// </summary>
    public partial class UserControlMagazineParameters : UserControl
    {
        public UserControlMagazineParameters(MagazineParameters magazineParameters, bool showValuesForAutomaticallyAdjustableLoader)
        {
            InitializeComponent();
            DataContext = magazineParameters;
            tbMagazineLength.IsEnabled = showValuesForAutomaticallyAdjustableLoader;
            tbMagazineWidth.IsEnabled = showValuesForAutomaticallyAdjustableLoader;
        }
    }
}
