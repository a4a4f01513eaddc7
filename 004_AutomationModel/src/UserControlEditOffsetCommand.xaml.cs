/*
 * Edits an offset entry bound as data context. When the entry carries an Offset vector, a vector
 * editor bound to that vector goes into the border.
 */
using System.Windows.Controls;
using WELRORA.SharedClasses;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditOffsetCommand.xaml
    /// </summary>
    public partial class UserControlEditOffsetCommand : UserControl
    {
        #region local members

        private OffsetEntry _OffsetEntry;

        #endregion

        #region constructors & distructors

        public UserControlEditOffsetCommand()
        {
            // InitializeComponent 
            InitializeComponent();
        }


        public UserControlEditOffsetCommand(OffsetEntry automationEntry) : this()
        {
            if (automationEntry == null)
                return;

            _OffsetEntry = automationEntry;
            DataContext = _OffsetEntry;

            // Without an offset the border stays empty, and a null entry leaves the whole control
            // unbound.
            if (_OffsetEntry.Offset !=null)
            {
                borderOffset.DataContext = _OffsetEntry.Offset;
                borderOffset.Child = new UserControlBaseXYZPVectorUserUnits();
            }

            
        }

        #endregion
    }
}
