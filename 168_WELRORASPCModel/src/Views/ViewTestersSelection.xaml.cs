/*
 * Testers selection window whose OK button logs the operator action through Utils45 and returns
 * true as the dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    public partial class ViewTestersSelection : Window
    {
        public ViewTestersSelection()
        {
            InitializeComponent();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            DialogResult = true;
        }
    }
}
