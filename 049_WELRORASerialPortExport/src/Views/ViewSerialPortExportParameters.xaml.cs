/*
 * Code-behind for the settings view; GetUserControlExportSettings sets its DataContext to the view
 * model.
 */
using System.Windows.Controls;

namespace WELRORA.SerialPortExport.Views
{
    /// <summary>
    /// Interaction logic for ViewSerialPortExportParameters.xaml
    /// </summary>
    public partial class ViewSerialPortExportParameters : UserControl
    {
        public ViewSerialPortExportParameters()
        {            
            InitializeComponent();
        }        
    }
}
