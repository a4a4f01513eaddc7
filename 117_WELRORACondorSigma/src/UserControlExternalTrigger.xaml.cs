using System.Windows.Controls;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// This is the main user control class for external trigger.
    /// </summary>
    public partial class UserControlExternalTrigger : UserControl
    {
        /// <summary>
        /// UserControlExternalTrigger.
        /// </summary>
        public UserControlExternalTrigger()
        {
            // Loads the XAML content, which is empty at present.
            InitializeComponent();
        }
    }
}
