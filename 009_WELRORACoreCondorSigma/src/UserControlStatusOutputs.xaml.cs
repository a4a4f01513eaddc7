/*
 * Code-behind that only loads the status outputs layout from its XAML.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
  public partial class UserControlStatusOutputs : UserControl
  {
    public UserControlStatusOutputs()
    {
      InitializeComponent();
    }
  }
}
