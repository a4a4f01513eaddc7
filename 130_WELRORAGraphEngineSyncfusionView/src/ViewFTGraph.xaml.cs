/*
 * Window code-behind: the constructor loads the XAML layout and the close button handler closes
 * the window.
 */
using System.Windows;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewFTGraph : Window
   {
      public ViewFTGraph()
      {
         InitializeComponent();
      }

      private void btnClose_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }
   }
}
