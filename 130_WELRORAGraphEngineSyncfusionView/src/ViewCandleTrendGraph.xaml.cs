/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewCandleTrendGraph : UserControl
   {
      public ViewCandleTrendGraph()
      {
         InitializeComponent();
      }
   }
}
