/*
 * User control code-behind whose only work is loading its XAML.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewParetogram : UserControl
   {
      public ViewParetogram()
      {
         InitializeComponent();
      }
   }
}
