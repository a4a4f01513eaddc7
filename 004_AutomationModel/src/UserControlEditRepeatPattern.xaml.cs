/*
 * Binds a repeat pattern entry as the data context of its editor and keeps it in a field. A null
 * entry leaves the control unbound.
 */
using System.Windows.Controls;
using System.Windows;
using WELRORA.UtilsManaged;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditRepeatPattern.xaml
    /// </summary>
    public partial class UserControlEditRepeatPattern : UserControl
    {
        #region local members

        /// <summary>
        /// Only the entry constructor sets this, so it stays null after the parameterless one.
        /// </summary>
        private RepeatPatternEntry _RepeatPatternEntry;

        #endregion

        #region constructors & distructors

        public UserControlEditRepeatPattern()
        {
            // InitializeComponent 
            InitializeComponent();
        }


        public UserControlEditRepeatPattern(RepeatPatternEntry automationEntry) : this()
        {
            if (automationEntry == null)
                return;

            _RepeatPatternEntry = automationEntry;

            DataContext = _RepeatPatternEntry;
        }
        #endregion
    }
}
