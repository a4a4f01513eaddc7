/*
 * Field items dialog whose OK button logs the operator action and then sets a true dialog result.
 */
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    public partial class ViewWindowFieldItems
    {
        public ViewWindowFieldItems()
        {
            InitializeComponent();
        }

        private void BtnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            DialogResult = true;
        }
    }
}
