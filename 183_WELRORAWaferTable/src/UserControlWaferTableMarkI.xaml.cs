/*
 * Shows a MarkI wafer table in WPF. The table becomes the DataContext for bindings, and the
 * controls shared by all wafer table types go into a placeholder.
 */
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;

namespace WELRORA.WaferTable
{
    /// <summary>
    /// Interaction logic for UserControlWaferTableMarkI.xaml
    /// </summary>
    public partial class UserControlWaferTableMarkI : UserControl
    {
        private WaferTableMarkI waferTable;

        public UserControlWaferTableMarkI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so that InitializeComponent creates the placeholder before its Content
        /// is set.
        /// </summary>
        public UserControlWaferTableMarkI(WaferTableMarkI waferTable, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            this.waferTable = waferTable;
            this.DataContext = waferTable;
            // base class controls
            placeHolderUserControlWaferTableBase.Content = new UserControlWaferTable(waferTable, userRightsEvaluator);
        }
    }
}
