/*
 * Modal sensor setup window; its XAML bindings take their values and commands from the given view
 * model.
 */
using System.Windows;
using WELRORA.CoreCondorSigma.Viewmodels;

namespace WELRORA.CoreCondorSigma.Views
{
    public partial class ViewWindowSensorSetup : Window
    {
        public ViewWindowSensorSetup(ViewModelSensorSetup viewModel)
        {
            InitializeComponent();
            // A null view model leaves the bindings without a source.
            DataContext = viewModel;
        }
    }
}
