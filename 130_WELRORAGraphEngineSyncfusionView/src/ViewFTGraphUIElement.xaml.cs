/*
 * Code-behind for a user control that does nothing beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewFTGraphUIElement : UserControl
   {
      public ViewFTGraphUIElement()
      {
         InitializeComponent();
      }
   }
}
