/*
 * Window code-behind that loads its XAML layout, with a close button handler that simply closes
 * the window.
 */
using System.Windows;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewFDGraph : Window
   {
      public ViewFDGraph()
      {
         InitializeComponent();
      }
      private void btnClose_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }
   }
}
