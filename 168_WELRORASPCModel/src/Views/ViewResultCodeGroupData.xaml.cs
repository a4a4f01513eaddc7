/*
 * Result code group dialog whose OK button logs the operator action and accepts the dialog with a
 * true result.
 */
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewResultCodeGroupData.xaml
    /// </summary>
    public partial class ViewResultcodeGroupData
    {
        public ViewResultcodeGroupData()
        {
            InitializeComponent();
        }

        private void BtnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // OK before the window has loaded is ignored, which means no log entry and no result.
            if (IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                DialogResult = true;
            }
        }
    }
}
