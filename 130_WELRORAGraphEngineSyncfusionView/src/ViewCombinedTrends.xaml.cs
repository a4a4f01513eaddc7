/*
 * User control code-behind; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewCombinedTrends : UserControl
   {
      public ViewCombinedTrends()
      {
         InitializeComponent();
      }
   }
}
