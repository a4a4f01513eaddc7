/*
 * Code-behind for a user control; construction just loads its XAML.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewHistogram : UserControl
   {
      public ViewHistogram()
      {
         InitializeComponent();
      }
   }
}
