/*
 * User control code-behind whose constructor only loads the layout declared in XAML.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewGradingHistogram : UserControl
   {
      public ViewGradingHistogram()
      {
         InitializeComponent();
      }
   }
}
