/*
 * A sensor-selection dialog whose OK button sets DialogResult to true, which closes it when it is
 * shown with ShowDialog.
 */
using System.Windows;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowSensorSelection.xaml
    /// </summary>
    public partial class ViewWindowSensorSelection : Window
    {
        public ViewWindowSensorSelection()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
