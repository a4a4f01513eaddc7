/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewRealTimeGraphElement : UserControl
   {
      public ViewRealTimeGraphElement()
      {
         InitializeComponent();
      }
   }
}
