/*
 * Shows the parameters of one linear axis by making the given AxisParametersLinear object the
 * DataContext for the XAML bindings.
 */
using System.Windows.Controls;

namespace WELRORA.CondorDevices
{
   /// <summary>
   /// Interaction-logica voor UserControlDeviceParametersAxisLinear.xaml.
   /// </summary>
   public partial class UserControlDeviceParametersAxisLinear : UserControl
   {
      public UserControlDeviceParametersAxisLinear(AxisParametersLinear axis)
      {
         this.InitializeComponent();
         this.DataContext = axis;
      }
   }
}
