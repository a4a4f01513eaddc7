/*
 * User control code-behind; nothing happens here except loading the XAML-defined layout.
 */
using System.Windows.Controls;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   public partial class ViewMeasurementGraphs : UserControl
   {
      public ViewMeasurementGraphs()
      {
         InitializeComponent();
      }
   }
}
