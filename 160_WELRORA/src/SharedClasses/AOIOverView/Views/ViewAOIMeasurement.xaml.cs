/*
 * Code-behind for the AOI measurement control; it only loads the XAML.
 */
namespace WELRORA.SharedClasses.AOIOverView.Views
{
    using System.Windows.Controls;

    public partial class ViewAOIMeasurement : UserControl
    {
        public ViewAOIMeasurement()
        {
            this.InitializeComponent();       
        }
    }
}
