/*
 * Binds a vacuum entry as the data context of its editor and keeps it in a field. With a null
 * entry the control stays unbound.
 */
using System.Windows.Controls;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditVacuumCommandParameters.xaml
    /// </summary>
    public partial class UserControlEditVacuumCommandParameters : UserControl
    {
        #region local members

        private VacuumEntry _VacuumEntry;

        #endregion

        #region constructors & distructors

        public UserControlEditVacuumCommandParameters()
        {
            // InitializeComponent
            InitializeComponent();
        }


        /// <summary>
        /// Only this constructor shows an entry's values; the parameterless one loads the layout
        /// alone.
        /// </summary>
        public UserControlEditVacuumCommandParameters(VacuumEntry automationEntry) : this()
        {
            if (automationEntry == null)
                return;

            _VacuumEntry = automationEntry;

            DataContext = _VacuumEntry;
        }

        #endregion
    }
}
