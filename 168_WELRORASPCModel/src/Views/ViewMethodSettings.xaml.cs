/*
 * Settings dialog whose OK button logs the call and accepts the dialog with a true result.
 */
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewMethodSettings.xaml
    /// </summary>
    public partial class ViewMethodSettings
    {
        public ViewMethodSettings()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clicks that arrive before the window has loaded are ignored and leave the dialog
            // result unset.
            if (IsLoaded)
            {
                Utils45.LogFunctionCall(this);
                DialogResult = true;
            }
        }
    }
}
