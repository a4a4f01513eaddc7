/*
 * Binds a wait entry as the data context of its editor. The parameterless constructor only loads
 * the layout and leaves it unbound.
 */
using System.Windows.Controls;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditWaitParameter.xaml
    /// </summary>
    public partial class UserControlEditWaitParameter : UserControl
    {
        #region local members

        private WaitEntry _WaitEntry;

        #endregion

        #region constructors & distructors

        public UserControlEditWaitParameter()
        {
            // InitializeComponent 
            InitializeComponent();
        }


        public UserControlEditWaitParameter(WaitEntry automationEntry) : this()
        {
            // A null entry returns early and leaves both the field and the data context unset.
            if (automationEntry == null)
                return;

            _WaitEntry = automationEntry;

            DataContext = _WaitEntry;
        }

        #endregion
    }
}
