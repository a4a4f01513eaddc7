/*
 * Shows a MarkII wafer table: it becomes the DataContext, the controls shared by all wafer tables
 * go into a placeholder, and a checkbox click flips the 8-inch workholder vacuum.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferTable
{
    /// <summary>
    /// Interaction logic for UserControlWaferTableMarkII.xaml
    /// </summary>
    public partial class UserControlWaferTableMarkII : UserControl
    {
        private WaferTableMarkII waferTable;

        public UserControlWaferTableMarkII()
        {
            InitializeComponent();
        }

        public UserControlWaferTableMarkII(WaferTableMarkII waferTable, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            this.waferTable = waferTable;
            this.DataContext = waferTable;
            // base class controls
            placeHolderUserControlWaferTableBase.Content = new UserControlWaferTable(waferTable, userRightsEvaluator);
        }

        private void cbVacuumWorkHolder8InchWafer_Click(object sender, RoutedEventArgs e)
        {
            // Logs the operator action first, so the click is recorded even when switching then
            // fails.
            Utils45.OperatorLogSend(this, nameof(cbVacuumWorkHolder8InchWafer_Click));
            try
            {
                // Writes the inverse of the output's current value: true pumps vacuum and false
                // vents it. When the 8-inch detect bypass is set, the wafer-present flag follows
                // too.
                waferTable.Hold8InchWaferToWorkholder(!waferTable.VacuumChuck8Inch.Value);
            }
            catch (System.Exception exception)
            {
                Utils.HandleException(exception);
            }
        }
    }
}
