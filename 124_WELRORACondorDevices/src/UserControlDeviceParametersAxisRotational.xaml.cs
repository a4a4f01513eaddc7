/*
 * Shows the parameters of one rotational axis; the constructor sets the given
 * AxisParametersRotational as DataContext so the XAML bindings read from it.
 */
using System.Windows.Controls;

namespace WELRORA.CondorDevices
{
   /// <summary>
   /// Interaction-logica voor UserControlDeviceParametersAxisRotational.xaml.
   /// </summary>
   public partial class UserControlDeviceParametersAxisRotational : UserControl
   {
      public UserControlDeviceParametersAxisRotational(AxisParametersRotational axis)
      {
         this.InitializeComponent();
         this.DataContext = axis;
      }
   }
}
