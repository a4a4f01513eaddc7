/*
 * Code-behind for a WPF window that adds nothing beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for AddOrRemoveFieldsWindowView.xaml
    /// </summary>
    public partial class AddOrRemoveFieldsWindowView : System.Windows.Window
    {

        public AddOrRemoveFieldsWindowView()
        {
            // Named elements are null until this runs.
            InitializeComponent();
        }
    }
}
