/*
 * User control code-behind; the constructor just loads its XAML.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewTrendLineGraph : UserControl
   {
      public ViewTrendLineGraph()
      {
         InitializeComponent();
      }
   }
}
