/*
 * A properties view whose XAML binds directly to the given wafer table.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.WaferTable
{
    public partial class UserControlWaferTableProperties : UserControl
    {
        public UserControlWaferTableProperties()
        {
            this.InitializeComponent();
        }
        public UserControlWaferTableProperties(WaferTable waferTable) : this()
        {
            this.DataContext = waferTable;
        }

    }
}
