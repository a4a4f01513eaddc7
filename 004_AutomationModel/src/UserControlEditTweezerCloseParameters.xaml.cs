/*
 * Edits a close-tweezer entry bound as data context, and labels the force and distance fields with
 * the units of the current presets.
 */
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using System.Windows;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditTweezerCloseParameters.xaml
    /// </summary>
    public partial class UserControlEditTweezerCloseParameters : UserControl
    {
        #region local members

        private CloseTweezerEntry _CloseTweezerEntry;

        #endregion

        #region constructors & distructors

        public UserControlEditTweezerCloseParameters()
        {
            // InitializeComponent 
            InitializeComponent();
        }


        public UserControlEditTweezerCloseParameters(CloseTweezerEntry automationEntry) : this()
        {
            // A null entry returns before the unit labels are set.
            if (automationEntry == null)
                return;

            _CloseTweezerEntry = automationEntry;

            // Visualize device setting units 
            textUnitForce.Text = UnitForcePreset.Unit;
            // The unit texts are assigned once here rather than bound, so a later preset change
            // does not update them.
            textUnitDistance.Text = UnitLengthPreset.Unit;

            DataContext = _CloseTweezerEntry;
        }

        #endregion
    }
}
