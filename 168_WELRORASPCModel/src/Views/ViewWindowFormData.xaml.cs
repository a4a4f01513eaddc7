/*
 * A dialog with one OK handler that passes the window to Utils45.OperatorLogSend and then sets
 * DialogResult to true, which closes a window opened with ShowDialog.
 */
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowFormData.xaml
    /// </summary>
    public partial class ViewWindowFormData : Window
    {
        public ViewWindowFormData()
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
