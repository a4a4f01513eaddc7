/*
 * A selection dialog whose OK button takes effect only after the window has loaded; it then sets
 * DialogResult to true, closing a window opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowMethodType.xaml
    /// </summary>
    public partial class ViewWindowMethodType : Window
    {
        public ViewWindowMethodType()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // A click that arrives before loading is ignored, and DialogResult stays unset.
            if (IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                DialogResult = true;
            }
        }
 
    }
}
