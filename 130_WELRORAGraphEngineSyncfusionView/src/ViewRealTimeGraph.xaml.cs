/*
 * Window code-behind that loads its XAML layout on construction and closes itself from the close
 * button's click handler.
 */
using System.Windows;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewRealTimeGraph : Window
   {
      public ViewRealTimeGraph()
      {
         InitializeComponent();
      }

      private void btnClose_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }
   }
}
