/*
 * Dialog whose OK button sets DialogResult to true, which closes the window and makes ShowDialog
 * return true; it holds no other state.
 */
using System.Windows;
using System.Windows.Controls;

namespace AutomationModel.Views
{
  /// <summary>
  /// Interaction logic for ViewWindowSensorSerialNrSelection.xaml
  /// </summary>
  public partial class ViewWindowSensorSerialNrSelection : Window
  {
    public ViewWindowSensorSerialNrSelection()
    {
      InitializeComponent();
    }

    private void BtnOkay_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }
  }
}
